/*
 * Adds rows to one table of a SqlCeDatabase. Open requires the database to be open, opens a rowset
 * on the named table and prepares an empty row. SetValue fills columns of that row by number or
 * name, and Insert writes it and prepares the next. Close and both Dispose paths release the
 * rowset.
 */
using System;
using System.Data.Common;
using Dallerex.Data;

namespace Dallerex.DesktopSqlCe
{
	public class SqlCeInsert : System.IDisposable
	{
		//
		//	constructor
		#region constructors

		public SqlCeInsert(SqlCeDatabase dbSqlCe)
		{
			m_dbSqlCe = dbSqlCe;
		}

        public SqlCeInsert(SqlCeConnection connection)
        {
		    m_dbSqlCe = connection.SqlCeDatabase;
        }
		#endregion

		//
		//	destructor
		#region destructor

		~SqlCeInsert()
		{
			Dispose(false);
		}
		#endregion

		//
		//	methods
		#region methods

		protected void Dispose(bool bDisposing)
		{
			Close();
		}

		public void Close()
		{
			if(m_rowset != null)
			{
				m_rowset.Dispose();
				m_rowset = null;
			}
		}

		public void Open(string strTable)
		{
			if(!m_dbSqlCe.IsOpen)
				throw new InvalidOperationException("Database not open.");

			SqlCeTable table = new SqlCeTable(m_dbSqlCe, strTable);
			// Any rowset left from an earlier Open is released before the new one replaces it.
			Close();
			m_rowset = table.Open();
			m_rowset.PrepareRow();
		}

		public void Insert()
		{
            // A failed insert throws an exception built from the device's error over the pipe, and
            // no new row is prepared.
            if (!m_rowset.Insert())
                throw SqlCeException.FromDevice(m_dbSqlCe.GetPipe());

			m_rowset.PrepareRow();
		}

		public void SetValue(int iColumn, Object value)
		{
			m_rowset.SetValue(iColumn, value);
		}

		public void SetValue(string strColumn, Object value)
		{
			m_rowset.SetValue(strColumn, value);
		}
		#endregion

		#region IDisoposable
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion

		//
		//	member variables
		#region member variables

		private SqlCeDatabase	m_dbSqlCe;
		private SqlCeRowset		m_rowset = null;
		#endregion

	}
}
