/*
 * Parses connection strings into SqlCeConnection settings and reads private fields by reflection
 * where no public property shows them. The cases cover the path and temp-folder values, which of
 * several password tags wins, the address and port settings with a port fallback, and the
 * case-insensitive local and encrypt flags.
 */
using System.Reflection;
using Dallerex.DesktopSqlCe;
using Xunit;

namespace Dallerex.DesktopSqlCe.Tests
{
	/// <summary>
	/// The settings that a connection string gives.
	/// </summary>
	public class ConnectionStringTests
	{
		static object Field(object obj, string strName)
		{
			// A wrong field name makes GetField return null, and the GetValue call then throws
			// NullReferenceException.
			return obj.GetType().GetField(strName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(obj);
		}

		static string Password(SqlCeConnection connection)
		{
			return ((RSQL_DATABASE)Field(connection.SqlCeDatabase, "m_dbProps")).strPassword;
		}

		[Fact]
		public void DataSourceAndTempPathKeepTheirCase()
		{
			SqlCeConnection connection = new SqlCeConnection(
				"Data Source=\\My Documents\\Orders.sdf; SSCE:Temp File Directory=\\Temp\\A ;");
			Assert.Equal("\\My Documents\\Orders.sdf", connection.FileName);
			Assert.Equal("\\My Documents\\Orders.sdf", connection.DataSource);
			Assert.Equal("\\Temp\\A", connection.TempPath);
			// With no address and no local flag, the connection uses RAPI.
			Assert.True(connection.UsingRapi);
			Assert.False(connection.SqlCeDatabase.Encrypted);

			connection.ChangeDatabase("b.sdf");
			Assert.Equal("b.sdf", connection.Database);
		}

		[Fact]
		public void LongerPasswordTagsComeFirst()
		{
			// The longer tag wins: SSCE:Database Password over Database Password, and either one
			// over plain Password.
			Assert.Equal("B", Password(new SqlCeConnection("Password=A; SSCE:Database Password=B")));
			Assert.Equal("C", Password(new SqlCeConnection("Password=A; Database Password=C")));
			Assert.Equal("A", Password(new SqlCeConnection("Data Source=x.sdf; Password=A")));
		}

		[Fact]
		public void AnAddressTurnsRapiOffAndABadPortFallsBack()
		{
			// Spaces around the address are trimmed, and giving an address turns RAPI off.
			SqlCeConnection connection = new SqlCeConnection("dssce:ip= 127.0.0.1 ; dssce:port=6000");
			Assert.False(connection.UsingRapi);
			Assert.Equal("127.0.0.1", Field(connection, "m_strIP"));
			Assert.Equal(6000, Field(connection, "m_nPort"));

			// A port that is not a number falls back to 5691 instead of throwing.
			connection.ConnectionString = "dssce:ip=127.0.0.1; dssce:port=abc";
			Assert.Equal(5691, Field(connection, "m_nPort"));
		}

		[Fact]
		public void LocalAndEncryptionAreReadWithoutCase()
		{
			// Keys and values match without case. True turns RAPI off and sets encryption; false
			// and no give the opposite.
			SqlCeConnection connection = new SqlCeConnection("Data Source=a.sdf; dssce:local=True; SSCE:Encrypt Database=TRUE");
			Assert.False(connection.UsingRapi);
			Assert.True(connection.SqlCeDatabase.Encrypted);

			connection = new SqlCeConnection("Data Source=a.sdf; dssce:local=false; ssce:encrypt database=no");
			Assert.True(connection.UsingRapi);
			Assert.False(connection.SqlCeDatabase.Encrypted);
		}
	}
}
