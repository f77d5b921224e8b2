/*
 * Reads the rows of a SqlCeRowset through the DbDataReader API in one of three modes, chosen
 * before the first Read. Row mode steps the rowset cursor. Bulk mode fetches all rows and then
 * steps through them with GetNextRow. Buffered mode copies the rowset into a DataTable and walks
 * its rows. In Buffered mode the getters read the current DataRow; in the other modes they read
 * the rowset, whose columns are numbered from 1. When the rowset has a bookmark column in slot 0
 * of its Columns, the name, type and count members skip over it.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Collections;
using System.Runtime.InteropServices;
using Dallerex.Data;

namespace Dallerex.DesktopSqlCe
{
	//
	//	class SqlCeDataReader
	public class SqlCeDataReader : DbDataReader
	{
		//
		//	constructor
		#region constructors
		//	internal
		internal SqlCeDataReader(SqlCeRowset rowset)
		{
			// The reader takes over the rowset: Dispose(true) disposes it.
			m_rowset = rowset;
		}
		#endregion

		//
		//	destructor
		#region destructor
		~SqlCeDataReader()
		{
			// The finalizer passes false, so it does not touch the DataTable or the rowset, which
			// may already have been finalized.
			Dispose(false);
		}
		#endregion

		//
		//	public properties
		#region public properties
		public SqlCeDataReaderMode Mode
		{
			get
			{
				return m_mode;
			}
			set
			{
				// Set this before the first Read. The first call fetches rows according to the
				// mode, and later Reads and getters switch on the mode again, so changing it
				// afterwards makes them read from a source that was never loaded.
				m_mode = value;
			}
		}

		public void Seek(DbSeekOptions dbSeekOptions, object[] index)
		{
			// Seek moves the rowset cursor, and only Row mode reads from that cursor directly; a
			// failed rowset seek becomes a SqlCeException.
			if(m_mode != SqlCeDataReaderMode.Row)
				throw new InvalidOperationException("Seek can only be used in Row mode.");

			if(!m_rowset.Seek(dbSeekOptions, index))
				throw new SqlCeException("Record not found.");
		}

		public SqlCeRowset Rowset
		{
			get
			{
				return m_rowset;
			}
		}

		public DataTable DataTable
		{
			get
			{
				return m_dataTable;
			}
		}
		#endregion

		//
		//	overrides
		#region overrides
		public override int RecordsAffected
		{
			get
			{
				return m_nRecords;;
			}
		}

		public override bool IsClosed
		{
			get
			{
				return !m_rowset.IsOpen;
			}
		}

		public override bool NextResult()
		{
			// Only one result set is supported, so there is never a next one.
			return false;
		}

		public override void Close()
		{
			// Buffered mode releases the table and resets the row position but does not close the
			// rowset; the other modes close the rowset if it is open.
			if(m_mode == SqlCeDataReaderMode.Buffered)
			{
				if(m_dataTable != null)
					m_dataTable.Dispose();
				m_iRow = -1;
				m_row = null;
			}
			else
			{
				if(m_rowset.IsOpen)
					m_rowset.Close();
			}
		}

		public override bool Read()
		{
			bool bRet = true;

			// m_bRead separates the first call, which moves to the first row, from later calls,
			// which advance by one row.
			if(!m_bRead)
			{
				switch(m_mode)
				{
					case SqlCeDataReaderMode.Row:
						bRet = m_rowset.MoveFirst();
						break;

					case SqlCeDataReaderMode.Bulk:
						// All rows are fetched first, and GetNextRow then moves to the first of
						// them.
						m_rowset.GetAllRows();
						bRet = m_rowset.GetNextRow();
						break;

					case SqlCeDataReaderMode.Buffered:
						// If loading fails, bRet is false and m_iRow stays -1, so later Reads also
						// return false.
						m_dataTable = m_rowset.BuildDataTable("DataReader");
						bRet = m_rowset.LoadDataTable(m_dataTable);
						if(bRet)
						{
							// For example, with 2 rows the first Read sets m_iRow to 0; later
							// Reads move it to 1 (true), then to 2, which equals Count, so it is
							// reset to -1 and Read returns false.
							if(m_dataTable.Rows.Count > 0)
							{
								m_iRow = 0;
								m_row = m_dataTable.Rows[0];
							}
							else
							{
								bRet = false;		//	EOF
								m_iRow = -1;
								m_row = null;
							}
						}
						break;
				}
				// This is set even when the first fetch finds nothing, so the next call takes the
				// advance branch instead of fetching again.
				m_bRead = true;
			}
			else
			{
				switch(m_mode)
				{
					case SqlCeDataReaderMode.Row:
						bRet = m_rowset.MoveNext();
						break;

					case SqlCeDataReaderMode.Bulk:
						bRet = m_rowset.GetNextRow();
						break;

					case SqlCeDataReaderMode.Buffered:
						// m_iRow == -1 means there is no current row, either because the table is
						// empty or because the reader has passed the end.
						if(m_iRow != -1 && m_iRow < m_dataTable.Rows.Count)
						{
							m_iRow++;
							if(m_iRow < m_dataTable.Rows.Count)
							{
								m_row = m_dataTable.Rows[m_iRow];
								bRet = true;
							}
							else
							{
								m_row = null;
								m_iRow = -1;
								bRet = false;
							}
						}
						else
							bRet = false;	//	still past the end
						break;
				}
			}
			return bRet;
		}

		public override int Depth
		{
			get
			{
				return 0;
			}
		}

		public override DataTable GetSchemaTable()
		{
			// A new schema table is built from the rowset on every call.
			SqlCeSchemaTable schema = new SqlCeSchemaTable(m_rowset);
			return schema.DataTable;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected override void Dispose(bool bDisposing)
		{
			// The flag makes a repeated Dispose, or the finalizer after an explicit Dispose, do
			// nothing.
			if(m_bDisposed)
				return;

			if(bDisposing)
			{
				// The managed table and rowset are released only on an explicit Dispose, not from
				// the finalizer.
				if(m_dataTable != null)
					m_dataTable.Dispose();
				m_rowset.Dispose();
			}
			m_bDisposed = true;
		}

		public override object	GetValue(int i)
		{
			// Reader column i is rowset column i + 1; for example, i = 0 reads rowset column 1.
			if(m_mode == SqlCeDataReaderMode.Buffered)
				return m_row[i];
			else
				return m_rowset.GetObject(i + 1);
		}

		public override Int64 GetInt64(int i)
		{
			if(m_mode == SqlCeDataReaderMode.Buffered)
				return (Int64) m_row[i];
			else
				return m_rowset.GetInt64(i + 1);
		}

		public override double GetDouble(int i)
		{
			if(m_mode == SqlCeDataReaderMode.Buffered)
				return (double) m_row[i];
			else
				return m_rowset.GetDouble(i + 1);
		}
		
		public override bool GetBoolean(int i)
		{
			if(m_mode == SqlCeDataReaderMode.Buffered)
				return (bool) m_row[i];
			else
				return m_rowset.GetBoolean(i + 1);
		}

		public override Guid GetGuid(int i)
		{
			if(m_mode == SqlCeDataReaderMode.Buffered)
				return (Guid) m_row[i];
			else
				return m_rowset.GetGuid(i + 1);
		}

		public override DateTime GetDateTime(int i)
		{
			if(m_mode == SqlCeDataReaderMode.Buffered)
				return (DateTime) m_row[i];
			else
				return m_rowset.GetDateTime(i + 1);
		}

		public override Int32 GetInt32(int i)
		{
			if(m_mode == SqlCeDataReaderMode.Buffered)
				return (Int32) m_row[i];
			else
				return m_rowset.GetInt32(i + 1);
		}

		public override byte GetByte(int i)
		{
			if(m_mode == SqlCeDataReaderMode.Buffered)
				return (byte) m_row[i];
			else
				return m_rowset.GetByte(i + 1);
		}

		public override decimal GetDecimal(int i)
		{
			if(m_mode == SqlCeDataReaderMode.Buffered)
				return (decimal) m_row[i];
			else
				return m_rowset.GetDecimal(i + 1);
		}
   
		public override float GetFloat(int i)
		{
			if(m_mode == SqlCeDataReaderMode.Buffered)
				return (float) m_row[i];
			else
				return m_rowset.GetSingle(i + 1);
		}
   
		public override string GetString(int i)
		{
			if(m_mode == SqlCeDataReaderMode.Buffered)
				return (string) m_row[i];
			else
				return m_rowset.GetString(i + 1);
		}

		public override char GetChar(int i)
		{
			if(m_mode == SqlCeDataReaderMode.Buffered)
				return (char) m_row[i];
			else
				return m_rowset.GetChar(i + 1);
		}

		public override short GetInt16(int i)
		{
			if(m_mode == SqlCeDataReaderMode.Buffered)
				return (short) m_row[i];
			else
				return m_rowset.GetInt16(i + 1);
		}
		
		public override object	this[String name]
		{
			get
			{
				if(m_mode == SqlCeDataReaderMode.Buffered)
					return m_row[name];
				else
					return m_rowset.GetObject(name);
			}
		}

		public override object	this[int i]
		{
			get
			{
				if(m_mode == SqlCeDataReaderMode.Buffered)
					return m_row[i];
				else
					return m_rowset.GetObject(i + 1);
			}
		}

		public override bool	IsDBNull(int i)
		{
			if(m_mode == SqlCeDataReaderMode.Buffered)
				return (m_row[i] == null || m_row[i] == DBNull.Value);
			else
				return m_rowset.IsNull(i + 1);
		}

		public override long	GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length)
		{
			return 0;
		}
		
		public override Type GetFieldType(int i)
		{
			// A buffered reader gives the type of the column of its table, which a null value
			// does not show; before the first Read the rowset column gives it.
			if(m_mode == SqlCeDataReaderMode.Buffered && m_dataTable != null)
				return m_dataTable.Columns[i].DataType;
			else
			{
				// When a bookmark is present it takes Columns[0], so reader column i is at
				// Columns[i + 1]; for example, i = 0 maps to Columns[1].
				if(m_rowset.HasBookmark)
					i++;
				return m_rowset.Columns[i].Type.Type;
			}
		}

		public override int GetValues(object[] values)
		{
			int iCol = 0;
			int nCols;

			if(m_mode == SqlCeDataReaderMode.Buffered)
			{
				// Copies as many values as the shorter of the column count and the array length,
				// and returns that number; for example, 5 columns into a 3-slot array returns 3.
				nCols = m_dataTable.Columns.Count;
				for(iCol = 0 ; iCol < nCols ; iCol++)
				{
					if(iCol < values.Length)
						values[iCol] = m_row[iCol];
					else
						return iCol;
				}
			}
			else
			{
				int i = 0;
				nCols = m_rowset.Columns.Count;

				if(m_rowset.HasBookmark)
					i = 1;

				// The loop bound drops the bookmark column from the count, while GetObject keeps
				// 1-based numbering.
				for(iCol = 0 ; iCol < nCols - i; iCol ++)
				{
					if(iCol < values.Length)
						values[iCol] = m_rowset.GetObject(iCol + 1);
					else
						return iCol;
				}
			}
			
			return iCol;
		}
		
		public override String GetName(int i)
		{
			if(m_rowset.HasBookmark)
				i++;

			return m_rowset.Columns[i].Name;
		}

		public override int			FieldCount
		{
			get
			{
				if(m_rowset.HasBookmark)
					return m_rowset.Columns.Count - 1;
				else
					return m_rowset.Columns.Count;
			}
		}

		public override int GetOrdinal(String name)
		{
			int i = m_rowset.GetColumnIndex(name);
			if(i == -1)
				throw new IndexOutOfRangeException("Invalid field name: " + name);
			// The rowset gives -1 for an unknown name; any other index is reduced by one, so
			// rowset index 3 becomes reader ordinal 2.
			return i - 1;
		}

		public override String GetDataTypeName(int i)
		{
			if(m_rowset.HasBookmark)
				i++;
				
			return m_rowset.Columns[i].Type.SqlTypeName;
		}

		public override long	GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length)
		{
			return 0;
		}

		public override IEnumerator GetEnumerator()
		{
			// Only Buffered mode can be enumerated, and only after the first Read has built the
			// table; the enumeration yields DataRow objects.
			if(m_mode == SqlCeDataReaderMode.Buffered)
			{
				if(m_dataTable != null)
					return m_dataTable.Rows.GetEnumerator();
				else
					throw new InvalidOperationException("Internal data table is not initialized.");
			}
			else
				throw new InvalidProgramException("The method or operation is not implemented.");
		}

		public override bool		HasRows
		{
			get
			{
				if(m_mode == SqlCeDataReaderMode.Buffered)
				{
					// Before the first Read in Buffered mode the table does not exist yet, so this
					// reports no rows.
					if(m_dataTable != null)
						return !(m_dataTable.Rows.Count == 0);
					else
						return false;
				}
				// The other modes rely on the rowset's RowCount, where any nonzero value counts as
				// having rows.
				return !(m_rowset.RowCount == 0);
			}
		}
		#endregion

		//
		//	member variables
		#region member variables

		//	internal
		protected SqlCeRowset	m_rowset = null;

		//	private
		private bool m_bDisposed = false;
		private bool m_bRead = false;							//	have we read any records yet?
		/// <summary>
		/// Bulk is the mode used when the caller does not set one.
		/// </summary>
		private SqlCeDataReaderMode m_mode = SqlCeDataReaderMode.Bulk;
		private int m_nRecords = 0;
		private DataTable m_dataTable = null;
		/// <summary>
		/// -1 means there is no current buffered row; m_row is null whenever this is -1.
		/// </summary>
		private int	m_iRow = -1;
		private DataRow m_row = null;
		#endregion
	}

	/// <summary>
	/// How a SqlCeDataReader fetches its rows.
	/// </summary>
	public enum SqlCeDataReaderMode
	{
		Row,
		Bulk,
		Buffered
	}
}
