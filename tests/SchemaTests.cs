/*
 * Builds schema records as byte arrays in the layout that SqlCeColumn, SqlCeIndex,
 * SqlCeIndexColumn and SqlCeForeignKey read, then checks the DDL they produce and the schema
 * DataTable. The constructor sets up Orders with six columns and Customers with one. Both are
 * registered on the database, so a foreign key can find its referenced table by name. Names are
 * written as UTF-16 at fixed offsets into zeroed buffers.
 */
using System;
using System.Data;
using System.Text;
using Dallerex.Data;
using Dallerex.DesktopSqlCe;
using Xunit;

namespace Dallerex.DesktopSqlCe.Tests
{
	/// <summary>
	/// Table DDL from the schema records the device sends.
	/// </summary>
	public class SchemaTests
	{
		/// <summary>
		/// No terminator is written; the buffer's existing zeros after the text end the string.
		/// </summary>
		static void Text(byte[] data, int iIndex, string str)
		{
			Encoding.Unicode.GetBytes(str).CopyTo(data, iIndex);
		}

		/// <summary>
		/// The 552-byte column record holds the name at 0, the default at 258, the type at 516,
		/// flags at 520, size at 524, the column count plus one at 528, precision at 532, scale at
		/// 534 and the identity short at 536. The ints 1 and 2 at 540 and 544 come back as
		/// IDENTITY(1,2).
		/// </summary>
		static SqlCeColumn Column(SqlCeTable table, string strName, OleDbType type, uint dwFlags, int nSize,
			short nPrecision, short nScale, bool bIdentity, string strDefault)
		{
			byte[] data = new byte[552];
			Text(data, 0, strName);
			Text(data, 258, strDefault);
			BitConverter.GetBytes((short)type).CopyTo(data, 516);
			BitConverter.GetBytes(dwFlags).CopyTo(data, 520);
			BitConverter.GetBytes(nSize).CopyTo(data, 524);
			BitConverter.GetBytes(table.Columns.Count + 1).CopyTo(data, 528);
			BitConverter.GetBytes(nPrecision).CopyTo(data, 532);
			BitConverter.GetBytes(nScale).CopyTo(data, 534);
			BitConverter.GetBytes((short)(bIdentity ? 1 : 0)).CopyTo(data, 536);
			BitConverter.GetBytes(1).CopyTo(data, 540);
			BitConverter.GetBytes(2).CopyTo(data, 544);
			SqlCeColumn column = new SqlCeColumn(data, 0);
			// Table must be set as well as the column being added, because the DDL names the
			// owning table.
			column.Table = table;
			table.Columns.Add(column);
			return column;
		}

		/// <summary>
		/// The 536-byte index record holds the index name at 0, the column name at 258, unique at
		/// 516 and primary at 520 and 524. The short at 532 gives the sort order: 1 gives ASC and 2
		/// gives DESC.
		/// </summary>
		static byte[] IndexRecord(string strIndex, bool bUnique, bool bPrimary, string strColumn, short nCollation)
		{
			byte[] data = new byte[536];
			Text(data, 0, strIndex);
			BitConverter.GetBytes(bUnique ? 1 : 0).CopyTo(data, 516);
			BitConverter.GetBytes(bPrimary ? 1 : 0).CopyTo(data, 520);
			BitConverter.GetBytes(bPrimary ? 1 : 0).CopyTo(data, 524);
			Text(data, 258, strColumn);
			BitConverter.GetBytes(nCollation).CopyTo(data, 532);
			return data;
		}

		/// <summary>
		/// Without Nullable a column gets NOT NULL, Fixed turns nvarchar into nchar, and Long turns
		/// it into ntext.
		/// </summary>
		const uint Nullable = 0x20, Fixed = 0x10, Long = 0x80;

		/// <summary>
		/// Each test gets a fresh database on a Pipe that is never opened, so no call here reaches
		/// a device.
		/// </summary>
		readonly SqlCeDatabase m_db = new SqlCeDatabase(new Pipe(), "a.sdf");
		readonly SqlCeTable m_orders;
		readonly SqlCeTable m_customers;

		public SchemaTests()
		{
			m_orders = new SqlCeTable(m_db, "Orders");
			m_customers = new SqlCeTable(m_db, "Customers");
			m_db.Tables.Add(m_orders);
			m_db.Tables.Add(m_customers);
			Column(m_orders, "Id", OleDbType.I4, 0, 4, 10, 0, true, "");
			Column(m_orders, "CustId", OleDbType.I4, Nullable, 4, 10, 0, false, "");
			Column(m_orders, "Name", OleDbType.WSTR, Nullable, 50, 0, 0, false, "'x'");
			Column(m_orders, "Amount", OleDbType.NUMERIC, Nullable, 19, 10, 2, false, "");
			Column(m_orders, "Code", OleDbType.WSTR, Nullable | Fixed, 4, 0, 0, false, "");
			Column(m_orders, "Notes", OleDbType.WSTR, Nullable | Long, 0, 0, 0, false, "");
			Column(m_customers, "Id", OleDbType.I4, 0, 4, 10, 0, false, "");
		}

		[Fact]
		public void ColumnsGiveTheirTypesAndTheTableItsCreateCommand()
		{
			// Only Id lacks Nullable, so it alone gets NOT NULL. The Long column shows no size,
			// and numeric shows precision and scale.
			Assert.Equal("int IDENTITY(1,2) NOT NULL", m_orders.Columns["Id"].FullSqlType);
			Assert.Equal("numeric(10,2)", m_orders.Columns["Amount"].FullSqlType);
			Assert.Equal("nchar(4)", m_orders.Columns["Code"].FullSqlType);
			Assert.Equal("ntext", m_orders.Columns["Notes"].FullSqlType);
			Assert.Equal("ALTER TABLE \"Orders\" DROP COLUMN \"Name\"", m_orders.Columns["Name"].DropCommand);

			// Columns appear in the order they were added, separated by CRLF, with a space before
			// each comma. The default text is copied as stored, quotes included.
			Assert.Equal("CREATE TABLE \"Copy\" (\r\n" +
				"\"Id\" int IDENTITY(1,2) NOT NULL ,\r\n" +
				"\"CustId\" int ,\r\n" +
				"\"Name\" nvarchar(50) DEFAULT 'x' ,\r\n" +
				"\"Amount\" numeric(10,2) ,\r\n" +
				"\"Code\" nchar(4) ,\r\n" +
				"\"Notes\" ntext )", m_orders.NamedCreateCommand("Copy"));
			Assert.StartsWith("CREATE TABLE \"Orders\" (", m_orders.CreateCommand);
		}

		[Fact]
		public void IndexesFromTheirRecords()
		{
			byte[] pkRecord = IndexRecord("PK_Orders", true, true, "Id", 1);
			// A primary-key record gives an ALTER TABLE constraint instead of CREATE INDEX, and it
			// is dropped with DROP CONSTRAINT.
			SqlCeIndex pk = new SqlCeIndex(m_orders, pkRecord, 0);
			pk.Columns.Add(new SqlCeIndexColumn(pk, pkRecord, 0));
			Assert.Equal("ALTER TABLE \"Orders\" ADD CONSTRAINT \"PK_Orders\" PRIMARY KEY (\"Id\")", pk.CreateCommand);
			Assert.Equal("ALTER TABLE \"Orders\" DROP CONSTRAINT \"PK_Orders\"", pk.DropCommand);

			byte[] first = IndexRecord("IX_Name", true, false, "Name", 1);
			SqlCeIndex index = new SqlCeIndex(m_orders, first, 0);
			index.Columns.Add(new SqlCeIndexColumn(index, first, 0));
			// A column can come from a further record, whose short of 2 gives DESC, or from a bare
			// name, which sorts ASC.
			index.Columns.Add(new SqlCeIndexColumn(index, IndexRecord("IX_Name", true, false, "Code", 2), 0));
			index.Columns.Add(new SqlCeIndexColumn(index, "CustId"));
			Assert.Equal("CREATE UNIQUE INDEX \"IX_Name\" ON \"Orders\" (\"Name\" ASC, \"Code\" DESC, \"CustId\" ASC)",
				index.CreateCommand);
			// Delimiter 1 replaces every pair of double quotes with square brackets.
			Assert.Equal("CREATE UNIQUE INDEX [IX_Name] ON [Orders] ([Name] ASC, [Code] DESC, [CustId] ASC)",
				index.GetCreateCommand((ColumnDelimiter)1));
			Assert.Equal("DROP INDEX \"Orders\".\"IX_Name\"", index.DropCommand);

			// Replacing a slot drops the old name from lookups and indexes the new one.
			index.Columns[1] = new SqlCeIndexColumn(index, "Amount");
			Assert.False(index.Columns.Contains("Code"));
			Assert.Same(index.Columns[1], index.Columns["Amount"]);
			// Assigning a name that another slot already holds throws ArgumentException and leaves
			// that other slot unchanged.
			Assert.Throws<ArgumentException>(() => index.Columns[0] = new SqlCeIndexColumn(index, "CustId"));
			Assert.Same(index.Columns[2], index.Columns["CustId"]);
		}

		[Fact]
		public void ForeignKeyFromItsRecord()
		{
			// The 1812-byte foreign-key record holds the key name at 0, the referenced table at
			// 258, the update rule at 774 and the delete rule at 1032. Both rules are copied into
			// the DDL as written.
			byte[] data = new byte[1812];
			Text(data, 0, "FK_Cust");
			Text(data, 258, "Customers");
			Text(data, 774, "NO ACTION");
			Text(data, 1032, "CASCADE");
			SqlCeForeignKey fk = new SqlCeForeignKey(m_orders, data, 0);
			// The referenced table is looked up by name in the database's Tables when the key is
			// built.
			Assert.Same(m_customers, fk.RefTable);
			fk.FKColumns.Add(m_orders.Columns["CustId"]);
			fk.PKColumns.Add(m_customers.Columns["Id"]);

			Assert.Equal("ALTER TABLE \"Orders\" ADD CONSTRAINT \"FK_Cust\" FOREIGN KEY (\"CustId\") " +
				"REFERENCES \"Customers\" (\"Id\") ON UPDATE NO ACTION ON DELETE CASCADE", fk.CreateCommand);
			Assert.Equal("ALTER TABLE [Orders] ADD CONSTRAINT [FK_Cust] FOREIGN KEY ([CustId]) " +
				"REFERENCES [Customers] ([Id]) ON UPDATE NO ACTION ON DELETE CASCADE", fk.GetCreateCommand((ColumnDelimiter)1));
			Assert.Equal("ALTER TABLE \"Orders\" DROP CONSTRAINT \"FK_Cust\"", fk.DropCommand);

			// The NULs overwrite the last two letters of Customers, so the name reads Regions. A
			// table missing from the database gives a null RefTable and an empty column list.
			Text(data, 258, "Regions\0\0");
			SqlCeForeignKey later = new SqlCeForeignKey(m_orders, data, 0);
			Assert.Null(later.RefTable);
			Assert.Contains("REFERENCES \"Regions\" ()", later.CreateCommand);
		}

		[Fact]
		public void SchemaTableDescribesEachColumnInItsOwnSlot()
		{
			// The table has one row per column in column order, so Notes is row 5.
			DataTable dt = new SqlCeSchemaTable(m_orders).DataTable;
			Assert.Equal(6, dt.Rows.Count);
			DataRow id = dt.Rows[0], notes = dt.Rows[5];
			Assert.Equal("Id", id["ColumnName"]);
			// IsIdentity follows the identity short, AllowDBNull follows the Nullable flag, and
			// IsLong follows the Long flag.
			Assert.Equal(true, id["IsIdentity"]);
			Assert.Equal(false, id["AllowDBNull"]);
			Assert.Equal(false, notes["IsIdentity"]);
			Assert.Equal(true, notes["IsLong"]);
			Assert.Equal(false, notes["IsRowVersion"]);
			Assert.Equal("Orders", notes["BaseTableName"]);
		}
	}
}
