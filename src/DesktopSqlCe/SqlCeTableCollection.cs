/*
 * Fixes TypedTableCollection to SqlCeTable, over either a new empty DbTableCollection or one
 * shared with the caller.
 */
using Dallerex.Data;

namespace Dallerex.DesktopSqlCe
{
	public class SqlCeTableCollection : TypedTableCollection<SqlCeTable>
	{
		public SqlCeTableCollection()
			: base(new DbTableCollection())
		{
		}

		public SqlCeTableCollection(DbTableCollection dbTables)
			: base(dbTables)
		{
		}
	}
}
