/*
 * Two immutable event payloads: the name of a table that was created, and a table-copy status.
 * Each value is fixed by its constructor and can only be read afterwards.
 */
using System;

namespace Dallerex.DesktopSqlCe
{
	public class SqlCeTableCreatedEventArgs : EventArgs
	{
		string m_strTableName;

		public SqlCeTableCreatedEventArgs(string strTableName)
		{
			m_strTableName = strTableName;
		}

		public string TableName
		{
			get
			{
				return m_strTableName;
			}
		}
	}

	public class SqlCeTableCopyEventArgs : EventArgs
	{
		TableCopyStatus m_status = TableCopyStatus.Done;

		public SqlCeTableCopyEventArgs(TableCopyStatus status)
		{
			m_status = status;
		}

		public TableCopyStatus Status
		{
			get
			{
				return m_status;
			}
		}
	}
}
