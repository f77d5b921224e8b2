/*
 * Generates insert, update and delete commands for a SqlCeDataAdapter on top of DbCommandBuilder.
 * The builder hooks the adapter's RowUpdating event, which hands each row update back to the base
 * class. Parameters get their types and sizes from the schema rows, and the placeholder style
 * follows the database's major version.
 */
namespace Dallerex.DesktopSqlCe
{
	using System;
	using System.Data;
	using System.Data.Common;
	using System.Globalization;

	public class SqlCeCommandBuilder : DbCommandBuilder
	{
		private SqlCeRowUpdatingEventHandler m_rowUpdatingEventHandler;
		
		public SqlCeCommandBuilder()
		{
			// Updates set every column, not only those that changed.
			SetAllValues = true;
		}

		public SqlCeCommandBuilder(SqlCeDataAdapter adapter) : this()
		{
			DataAdapter = adapter;
		}

		protected override DbCommand InitializeCommand(DbCommand command)
		{
            if (command != null)
            {
                // Each generated command is prepared before the base class sets it up.
                command.Prepare();
            }
			return base.InitializeCommand(command);
		}

		public SqlCeDataAdapter DataAdapter
		{
			get 
			{ 
				return (SqlCeDataAdapter) base.DataAdapter;
			}
			set 
			{
				SqlCeDataAdapter oldVal = base.DataAdapter as SqlCeDataAdapter;

				if (oldVal != value)
				{
					if (oldVal != null)
					{
						// Unhooks the handler from the old adapter. The base setter then calls
						// SetRowUpdatingHandler for the old adapter, which is skipped, and the new.
						oldVal.RowUpdating -= m_rowUpdatingEventHandler;
						m_rowUpdatingEventHandler = null;
					}
				}

				base.DataAdapter = value;
			}
		}

		protected override void ApplyParameterInfo(DbParameter parameter, DataRow row, 
			StatementType statementType, bool whereClause)
		{
			SqlCeParameter ceParam = parameter as SqlCeParameter;

			if (ceParam != null)
			{
				// The int casts come before the byte casts because a boxed int can only be unboxed
				// to int. Parameters that are not SqlCeParameter are left as they are.
				int size = (int) row["ColumnSize"];
				ceParam.SqlDbType  = (SqlDbType) row["ProviderType"];
				ceParam.IsNullable = (bool) row["AllowDBNull"];
				ceParam.Scale      = (byte) (int) row["NumericScale"];
				ceParam.Precision  = (byte) (int) row["NumericPrecision"];
								   // cap at maximum for device
				ceParam.Size       = (size > 0x2000) ? 0 : size; 
			}
		}

		protected override string GetParameterName(string parameterName)
		{
			throw new NotSupportedException();
		}
		
		protected override string GetParameterName(int parameterOrdinal)
		{
			// Ordinal 3 gives "@p3", which matches the named placeholder below.
			return "@p" + parameterOrdinal.ToString(CultureInfo.InvariantCulture);
		}
        
		protected override string GetParameterPlaceholder(int parameterOrdinal)
		{
			SqlCeDataAdapter da = base.DataAdapter as SqlCeDataAdapter;
			if (da != null)
			{
				// Only a major version 2 database gets positional "?" marks. Any other version, or
				// no SqlCeDataAdapter, gets "@pN".
				if (da.SelectCommand.Connection.SqlCeDatabase.MajorVersion == 2)
				{
					return "?";
				}
			}
			return "@p" + parameterOrdinal.ToString(CultureInfo.InvariantCulture);
		}

		protected override void SetRowUpdatingHandler(DbDataAdapter adapter)
		{
			SqlCeDataAdapter da = adapter as SqlCeDataAdapter;
			// The base setter hands over the adapter being replaced as well; it is not hooked again.
			if (da != null && da != base.DataAdapter)
			{
				m_rowUpdatingEventHandler = new SqlCeRowUpdatingEventHandler(SqlCeRowUpdatingHandler);
				da.RowUpdating += m_rowUpdatingEventHandler;
			}
		}

		private void SqlCeRowUpdatingHandler(object sender, SqlCeRowUpdatingEventArgs e)
		{
			// The base handler builds the statement the adapter runs for the row.
			this.RowUpdatingHandler(e);
		}

	}
}
