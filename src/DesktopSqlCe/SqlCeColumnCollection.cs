using Dallerex.Data;

namespace Dallerex.DesktopSqlCe
{
	/// <summary>
	/// A <see cref="TypedColumnCollection"/> for SQL Server CE.
	/// </summary>
	public class SqlCeColumnCollection : TypedColumnCollection<SqlCeColumn>
	{
		/// <summary>
		/// Starts with a new, empty DbColumnCollection; the other overload wraps a given one.
		/// </summary>
		public SqlCeColumnCollection() : base(new DbColumnCollection())
		{
		}

		public SqlCeColumnCollection(DbColumnCollection dbColumns) : base(dbColumns)
		{
		}
	}
}
