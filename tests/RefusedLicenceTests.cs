/*
 * Calls each entry point that needs the device — connection, pipe, licences, database, command,
 * reader, table, insert, adapter, transaction, table copy, repair, sync client and file browser.
 * Each test records the exact exception or fallback value it gives when the pipe cannot open.
 * RefusedDatabase supplies a database whose connection has already failed to open, for the tests
 * that need one.
 */
using System;
using System.Data;
using System.Net;
using Dallerex.DesktopSqlCe;
using Xunit;

namespace Dallerex.DesktopSqlCe.Tests
{
	/// <summary>
	/// Every job that needs an open pipe runs from its start up to the licence refusal of the
	/// dssce stand-in: no pipe ever opens.
	/// </summary>
	public class RefusedLicenceTests
	{
		[Fact]
		public void ConnectionOpenIsRefusedWithAndWithoutLicence()
		{
			SqlCeConnection connection = new SqlCeConnection("Data Source=\\My Documents\\a.sdf");
			// The refusal surfaces as PipeException with the text Invalid license., both without a
			// licence and with one.
			PipeException exc = Assert.Throws<PipeException>(() => connection.Open());
			Assert.Equal("Invalid license.", exc.Message);

			connection.License = new License("user", "key");
			exc = Assert.Throws<PipeException>(() => connection.Open());
			Assert.Equal("Invalid license.", exc.Message);
			// After a failed Open the state stays Closed, and Close does not throw.
			Assert.Equal(ConnectionState.Closed, connection.State);
			connection.Close();
		}

		[Fact]
		public void PipeOpensAreRefusedAndItStaysClosed()
		{
			using (Pipe pipe = new Pipe(new License("user", "key")))
			{
				// The Try methods return the status instead of throwing, while OpenSerial throws
				// PipeException with the status text.
				Assert.Equal(PipeStatus.InvalidLicense, pipe.TryOpenSocket(IPAddress.Loopback, 5691));
				Assert.Equal(PipeStatus.InvalidLicense, pipe.TryOpenRAPI());
				PipeException exc = Assert.Throws<PipeException>(() => pipe.OpenSerial("COM1:", 115200));
				Assert.Equal("Invalid license.", exc.Message);

				Assert.False(pipe.IsOpen);
				// Calls that need the pipe throw Pipe not open. ServerVersion reads Unknown with
				// no connection, and Close returns true even on a pipe that never opened.
				Assert.Equal("Pipe not open.", Assert.Throws<PipeException>(() => pipe.Echo()).Message);
				Assert.Equal("Unknown", pipe.ServerVersion.ToString());
				Assert.Equal("1.0.0", pipe.ClientVersion.ToString());
				Assert.True(pipe.Close());
			}
		}

		[Fact]
		public void LicencesAreNeverValid()
		{
			using (License license = new License("user", "key"))
			using (ProductLicense product = new ProductLicense("id", "name"))
			{
				// License is used here as a ProductLicense, so both share these members, and both
				// report false and zero day counts.
				foreach (ProductLicense l in new ProductLicense[] { license, product })
				{
					Assert.False(l.IsValid);
					Assert.False(l.CheckCredentials("user", "key"));
					Assert.Equal(0, l.UseDays);
					Assert.Equal(0, l.TrialDays);
				}
			}
		}

		/// <summary>
		/// The connection's Open has already failed, so the returned database's pipe is not open.
		/// </summary>
		static SqlCeDatabase RefusedDatabase()
		{
			SqlCeConnection connection = new SqlCeConnection("Data Source=a.sdf");
			Assert.Throws<PipeException>(() => connection.Open());
			return connection.SqlCeDatabase;
		}

		[Fact]
		public void DatabaseDoesNotOpenOnARefusedPipe()
		{
			SqlCeDatabase db = RefusedDatabase();
			// The bool methods return false and MajorVersion returns 0, but GetTableNames throws.
			Assert.False(db.Open());
			Assert.False(db.Create(true));
			Assert.Equal("Pipe not open.", Assert.Throws<PipeException>(() => db.GetTableNames()).Message);
			Assert.False(db.TrackChanges(1));
			Assert.False(db.AlterIdentity("t", "c", 1, 1));
			Assert.Equal(0, db.MajorVersion);
		}

		[Fact]
		public void CommandsFailBeforeReachingTheDevice()
		{
			SqlCeCmd2 cmd = new SqlCeCmd2(RefusedDatabase(), "DELETE FROM t");
			// TryExecute returns -1 and keeps the exception in Exception instead of throwing.
			// GetParameterInfo throws, reporting a write failure instead of Pipe not open.
			Assert.Equal(-1, cmd.TryExecute());
			Assert.IsType<PipeException>(cmd.Exception);
			Assert.Equal("Failed to write to Pipe.", Assert.Throws<PipeException>(() => cmd.GetParameterInfo()).Message);
		}

		[Fact]
		public void ReaderNeedsAnOpenPipe()
		{
			SqlCeConnection connection = new SqlCeConnection("Data Source=a.sdf");
			SqlCeCommand command = new SqlCeCommand("SELECT * FROM t", connection);
			// ExecuteReader does not open the never-opened connection; it fails on the closed pipe
			// instead of with the licence refusal.
			Assert.Equal("Pipe not open.", Assert.Throws<PipeException>(() => command.ExecuteReader()).Message);
		}

		[Fact]
		public void TableTryOpenGivesNullWithTheReason()
		{
			SqlCeTable table = new SqlCeTable(RefusedDatabase(), "t");
			// TryOpen returns null and keeps the cause in Exception.
			Assert.Null(table.TryOpen());
			Assert.IsType<PipeException>(table.Exception);
		}

		[Fact]
		public void InsertNeedsAnOpenDatabase()
		{
			SqlCeInsert insert = new SqlCeInsert(RefusedDatabase());
			// The database state is checked before the pipe, so the message is Database not open.
			Assert.Equal("Database not open.", Assert.Throws<InvalidOperationException>(() => insert.Open("t")).Message);
		}

		[Fact]
		public void DataAdapterFillOpensTheConnectionFirst()
		{
			SqlCeDataAdapter adapter = new SqlCeDataAdapter("SELECT * FROM t", "Data Source=a.sdf");
			// Fill opens the closed connection itself, so the licence refusal surfaces and not
			// Pipe not open.
			Assert.Equal("Invalid license.", Assert.Throws<PipeException>(() => adapter.Fill(new DataTable())).Message);
		}

		[Fact]
		public void TransactionNeedsAnOpenPipe()
		{
			SqlCeConnection connection = new SqlCeConnection("Data Source=a.sdf");
			// BeginTransaction does not open the connection first.
			Assert.Equal("Pipe not open.", Assert.Throws<PipeException>(() => connection.BeginTransaction()).Message);
		}

		[Fact]
		public void TableCopyIsRefused()
		{
			SqlCeTableCopy copy = new SqlCeTableCopy();
			copy.SourceName = "a";
			copy.TargetName = "b";
			copy.MapColumn("x", "y");
			// On a pipe that was never opened, the copy reports a failed transfer instead of Pipe
			// not open.
			Assert.Equal("TransferTable failed.", Assert.Throws<PipeException>(() => copy.Copy(new Pipe())).Message);
		}

		[Fact]
		public void RepairGetsNoReply()
		{
			SqlCeEngine engine = new SqlCeEngine(new Pipe());
			// Repair on an unopened pipe waits for a reply and fails with a timeout.
			Assert.Equal("Timeout waiting for server reply.",
				Assert.Throws<PipeException>(() => engine.Repair("a.sdf", "b.sdf", (SqlCeRepairOption)0)).Message);
		}

		[Fact]
		public void SyncClientNeedsAnOpenPipe()
		{
			SqlCeSyncClient client = new SqlCeSyncClient(new Pipe());
			// Reading the HasGuid property already needs the pipe.
			Assert.Throws<PipeException>(() => client.HasGuid);
		}

		[Fact]
		public void FileBrowserFindsNoFiles()
		{
			CeFileBrowser browser = new CeFileBrowser(new Pipe());
			// Browse returns 0 and FileCount stays 0 instead of throwing.
			Assert.Equal(0, browser.Browse("\\*.*", 0));
			Assert.Equal(0, browser.FileCount);
		}
	}
}
