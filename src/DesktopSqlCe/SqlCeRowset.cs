using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Data;
using System.Data.SqlTypes;
using System.Windows.Forms;

namespace Dallerex.DesktopSqlCe
{
	/// <summary>
	/// SqlCeRowset Summary.
	/// </summary>
	public class SqlCeRowset : Dallerex.Data.IRowset, IDisposable
	{
		#region Constructor and destructor
	
		/// <summary>
		/// Snapshot filled by LoadColumnInfo during construction. The type, index, column counts
		/// and HResult are all read from it.
		/// </summary>
		protected
		RowsetInfo m_rowsetInfo;

		public event SqlCeRowLoadedEventHandler RowLoaded;

		protected SqlCeDatabase m_db = null;
		protected IntPtr m_pRowset = IntPtr.Zero;
		protected bool m_bIsDisposed = false;
		/// <summary>
		/// Data columns, including a leading bookmark when there is one.
		/// </summary>
		protected SqlCeColumnCollection m_arrCol = new SqlCeColumnCollection();
		/// <summary>
		/// Seek columns, in the order Seek expects its key values.
		/// </summary>
		protected SqlCeColumnCollection m_arrIdx = new SqlCeColumnCollection();
		/// <summary>
		/// Used by Insert and Update, which pass it as its numeric value.
		/// </summary>
		protected SqlCeReportError m_reportError = SqlCeReportError.Sync;

		internal SqlCeRowset(
			SqlCeDatabase		db,
			IntPtr				pRowset
			)
		{
			m_db = db;
			m_pRowset = pRowset;
			LoadColumnInfo();
		}

		/// <summary>
		/// Internal so that CopyColumn can hand over the target's native handle.
		/// </summary>
		internal IntPtr Ptr
		{
			get { return m_pRowset; }
		}

		~SqlCeRowset()
		{
			// The finalizer path also goes through Close, which uses m_db and its pipe.
			Dispose(false);
		}
	
		public bool HasBookmark
		{
			get { return m_arrCol[0].Ordinal == 0; }
		}

		protected void LoadColumnInfo()
		{
			SqlCeApi.RowsetGetInfo(m_pRowset, out m_rowsetInfo);
			// With no data columns, nothing is read and both collections keep their current
			// contents.
			if (m_rowsetInfo.nColumns != 0)
			{
				int i;
				// The native column info holds the data columns first and the index columns after
				// them, in one array. Example: 3 data and 2 index columns give 5 entries; entries
				// 0 to 2 go to m_arrCol and entries 3 to 4 go to m_arrIdx.
				int nCols = m_rowsetInfo.nColumns + m_rowsetInfo.nIndexColumns;
				COLUMNINFO[] colinfos = new COLUMNINFO[nCols];
				SqlCeApi.GetColumnInfo(m_pRowset, colinfos, nCols);
				m_arrCol.Clear();
				m_arrIdx.Clear();
				for (i = 0; i < nCols; i++)
				{
					SqlCeColumn column = new SqlCeColumn();
					string name;
					// Ordinal 0 on the first entry marks a bookmark. It is named "*", and
					// HasBookmark relies on it staying at m_arrCol[0].
					if (i == 0 && colinfos[0].iOrdinal == 0)
						name = "*";
					else
						name = colinfos[i].strName;
					// Duplicate names get the lowest free numeric suffix: a second "Id" becomes
					// "Id1" and a third becomes "Id2". The search looks only at data columns
					// already added.
					if (m_arrCol.Contains(name))
					{
						int j = 1;
						while (m_arrCol.Contains(name + j.ToString()))
							j++;
						name = name + j.ToString();
					}
					column.Name = name;
					column.Flags = colinfos[i].dwFlags;
					column.Size = (int) colinfos[i].ulColumnSize;
					column.Type = new SqlCeColumnType((Dallerex.Data.OleDbType) colinfos[i].wBlobType, column.IsFixedLength, column.IsLong);
					column.Precision = colinfos[i].bPrecision;
					column.Scale = colinfos[i].bScale;
					column.Ordinal = (int) colinfos[i].iOrdinal;
					if (i < m_rowsetInfo.nColumns)
						m_arrCol.Add(column);
					else
						m_arrIdx.Add(column);
				}
			}
		}

		/// <summary>
		/// Captured when the column info was loaded and never refreshed afterwards.
		/// </summary>
		public int HResult { get { return m_rowsetInfo.hr; } }
		/// <summary>
		/// Queried from the native side on every access.
		/// </summary>
		public int RowCount { get { return SqlCeApi.GetRowCount(m_pRowset); } }

		public SqlCeReportError ReportError
		{
			get { return m_reportError; }
			set { m_reportError = value; }
		}

		/// <summary>
		/// Closes the rowset
		/// </summary>
		/// <returns>true if the rowset was successfully closed; otherwise, false</returns>
		public bool Close()
		{
			// When the database is already closed, the handle is dropped without a native close
			// and true is returned.
			if (!m_db.IsOpen)
			{
				// Database closed unexpectedly?
				m_pRowset = IntPtr.Zero;
				return true;
			}
			else if (IsOpen)
			{
				Pipe pipe = m_db.GetPipe();
				// If the pipe is closed, the handle is still cleared, but without a native close.
				if (pipe.IsOpen)
					SqlCeApi.RowsetClose(pipe.PipePtr, m_pRowset);
				m_pRowset = IntPtr.Zero;
				return true;
			}
			else
				return false;
		}

		/// <summary>
		/// Tells whether or not the rowset is open
		/// </summary>
		public bool IsOpen
		{
			get { return m_pRowset != IntPtr.Zero; }
		}

		/// <summary>
		/// Tells whether or not the rowset is a table type
		/// </summary>
		public bool IsTable
		{
			get { return m_rowsetInfo.nType == 0; }
		}

		/// <summary>
		/// Tells whether or not the rowset is a command result type
		/// </summary>
		public bool IsCommand
		{
			get { return m_rowsetInfo.nType == 1; }
		}

		/// <summary>
		/// Returns a reference to the owning database
		/// </summary>
		/// <returns>SqlCeDatabase</returns>
		public SqlCeDatabase Database
		{
			get { return m_db; }
		}

		/// <summary>
		/// Returns the collection of data columns
		/// </summary>
		public SqlCeColumnCollection Columns
		{
			get { return m_arrCol ; }
		}

		/// <summary>
		/// Returns the count of data columns
		/// </summary>
		/// <returns>int</returns>
		public int ColumnCount
		{
			get { return m_arrCol.Count; }
		}

		/// <summary>
		/// Returns the collection of seek columns
		/// </summary>
		public SqlCeColumnCollection SeekColumns
		{
			get { return m_arrIdx ; }
		}

		/// <summary>
		/// Returns the internal index number.
		/// </summary>
		/// <returns>int</returns>
		internal int InternalIndex
		{
			get { return m_rowsetInfo.iIndex; }
		}

		/// <summary>
		/// Sends the current row data through the pipe
		/// </summary>
		public void SetRowData()
		{
			Pipe pipe = m_db.GetPipe();
			if (!SqlCeApi.SetRowData(pipe.PipePtr, m_pRowset, 0, true))
				throw new PipeException("SetRowData failed.");
		}

		/// <summary>
		/// Retrieves the current row data through the pipe
		/// </summary>
		public void GetRowData()
		{
			Pipe pipe = m_db.GetPipe();
			if (!SqlCeApi.GetRowData(pipe.PipePtr, m_pRowset, 0))
				throw new PipeException("GetRowData failed.");
		}
	
		/// <summary>
		/// Move to the first row
		/// </summary>
		/// <returns>bool</returns>
		public bool MoveFirst()
		{
			Pipe pipe = m_db.GetPipe();
			return SqlCeApi.MoveFirst(pipe.PipePtr, m_pRowset);
		}

		/// <summary>
		/// Move to the lst row
		/// </summary>
		/// <returns>bool</returns>
		public bool MoveLast()
		{
			Pipe pipe = m_db.GetPipe();
			return SqlCeApi.MoveLast(pipe.PipePtr, m_pRowset);
		}

		/// <summary>
		/// Move to the next row
		/// </summary>
		/// <returns>bool</returns>
		public bool MoveNext()
		{
			Pipe pipe = m_db.GetPipe();
			return SqlCeApi.MoveNext(pipe.PipePtr, m_pRowset);
		}

		/// <summary>
		/// Move to the previous row
		/// </summary>
		/// <returns>bool</returns>
		public bool MovePrev()
		{
			Pipe pipe = m_db.GetPipe();
			return SqlCeApi.MovePrev(pipe.PipePtr, m_pRowset);
		}

		/// <summary>
		/// Moves to the row indicated by the specified bookmark
		/// </summary>
		/// <param name="nBookmark">uint</param>
		/// <returns>bool</returns>
		public bool MoveToBookmark(uint nBookmark)
		{
			Pipe pipe = m_db.GetPipe();
			return SqlCeApi.MoveBook(pipe.PipePtr, m_pRowset, nBookmark);
		}

		/// <summary>
		/// Moves to a row at the specified displacement from the current row
		/// </summary>
		/// <param name="nOffset">int</param>
		/// <returns>bool</returns>
		public bool MoveRelative(int nOffset)
		{
			Pipe pipe = m_db.GetPipe();
			return SqlCeApi.MoveRel(pipe.PipePtr, m_pRowset, nOffset);
		}

		/// <summary>
		/// Retrieves all rows for the result set
		/// </summary>
		public void GetAllRows()
		{
			Pipe pipe = m_db.GetPipe();
			if (!SqlCeApi.GetAllRows(pipe.PipePtr, m_pRowset))
				throw new PipeException("GetAllRows failed.");
		}

		/// <summary>
		/// Retrieves a specified number of rows for the result set
		/// </summary>
		/// <param name="nRows">int</param>
		public void GetRows(int nRows)
		{
			Pipe pipe = m_db.GetPipe();
			if (!SqlCeApi.GetRows(pipe.PipePtr, m_pRowset, nRows))
				throw new PipeException("GetRows failed.");
		}
				
		/// <summary>
		/// Retrieves the next row of the result set
		/// </summary>
		/// <returns>bool</returns>
		public bool GetNextRow()
		{
			Pipe pipe = m_db.GetPipe();
			int result = SqlCeApi.GetNextRow(pipe.PipePtr, m_pRowset);
			switch (result)
			{
				case 0:	// More rows exist
					return true;
				case 1:	// No more rows
					return false;
				// Codes 0 and 1 are the only results that do not throw. A time-out (-3) surfaces
				// as PipeException, so it can be caught with other pipe failures.
				case -1:
					throw new InvalidOperationException("Invalid rowset handle.");
				case -2:
					throw new InvalidOperationException("Unexpected message on pipe.");
				case -3:
					throw new PipeException("Time-out waiting for data.");
				default:
					throw new InvalidOperationException("GetNextRow returned " + result.ToString());
			}
		}
		
		// Dispose of this object.
		// This code added to correctly implement the disposable pattern.
		public void Dispose() 
		{
			Dispose(true);
			// Take yourself off the Finalization queue 
			// to prevent finalization code for this object
			// from executing a second time.
			GC.SuppressFinalize(this);
		}

		// Dispose(bool disposing) executes in two distinct scenarios.
		// If disposing equals true, the method has been called directly
		// or indirectly by a user's code. Managed and unmanaged resources
		// can be disposed.
		// If disposing equals false, the method has been called by the 
		// runtime from inside the finalizer and you should not reference 
		// other objects. Only unmanaged resources can be disposed.
		protected virtual void Dispose(bool bDisposing) 
		{
			// Close runs at most once here. The flag is set after it, so if Close throws, the
			// object is not marked disposed and a later call tries again.
			if (m_bIsDisposed) return;

			Close();
			m_bIsDisposed = true;
		}

		/// <summary>
		/// Returns True if the value in the specified column is NULL.
		/// </summary>
		/// <param name="iColumn">int: The zero-based index of the column (except for column zero)</param>
		/// <returns>bool</returns>
		public bool IsNull(int iColumn)
		{
			bool bIsNull = false;
			COLUMNDATA data;
			if (SqlCeApi.GetColumnDataI(m_pRowset, iColumn, out data))
				bIsNull = (data.dbStatus == Dallerex.Data.ColumnStatus.IsNull);
			return bIsNull;
		}

		/// <summary>
		/// Returns True if the value in the specified column is NULL.
		/// </summary>
		/// <param name="strColName">string: The name of the column (unless column zero)</param>
		/// <returns>bool</returns>
		public bool IsNull(string strColName)
		{
			bool bIsNull = false;
			COLUMNDATA data;
			if (SqlCeApi.GetColumnDataN(m_pRowset, strColName, out data))
				bIsNull = (data.dbStatus == Dallerex.Data.ColumnStatus.IsNull);
			return bIsNull;
		}

		/// <summary>
		/// Returns the index of the specified column according to column name.
		/// </summary>
		/// <param name="strColName">Name of the column</param>
		/// <returns>-1 if no match is found, otherwise the column index</returns>
		public int GetColumnIndex(string strColName)
		{
			int iColumn = -1;
			if (SqlCeApi.GetColumnNo(m_pRowset, strColName, out iColumn))
				return iColumn;
			else
				return -1;
		}

		/// <summary>
		/// Returns the current length of the value in the specified column
		/// in the current row.
		/// </summary>
		/// <param name="iColumn">int</param>
		public int GetColumnSize(int iColumn)
		{
			int colsize = -1;
			COLUMNDATA data;
			if (SqlCeApi.GetColumnDataI(m_pRowset, iColumn, out data))
				colsize = data.nLength;
			return colsize;
		}

		/// <summary>
		/// Returns the current length of the binary value in the current row.
		/// </summary>
		/// <param name="strColName">string</param>
		/// <returns>int</returns>
		public int GetColumnSize(string strColName)
		{
			int colsize = -1;
			COLUMNDATA data;
			if (SqlCeApi.GetColumnDataN(m_pRowset, strColName, out data))
				colsize = data.nLength;
			return colsize;
		}

		/// <summary>
		/// Sets the current length of the varbinary column.
		/// </summary>
		/// <param name="strColName">string</param>
		/// <param name="nSize">The new size of the column</param>
		/// <returns>bool</returns>
		public bool SetColumnSize(string strColName, int nSize)
		{
			COLUMNDATA data;
			if (SqlCeApi.GetColumnDataN(m_pRowset, strColName, out data))
			{
				nSize = data.nLength;
				return true;
			}
			else
				return false;
		}

		/// <summary>
		/// Sets the value of the specified column of the current row.
		/// </summary>
		/// <param name="iColumn">int: The zero-based index of the column (except for column zero)</param>
		/// <param name="data">binary: The value</param>
		public void SetBytes(int iColumn, byte[] data)
		{
			SqlCeApi.SetColumnValueI(m_pRowset, iColumn, data, data.Length);
		}

		/// <summary>
		/// Sets the value of a binary column
		/// </summary>
		/// <param name="strColName">string: The name of the column (except for column zero)</param>
		/// <param name="data">byte[]: The value</param>
		public void SetBytes(string strColName, byte[] data)
		{
			int iColumn = GetColumnIndex(strColName);
			if (iColumn != -1)
				SetBytes(iColumn, data);
			else
				throw new IndexOutOfRangeException("Invalid column name: " + strColName);
		}

		/// <summary>
		/// Sets the value of the specified column of the current row.
		/// </summary>
		/// <param name="iColumn">int: The zero-based index of the column (except for column zero)</param>
		/// <param name="objVal">object: The value</param>
		public void SetValue(int iColumn, object objVal)
		{
			// iColumn is the native ordinal, as for the getters: without a bookmark, ordinal 1 is
			// m_arrCol[0]. Only the ordinals of the nColumns data columns are accepted.
			int offset = (HasBookmark ? 0 : 1);
			if (iColumn < offset || iColumn - offset >= m_rowsetInfo.nColumns)
				throw new ArgumentOutOfRangeException("iColumn", iColumn, "Column index out of range.");

			// Both null and DBNull.Value store NULL by setting status 3. A zero return from the
			// native call is treated as a bad index.
			if (objVal == DBNull.Value || objVal == null)
			{
				if (SqlCeApi.SetColumnStatusI(m_pRowset, iColumn, Dallerex.Data.ColumnStatus.IsNull) == 0)
					throw new ArgumentOutOfRangeException("iColumn");
			}
			else
			{
				Dallerex.Data.OleDbType type = m_arrCol[iColumn - offset].Type.OleDbType;
				// The value is converted to bytes for the column's declared type, so the object
				// must be convertible to that type.
				byte[] data = SqlCeConvert.GetBytes(objVal, type);
				SqlCeApi.SetColumnValueI(m_pRowset, iColumn, data, data.Length);
			}
		}

		/// <summary>
		/// Sets the value of the specified column of the current row.
		/// </summary>
		/// <param name="strColName">string: The name of the column</param>
		/// <param name="objVal">object: The value</param>
		public void SetValue(string strColName, object objVal)
		{
			int iColumn = GetColumnIndex(strColName);
			if (iColumn != -1)
				SetValue(iColumn, objVal);
			else
				throw new IndexOutOfRangeException("Invalid column name: " + strColName);
		}

		/// <summary>
		/// Returns the value of the specified column as an array of bytes.
		/// </summary>
		/// <param name="strColName">name of the column</param>
		/// <returns>the value of the column; throws if the column contains NULL</returns>
		public byte[] GetBytes(string strColName)
		{
			// A NULL column throws here; GetAsString and GetSqlBinary tolerate NULL instead. If
			// the size lookup fails, the size is -1 and the array allocation throws
			// OverflowException.
			if (IsNull(strColName)) throw new SqlNullValueException("NULL column: " + strColName);
			int iSize = GetColumnSize(strColName);
			byte[] arrBytes = new byte[iSize];
			SqlCeApi.GetColumnValueN(m_pRowset, strColName, arrBytes, iSize);
			return arrBytes;
		}

		/// <summary>
		/// Returns the value of the specified column as an array of bytes.
		/// </summary>
		/// <param name="iColumn">index of the column: zero-based except for column zero</param>
		/// <returns>value of the column</returns>
		public byte[] GetBytes(int iColumn)
		{
			if (IsNull(iColumn)) throw new SqlNullValueException("NULL column: " + iColumn.ToString());
			int iSize = GetColumnSize(iColumn);
			byte[] arrBytes = new byte[iSize];
			SqlCeApi.GetColumnValueI(m_pRowset, iColumn, arrBytes, iSize);
			return arrBytes;
		}

		/// <summary>
		/// Returns the value of the specified column as an object
		/// </summary>
		/// <param name="iColumn">index of the column: zero-based except for column zero</param>
		/// <returns>value of the column</returns>
		public object GetObject(int iColumn)
		{
			return GetValue(iColumn);
		}

		/// <summary>
		/// Returns the value of the specified column as an object.
		/// </summary>
		/// <param name="iColumn">index of the column: zero-based except for column zero</param>
		/// <returns>value of the column</returns>
		public object GetValue(int iColumn)
		{
			object objVal = null;

			// === NULL column: ==
			if (IsNull(iColumn))
				objVal = DBNull.Value;

			else
			{
				// == Lookup the column type with the supplied index: ==
				int offset = (HasBookmark ? 0 : 1);	// Accodomate caller reference to rowset data not bookmark
				// Callers pass the native ordinal, not a list position. With a bookmark, ordinals
				// match m_arrCol positions. Without one, ordinals start at 1, so ordinal 1 maps to
				// m_arrCol[0]. Each typed getter below repeats this mapping.
				SqlCeColumn column = m_arrCol[iColumn - offset];
				Dallerex.Data.OleDbType type = column.Type.OleDbType;

				// == Get column data: ==
				int iSize = SqlCeApi.GetColumnLenI(m_pRowset, iColumn);
				byte[] arrBytes = GetBytes(iColumn);

				// == Convert data to type object: ==
				switch (type)
				{
					case Dallerex.Data.OleDbType.WSTR:
						// The decoded length comes from GetColumnLenI, not from the buffer length.
						objVal = System.Text.Encoding.Unicode.GetString(arrBytes, 0, iSize);
						break;
					case Dallerex.Data.OleDbType.BOOL:
						// Reads a 16-bit value; any nonzero value is true.
						objVal = (BitConverter.ToInt16(arrBytes, 0)==0 ? false : true);
						break;
					case Dallerex.Data.OleDbType.UI1:
						objVal = arrBytes[0];
						break;
					case Dallerex.Data.OleDbType.I2:
						objVal = BitConverter.ToInt16(arrBytes, 0);
						break;
					case Dallerex.Data.OleDbType.I4:
						objVal = BitConverter.ToInt32(arrBytes, 0);
						break;
					case Dallerex.Data.OleDbType.I8:
						objVal = BitConverter.ToInt64(arrBytes, 0);
						break;
					case Dallerex.Data.OleDbType.R4:
						objVal = BitConverter.ToSingle(arrBytes, 0);
						break;
					case Dallerex.Data.OleDbType.R8:
						objVal = BitConverter.ToDouble(arrBytes, 0);
						break;
					case Dallerex.Data.OleDbType.CY:
						// CY is a 64-bit integer scaled by 10000, so a raw 123450 becomes 12.345.
						// The result is a double, so large amounts can lose precision.
						objVal = BitConverter.ToInt64(arrBytes, 0) / 10000d;
						break;
					case Dallerex.Data.OleDbType.NUMERIC:
						// NUMERIC layout as read here: byte 0 is precision, byte 1 is scale, byte
						// 2 is sign (1 means positive), then four little-endian 32-bit words at
						// offsets 3, 7, 11 and 15, lowest word first, so the value needs at least
						// 19 bytes. Example: precision 5, scale 2, sign 1 and a first word of
						// 12345 give 123.45.
						objVal = new SqlDecimal(arrBytes[0], arrBytes[1], arrBytes[2] == 1, BitConverter.ToInt32(arrBytes, 3), BitConverter.ToInt32(arrBytes, 7), BitConverter.ToInt32(arrBytes, 11), BitConverter.ToInt32(arrBytes, 15)).Value;
						break;
					case Dallerex.Data.OleDbType.BYTES:
						objVal = arrBytes;
						break;
					// DBTIMESTAMP is read as six 16-bit fields at offsets 0 to 10: year, month,
					// day, hour, minute and second. Nothing past byte 12 is read, so no sub-second
					// part reaches the DateTime.
					case Dallerex.Data.OleDbType.DBTIMESTAMP:
						objVal = new DateTime(
							BitConverter.ToInt16(arrBytes, 0),
							BitConverter.ToInt16(arrBytes, 2),
							BitConverter.ToInt16(arrBytes, 4),
							BitConverter.ToInt16(arrBytes, 6),
							BitConverter.ToInt16(arrBytes, 8),
							BitConverter.ToInt16(arrBytes, 10));
						break;
					case Dallerex.Data.OleDbType.GUID:
						// Guid(byte[]) requires exactly 16 bytes.
						objVal = new Guid(arrBytes);
						break;
				}
			}

			// Types without a case above (UI2, UI4, DBDATE and DECIMAL among them) return null
			// rather than DBNull.
			return objVal;
		}

		/// <summary>
		/// Returns the value of the specified column as an object.
		/// </summary>
		/// <param name="strColumn">the name of the target column</param>
		/// <returns>object (throws if the column doesn't exist)</returns>
		public object GetObject(string strColumn)
		{
			int iColumn = GetColumnIndex(strColumn);
			if (iColumn != -1)
				return GetValue(iColumn);
			else
				throw new IndexOutOfRangeException("Invalid column name: " + strColumn);
		}

		/// <summary>
		/// Returns an object[] representing the current row
		/// </summary>
		/// <param name="values">object[]</param>
		/// <returns>int</returns>
		public int GetValues(object[] values)
		{
			int i;
			int cColumnCount = 0;
			// Fills entries from 0 up to the smaller of values.Length and the data column count,
			// entry i from the ordinal of m_arrCol[i], and returns how many entries were set.
			int offset = (HasBookmark ? 0 : 1);
			for (i = 0; i < values.Length && i < m_rowsetInfo.nColumns; i++)
			{
				values[i] = GetValue(i + offset) ;
				cColumnCount++;
			}
			return cColumnCount;
		}

		/// <summary>
		/// Returns a guid
		/// </summary>
		/// <param name="col">int</param>
		/// <returns>Guid</returns>
		public Guid GetGuid(int iColumn)
		{
			byte [] arrbytes = GetBytes(iColumn);
			return new Guid(arrbytes);
		}

		/// <summary>
		/// Returns a guid
		/// </summary>
		/// <param name="col">int</param>
		/// <returns>Guid</returns>
		public Guid GetGuid(string strColumn)
		{
			byte [] arrbytes = GetBytes(strColumn);
			return new Guid(arrbytes);
		}

		/// <summary>
		/// Return a unicode string
		/// </summary>
		/// <param name="col">int</param>
		/// <returns>string</returns>
		public string GetString(int iColumn)
		{
			byte [] arrbytes = GetBytes(iColumn);
			return System.Text.Encoding.Unicode.GetString(arrbytes, 0, arrbytes.Length);
		}

		/// <summary>
		/// Return a unicode string
		/// </summary>
		/// <param name="col">int</param>
		/// <returns>string</returns>
		public string GetString(string strColName)
		{
			byte [] arrbytes = GetBytes(strColName);
			return System.Text.Encoding.Unicode.GetString(arrbytes, 0, arrbytes.Length);
		}

		/// <summary>
		/// Return a unicode string
		/// </summary>
		/// <param name="col">int</param>
		/// <returns>string</returns>
		public string GetAsString(int iColumn)
		{
			// NULL reads as an empty string instead of throwing as GetString does.
			if (IsNull(iColumn))
				return "";
			else
			{
				byte [] arrbytes = GetBytes(iColumn);
				return System.Text.Encoding.Unicode.GetString(arrbytes, 0, arrbytes.Length);
			}
		}

		/// <summary>
		/// Return a unicode string
		/// </summary>
		/// <param name="col">int</param>
		/// <returns>string</returns>
		public string GetAsString(string strColName)
		{
			if (IsNull(strColName))
				return "";
			else
			{
				byte [] arrbytes = GetBytes(strColName);
				return System.Text.Encoding.Unicode.GetString(arrbytes, 0, arrbytes.Length);
			}
		}

		/// <summary>
		/// Convert the column value to Int64
		/// </summary>
		/// <param name="iColumn">int</param>
		/// <returns>long</returns>
		public long GetInt64(int iColumn)
		{
			// == Lookup the column type with the supplied index: ==
			int offset = (HasBookmark ? 0 : 1);	// Accodomate caller reference to rowset data not bookmark
			SqlCeColumn column = m_arrCol[iColumn - offset];
			Dallerex.Data.OleDbType type = column.Type.OleDbType;

			// == Convert value to Int64: ==
			byte [] arrbytes = GetBytes(iColumn);
			switch (type)
			{
				case Dallerex.Data.OleDbType.I8:
					return BitConverter.ToInt64(arrbytes, 0);
				case Dallerex.Data.OleDbType.I4:
					return BitConverter.ToInt32(arrbytes, 0);
				case Dallerex.Data.OleDbType.I2:
					return BitConverter.ToInt16(arrbytes, 0);
				case Dallerex.Data.OleDbType.UI1:
					return arrbytes[0];
				default:
					throw new InvalidCastException("Cannot convert data type to Int64");
			}
		}

		/// <summary>
		/// Convert the column value to Int64
		/// </summary>
		/// <param name="strColName">string</param>
		/// <returns>long</returns>
		public long GetInt64(string strColName)
		{
			return GetInt64(GetColumnIndex(strColName));
		}

		/// <summary>
		/// Convert the column value to Int32
		/// </summary>
		/// <param name="col">int</param>
		/// <returns>int</returns>
		public int GetInt32(int iColumn)
		{
			// == Lookup the column type with the supplied index: ==
			int offset = (HasBookmark ? 0 : 1);	// Accodomate caller reference to rowset data not bookmark
			SqlCeColumn column = m_arrCol[iColumn - offset];
			Dallerex.Data.OleDbType type = column.Type.OleDbType;

			// == Convert value to Int32: ==
			byte [] arrbytes = GetBytes(iColumn);
			switch (type)
			{
				case Dallerex.Data.OleDbType.I8:
					// In an unchecked context the cast keeps only the low 32 bits, so 4294967296
					// becomes 0 and 2147483648 becomes -2147483648.
					return (int) BitConverter.ToInt64(arrbytes, 0);
				case Dallerex.Data.OleDbType.I4:
				// UI4 values above 2147483647 come back negative; 4294967295 reads as -1.
				case Dallerex.Data.OleDbType.UI4:
					return BitConverter.ToInt32(arrbytes, 0);
				case Dallerex.Data.OleDbType.I2:
					return BitConverter.ToInt16(arrbytes, 0);
				case Dallerex.Data.OleDbType.UI2:
					return BitConverter.ToUInt16(arrbytes, 0);
				case Dallerex.Data.OleDbType.UI1:
					return arrbytes[0];
				default:
					throw new InvalidCastException("Cannot convert data type to Int32");
			}
		}

		/// <summary>
		/// Convert the column value to UInt32
		/// </summary>
		/// <param name="col">int</param>
		/// <returns>uint</returns>
		public uint GetUInt32(int iColumn)
		{
			// == Lookup the column type with the supplied index: ==
			int offset = (HasBookmark ? 0 : 1);	// Accodomate caller reference to rowset data not bookmark
			SqlCeColumn column = m_arrCol[iColumn - offset];
			Dallerex.Data.OleDbType type = column.Type.OleDbType;

			// == Convert value to Int32: ==
			byte [] arrbytes = GetBytes(iColumn);
			switch (type)
			{
				case Dallerex.Data.OleDbType.I8:
					// In an unchecked context the cast keeps only the low 32 bits, so 4294967296
					// becomes 0.
					return (uint) BitConverter.ToInt64(arrbytes, 0);
				case Dallerex.Data.OleDbType.UI4:
					return BitConverter.ToUInt32(arrbytes, 0);
				case Dallerex.Data.OleDbType.I4:
					// The I4 bits are reinterpreted as unsigned, so -1 becomes 4294967295.
					return BitConverter.ToUInt32(arrbytes, 0);
				case Dallerex.Data.OleDbType.I2:
					// The I2 bits are reinterpreted as unsigned, so -1 becomes 65535.
					return BitConverter.ToUInt16(arrbytes, 0);
				case Dallerex.Data.OleDbType.UI1:
					return arrbytes[0];
				default:
					throw new InvalidCastException("Cannot convert data type to UInt32");
			}
		}

		/// <summary>
		/// Convert the column value to Int32
		/// </summary>
		/// <param name="col">int</param>
		/// <returns>int</returns>
		public int GetInt32(string strColName)
		{
			return GetInt32(GetColumnIndex(strColName));
		}

		/// <summary>
		/// Convert the column value to Int16
		/// </summary>
		/// <param name="col">int</param>
		/// <returns>short</returns>
		public Int16 GetInt16(int iColumn)
		{
			// == Lookup the column type with the supplied index: ==
			int offset = (HasBookmark ? 0 : 1);	// Accodomate caller reference to rowset data not bookmark
			SqlCeColumn column = m_arrCol[iColumn - offset];
			Dallerex.Data.OleDbType type = column.Type.OleDbType;

			// == Convert value to Int16: ==
			byte [] arrbytes = GetBytes(iColumn);
			switch (type)
			{
				case Dallerex.Data.OleDbType.I8:
					return (Int16) BitConverter.ToInt64(arrbytes, 0);
				case Dallerex.Data.OleDbType.I4:
					return (Int16) BitConverter.ToInt32(arrbytes, 0);
				case Dallerex.Data.OleDbType.I2:
					return BitConverter.ToInt16(arrbytes, 0);
				case Dallerex.Data.OleDbType.UI1:
					return arrbytes[0];
				default:
					throw new InvalidCastException("Cannot convert data type to Int16");
			}
		}

		/// <summary>
		/// Convert the column value to Int16
		/// </summary>
		/// <param name="col">int</param>
		/// <returns>short</returns>
		public UInt16 GetUInt16(int iColumn)
		{
			// == Lookup the column type with the supplied index: ==
			int offset = (HasBookmark ? 0 : 1);	// Accodomate caller reference to rowset data not bookmark
			SqlCeColumn column = m_arrCol[iColumn - offset];
			Dallerex.Data.OleDbType type = column.Type.OleDbType;

			// == Convert value to Int16: ==
			byte [] arrbytes = GetBytes(iColumn);
			switch (type)
			{
				case Dallerex.Data.OleDbType.I8:
					return (UInt16) BitConverter.ToInt64(arrbytes, 0);
				case Dallerex.Data.OleDbType.I4:
					return (UInt16) BitConverter.ToInt32(arrbytes, 0);
				case Dallerex.Data.OleDbType.UI2:
					return BitConverter.ToUInt16(arrbytes, 0);
				case Dallerex.Data.OleDbType.I2:
					return (UInt16) BitConverter.ToInt16(arrbytes, 0);
				case Dallerex.Data.OleDbType.UI1:
					return arrbytes[0];
				default:
					throw new InvalidCastException("Cannot convert data type to Int16");
			}
		}

		/// <summary>
		/// Convert the column value to Int16
		/// </summary>
		/// <param name="col">int</param>
		/// <returns>short</returns>
		public Int16 GetInt16(string strColName)
		{
			return GetInt16(GetColumnIndex(strColName));
		}

		/// <summary>
		/// Convert the column value to Decimal
		/// </summary>
		/// <param name="col">int</param>
		/// <returns>decimal</returns>
		public decimal GetDecimal(int iColumn)
		{
			// == Lookup the column type with the supplied index: ==
			int offset = (HasBookmark ? 0 : 1);	// Accodomate caller reference to rowset data not bookmark
			SqlCeColumn column = m_arrCol[iColumn - offset];
			Dallerex.Data.OleDbType type = column.Type.OleDbType;

			// == Convert value to Decimal: ==
			byte [] arrbytes = GetBytes(iColumn);
			switch (type)
			{
				case Dallerex.Data.OleDbType.DECIMAL:
					// DECIMAL layout as read here: scale in byte 2, sign in byte 3 (nonzero means
					// negative), the high 32 bits at offset 4, and the low and middle 32 bits at
					// offsets 8 and 12. Example: scale 2, sign 0, a low word of 12345 and the
					// other words 0 give 123.45.
					return new decimal(BitConverter.ToInt32(arrbytes, 8), BitConverter.ToInt32(arrbytes, 12), BitConverter.ToInt32(arrbytes, 4), (arrbytes[3]==0 ? false : true), arrbytes[2]);
				case Dallerex.Data.OleDbType.NUMERIC:
					return new SqlDecimal(arrbytes[0], arrbytes[1], arrbytes[2] == 1, BitConverter.ToInt32(arrbytes, 3), BitConverter.ToInt32(arrbytes, 7), BitConverter.ToInt32(arrbytes, 11), BitConverter.ToInt32(arrbytes, 15)).Value;
				case Dallerex.Data.OleDbType.I8:
					return new decimal(BitConverter.ToInt64(arrbytes, 0));
				case Dallerex.Data.OleDbType.I4:
					return new decimal(BitConverter.ToInt32(arrbytes, 0));
				case Dallerex.Data.OleDbType.I2:
					return new decimal(BitConverter.ToInt16(arrbytes, 0));
				case Dallerex.Data.OleDbType.R8:
					return new decimal(BitConverter.ToDouble(arrbytes, 0));
				case Dallerex.Data.OleDbType.R4:
					return new decimal(BitConverter.ToSingle(arrbytes, 0));
				default:
					throw new InvalidCastException("Cannot convert data type to Decimal.");
			}
		}

		/// <summary>
		/// Convert the column value to Decimal
		/// </summary>
		/// <param name="col">int</param>
		/// <returns>decimal</returns>
		public decimal GetDecimal(string strColName)
		{
			return GetDecimal(GetColumnIndex(strColName));
		}

		/// <summary>
		/// Convert the column value to Char
		/// </summary>
		/// <param name="col">int</param>
		/// <returns>char</returns>
		public char GetChar(int iColumn)
		{
			// Only the first two bytes are decoded, which gives one UTF-16 code unit. A value
			// shorter than two bytes throws.
			char[] arrchars = System.Text.Encoding.Unicode.GetChars(GetBytes(iColumn), 0, 2);
			return arrchars[0];
		}

		/// <summary>
		/// Convert the column value to Char
		/// </summary>
		/// <param name="strColName">string</param>
		/// <returns>char</returns>
		public char GetChar(string strColName)
		{
			char[] arrchars = System.Text.Encoding.Unicode.GetChars(GetBytes(strColName), 0, 2);
			return arrchars[0];
		}

		/// <summary>
		/// Convert the column value to Byte
		/// </summary>
		/// <param name="col">int</param>
		/// <returns>byte</returns>
		public byte GetByte(int iColumn)
		{
			return GetBytes(iColumn)[0];
		}

		/// <summary>
		/// Convert the column value to Byte
		/// </summary>
		/// <param name="col">int</param>
		/// <returns>byte</returns>
		public byte GetByte(string strColName)
		{
			return GetBytes(strColName)[0];
		}

		/// <summary>
		/// Convert the column value to Boolean
		/// </summary>
		/// <param name="col">int</param>
		/// <returns>bool</returns>
		public bool GetBoolean(int iColumn)
		{
			// Reads a 16-bit value; any nonzero value is true.
			return (BitConverter.ToInt16(GetBytes(iColumn), 0) == 0) ? false : true;
		}

		/// <summary>
		/// Convert the column value to Boolean
		/// </summary>
		/// <param name="col">int</param>
		/// <returns>bool</returns>
		public bool GetBoolean(string strColName)
		{
			return (BitConverter.ToInt16(GetBytes(strColName), 0) == 0) ? false : true;
		}

		/// <summary>
		/// Convert the column value to Single
		/// </summary>
		/// <param name="col">int</param>
		/// <returns>float</returns>
		public float GetSingle(int iColumn)
		{
			// == Lookup the column type with the supplied index: ==
			int offset = (HasBookmark ? 0 : 1);	// Accodomate caller reference to rowset data not bookmark
			SqlCeColumn column = m_arrCol[iColumn - offset];
			Dallerex.Data.OleDbType type = column.Type.OleDbType;

			// == Convert value to Decimal: ==
			byte [] arrbytes = GetBytes(iColumn);
			switch (type)
			{
				case Dallerex.Data.OleDbType.CY:
					// CY is scaled by 10000 as in GetValue, so 123450 becomes 12.345.
					return BitConverter.ToInt64(arrbytes, 0) / 10000f;
				case Dallerex.Data.OleDbType.R8:
					return (float) BitConverter.ToDouble(arrbytes, 0);
				case Dallerex.Data.OleDbType.R4:
					return BitConverter.ToSingle(arrbytes, 0);
				case Dallerex.Data.OleDbType.I2:
					return BitConverter.ToInt16(arrbytes, 0);
				case Dallerex.Data.OleDbType.I4:
					return BitConverter.ToInt32(arrbytes, 0);
				case Dallerex.Data.OleDbType.I8:
					return BitConverter.ToInt64(arrbytes, 0);
				default:
					throw new InvalidCastException("Cannot convert data type to Single.");
			}
		}

		/// <summary>
		/// Convert the column value to Double
		/// </summary>
		/// <param name="col">int</param>
		/// <returns>double</returns>
		public double GetDouble(int iColumn)
		{
			// == Lookup the column type with the supplied index: ==
			int offset = (HasBookmark ? 0 : 1);	// Accodomate caller reference to rowset data not bookmark
			SqlCeColumn column = m_arrCol[iColumn - offset];
			Dallerex.Data.OleDbType type = column.Type.OleDbType;

			// == Convert value to Decimal: ==
			byte [] arrbytes = GetBytes(iColumn);
			switch (type)
			{
				case Dallerex.Data.OleDbType.CY:
					// CY is scaled by 10000, so 123450 becomes 12.345.
					return BitConverter.ToInt64(arrbytes, 0) / 10000d;
				case Dallerex.Data.OleDbType.R8:
					return BitConverter.ToDouble(arrbytes, 0);
				case Dallerex.Data.OleDbType.R4:
					return BitConverter.ToSingle(arrbytes, 0);
				case Dallerex.Data.OleDbType.I2:
					return BitConverter.ToInt16(arrbytes, 0);
				case Dallerex.Data.OleDbType.I4:
					return BitConverter.ToInt32(arrbytes, 0);
				case Dallerex.Data.OleDbType.I8:
					return BitConverter.ToInt64(arrbytes, 0);
				default:
					throw new InvalidCastException("Cannot convert data type to double.");
			}
		}

		/// <summary>
		/// Convert the column value to DateTime
		/// </summary>
		/// <param name="col">int</param>
		/// <returns>DateTime</returns>
		public DateTime GetDateTime(int iColumn)
		{
			// == Lookup the column type with the supplied index: ==
			int offset = (HasBookmark ? 0 : 1);	// Accodomate caller reference to rowset data not bookmark
			SqlCeColumn column = m_arrCol[iColumn - offset];
			Dallerex.Data.OleDbType type = column.Type.OleDbType;

			// == Convert value to DateTime: ==
			byte [] arrbytes = GetBytes(iColumn);
			switch (type)
			{
				// DATE is an OLE Automation date, a double counting days from 1899-12-30.
				case Dallerex.Data.OleDbType.DATE:
					return DateTime.FromOADate(BitConverter.ToDouble(arrbytes, 0));
				case Dallerex.Data.OleDbType.DBDATE:
					// Fixed length column data with date portion only
					return new DateTime(
						BitConverter.ToInt16(arrbytes, 0),
						BitConverter.ToInt16(arrbytes, 2),
						BitConverter.ToInt16(arrbytes, 4));
				// A time-only value is placed on 0001-01-01, the earliest DateTime date.
				case Dallerex.Data.OleDbType.DBTIME:
					// Fixed length column data with time portion only
					return new DateTime(
						1, 1, 1,
						BitConverter.ToInt16(arrbytes, 0),
						BitConverter.ToInt16(arrbytes, 2),
						BitConverter.ToInt16(arrbytes, 4));
				case Dallerex.Data.OleDbType.DBTIMESTAMP:
					// Fixed length column data with date and time portions
					return new DateTime(
						BitConverter.ToInt16(arrbytes, 0),
						BitConverter.ToInt16(arrbytes, 2),
						BitConverter.ToInt16(arrbytes, 4),
						BitConverter.ToInt16(arrbytes, 6),
						BitConverter.ToInt16(arrbytes, 8),
						BitConverter.ToInt16(arrbytes, 10));
				default:
					throw new InvalidCastException("Cannot convert data type to DateTime.");
			}
		}

		/// <summary>
		/// Convert the column value to SqlDateTime
		/// </summary>
		/// <param name="col">int</param>
		/// <returns>SqlDateTime</returns>
		public SqlDateTime GetSqlDateTime(int iColumn)
		{
			// == Lookup the column type with the supplied index: ==
			int offset = (HasBookmark ? 0 : 1);	// Accodomate caller reference to rowset data not bookmark
			SqlCeColumn column = m_arrCol[iColumn - offset];
			Dallerex.Data.OleDbType type = column.Type.OleDbType;

			// == Convert value to SqlDateTime: ==
			byte [] arrbytes = GetBytes(iColumn);
			switch (type)
			{
				case Dallerex.Data.OleDbType.DBDATE:
					// Fixed length column data with date portion only
					return new SqlDateTime(
						BitConverter.ToInt16(arrbytes, 0),
						BitConverter.ToInt16(arrbytes, 2),
						BitConverter.ToInt16(arrbytes, 4));
				// SqlDateTime cannot hold dates before 1753, so a time-only value is placed on
				// 1900-01-01 instead of the year 1 used by GetDateTime.
				case Dallerex.Data.OleDbType.DBTIME:
					// Fixed length column data with time portion only
					return new SqlDateTime(
						1900, 1, 1,
						BitConverter.ToInt16(arrbytes, 0),
						BitConverter.ToInt16(arrbytes, 2),
						BitConverter.ToInt16(arrbytes, 4));
				case Dallerex.Data.OleDbType.DBTIMESTAMP:
					// Fixed length column data with date and time portions
					return new SqlDateTime(
						BitConverter.ToInt16(arrbytes, 0),
						BitConverter.ToInt16(arrbytes, 2),
						BitConverter.ToInt16(arrbytes, 4),
						BitConverter.ToInt16(arrbytes, 6),
						BitConverter.ToInt16(arrbytes, 8),
						BitConverter.ToInt16(arrbytes, 10));
				default:
					throw new InvalidCastException("Cannot convert data type to SqlDateTime.");
			}
		}

		/// <summary>
		/// Convert the column value to SqlBinary
		/// </summary>
		/// <param name="col">int</param>
		/// <returns>SqlBinary</returns>
		public SqlBinary GetSqlBinary(int iColumn)
		{
			// NULL maps to SqlBinary.Null instead of the exception GetBytes throws.
			if (IsNull(iColumn))
				return SqlBinary.Null;
			else
				return new SqlBinary(GetBytes(iColumn));
		}

		/// <summary>
		/// Convert the column value to SqlBinary
		/// </summary>
		/// <param name="strColName">string</param>
		/// <returns>SqlBinary</returns>
		public SqlBinary GetSqlBinary(string strColName)
		{
			if (IsNull(strColName))
				return SqlBinary.Null;
			else
				return new SqlBinary(GetBytes(strColName));
		}

		/// <summary>
		/// Prepares rowset for insert
		/// </summary>
		/// <returns></returns>
		public bool PrepareRow()
		{
			// Only table rowsets (type 0) can be written. Command results (type 1) are rejected
			// before any native call.
			if (m_rowsetInfo.nType != 0)
				throw new InvalidOperationException("Cannot insert row: Read-only rowset.");
			return SqlCeApi.TableIgnore(m_pRowset);
		}

		/// <summary>
		/// Sets the specified column of the rowset as an identity column
		/// </summary>
		/// <param name="strTable">The name of the target table</param>
		/// <param name="strColumn">The name of the target column</param>
		/// <param name="nSeed">The starting value</param>
		/// <param name="nIncrement">The increment</param>
		/// <returns></returns>
		public bool AlterIdentity(string strTable, string strColumn, int nSeed, int nIncrement)
		{
			Pipe pipe = m_db.GetPipe();
			if (m_rowsetInfo.nType != 0)
				throw new InvalidOperationException("Cannot alter identity on a command rowset.");
			ALTERIDENTITY ai;
			// The index and type come from this rowset's info, while strTable and strColumn name
			// the target of the change.
			ai.iIndex = m_rowsetInfo.iIndex;
			ai.nType = m_rowsetInfo.nType;
			ai.strTableName = strTable;
			ai.strColumnName = strColumn;
			ai.nSeed = nSeed;
			ai.nIncr = nIncrement;
			return SqlCeApi.TableSetIdentity(pipe.PipePtr, ref ai);
		}

		/// <summary>
		/// Inserts the current row into the database
		/// </summary>
		/// <returns></returns>
		public bool Insert()
		{
			Pipe pipe = m_db.GetPipe();
			// Same table-only rule as PrepareRow.
			if (m_rowsetInfo.nType != 0)
				throw new InvalidOperationException("Cannot insert row: Read-only rowset.");
			// m_reportError is passed as its numeric enum value. Delete does not take it.
			return SqlCeApi.TableInsert(pipe.PipePtr, m_pRowset, (int) m_reportError);
		}
		
		/// <summary>
		/// Updates the current row in the database
		/// </summary>
		/// <returns></returns>
		public bool Update()
		{
			Pipe pipe = m_db.GetPipe();
			if (m_rowsetInfo.nType != 0)
				throw new InvalidOperationException("Cannot update row: Read-only rowset.");
			return SqlCeApi.TableUpdate(pipe.PipePtr, m_pRowset, (int) m_reportError);
		}

		/// <summary>
		/// Deletes the current row from the database
		/// </summary>
		/// <returns></returns>
		public bool Delete()
		{
			Pipe pipe = m_db.GetPipe();
			if (m_rowsetInfo.nType != 0)
				throw new InvalidOperationException("Cannot delete row: Read-only rowset.");
			return SqlCeApi.TableDelete(pipe.PipePtr, m_pRowset);
		}

		/// <summary>
		/// Seek for a row in the rowset
		/// </summary>
		/// <param name="dbSeekOptions"></param>
		/// <param name="index"></param>
		/// <returns>True if a row is found, otherwise False</returns>
		public bool Seek(Dallerex.Data.DbSeekOptions dbSeekOptions, object [] index)
		{
			Pipe pipe = m_db.GetPipe();
			if (m_pRowset == IntPtr.Zero)
				throw new InvalidOperationException("Rowset not open on Seek.");
			if (IsCommand)
				throw new InvalidOperationException("Cannot Seek on a command result.");
			int i;
			// Keys bind by position: index[i] goes to seek column i and is converted with that
			// column's type. This loop accepts fewer keys than there are seek columns.
			for (i = 0; i < index.Length; i++)
			{
				int r;
				if (index[i] == null || index[i] == DBNull.Value)
				{
					// Both null and DBNull become a NULL key through status 3.
					r = SqlCeApi.SetSeekStatusI(m_pRowset, Dallerex.Data.ColumnStatus.IsNull);
				}
				else
				{
					byte [] keybytes = SqlCeConvert.GetBytes(index[i], m_arrIdx[i].Type.OleDbType);
					r = SqlCeApi.SetSeekValueI(m_pRowset, i, keybytes, keybytes.Length);
				}

				// A zero return means the native side rejected key i, and the seek is not
				// attempted.
				if (r == 0)
					throw new InvalidOperationException("Invalid seek column: " + i.ToString());
			}
			int result = SqlCeApi.Seek(pipe.PipePtr, m_pRowset, (uint) dbSeekOptions);
			// Only a result of 1 counts as found; every other value returns false.
			return (result == 1);
		}
		#endregion	// SqlCeRowset
		
		#region Windows.Forms.DataGrid methods and properties

		private DataGridTextBoxColumn TextColumn(int iCol)
		{
			DataGridTextBoxColumn ts = new DataGridTextBoxColumn();
			ts.MappingName = m_arrCol[iCol].Name;
			ts.HeaderText = m_arrCol[iCol].Name;
			ts.Alignment = HorizontalAlignment.Left;
			return ts;
		}

		private DataGridTextBoxColumn NumericColumn(int iCol)
		{
			DataGridTextBoxColumn ts = new DataGridTextBoxColumn();
			ts.MappingName = m_arrCol[iCol].Name;
			ts.HeaderText = m_arrCol[iCol].Name;
			ts.Alignment = HorizontalAlignment.Right;
			return ts;
		}

		private DataGridTextBoxColumn CurrencyColumn(int iCol)
		{
			DataGridTextBoxColumn ts = NumericColumn(iCol);
			// "C" formats the value as currency in the current culture.
			ts.Format = "C";
			return ts;
		}

		private DataGridTextBoxColumn DateTimeColumn(int iCol)
		{
			DataGridTextBoxColumn ts = TextColumn(iCol);
			// "g" is the current culture's general short date and time pattern.
			ts.Format = "g";
			return ts;
		}

		private DataGridBoolColumn BoolColumn(int iCol)
		{
			DataGridBoolColumn ts = new DataGridBoolColumn();
			ts.MappingName = m_arrCol[iCol].Name;
			ts.HeaderText = m_arrCol[iCol].Name;
			ts.Alignment = HorizontalAlignment.Center;
			return ts;
		}

		/// <summary>
		/// Returns a DataGridTableStyle. This style object assigns the 
		/// rowset columns to DataGridColumns. 
		/// </summary>
		/// <param name="strName">string</param>
		/// <returns>DataGridTableStyle</returns>
		public DataGridTableStyle DataGridTableStyle(string strName)
		{
			DataGridTableStyle ds = new DataGridTableStyle();
			int i;
			int cols = m_arrCol.Count;

			ds.MappingName = strName;
			// Position 0 never gets a style. Types without a case, and the cases listed with an
			// empty body, add no column style, so the grid shows only the mapped columns.
			for (i = 1; i < cols; i++)	// Lookup involves an Index 1 offset
			{
				switch (m_arrCol[i].Type.OleDbType)
				{
					case Dallerex.Data.OleDbType.WSTR:
						ds.GridColumnStyles.Add(TextColumn(i));
						break;
					case Dallerex.Data.OleDbType.I4:
						ds.GridColumnStyles.Add(NumericColumn(i));
						break;
					case Dallerex.Data.OleDbType.I2:
						ds.GridColumnStyles.Add(NumericColumn(i));
						break;
					case Dallerex.Data.OleDbType.BOOL:
						ds.GridColumnStyles.Add(BoolColumn(i));
						break;
					case Dallerex.Data.OleDbType.DBTIMESTAMP:
						ds.GridColumnStyles.Add(DateTimeColumn(i));
						break;
					case Dallerex.Data.OleDbType.CY:
						ds.GridColumnStyles.Add(CurrencyColumn(i));
						break;
					case Dallerex.Data.OleDbType.R4:
						ds.GridColumnStyles.Add(NumericColumn(i));
						break;
					case Dallerex.Data.OleDbType.R8:
						ds.GridColumnStyles.Add(NumericColumn(i));
						break;
					case Dallerex.Data.OleDbType.BYTES:
						ds.GridColumnStyles.Add(TextColumn(i));
						break;
					case Dallerex.Data.OleDbType.DATE:
						break;
					case Dallerex.Data.OleDbType.BSTR:
						break;
					case Dallerex.Data.OleDbType.IDISPATCH:
						break;
					case Dallerex.Data.OleDbType.ERROR:
						break;
					case Dallerex.Data.OleDbType.STR:
						break;
				}
			}
			return ds;
		}

		#endregion // Windows.Forms.DataGrid

		#region ADO.NET DataSet and DataView methods and properties

		/// <summary>
		/// Builds a DataTable schema and return the resulting data view
		/// </summary>
		/// <returns>DataTable</returns>
		public DataTable BuildDataTable(string strName)
		{		
			DataTable dt = new DataTable(strName);
			// A closed rowset yields a named table with no columns.
			if(IsOpen)
			{
				int i;
				int cols = m_rowsetInfo.nColumns;

				for (i = 0; i < cols; i++)
				{
					string columnName;

					SqlCeColumn column = m_arrCol[i];
					// This renames the shared column object in place. LoadColumnInfo already gives
					// a bookmark this name.
					if (i == 0 && HasBookmark)
						column.Name = "*";
					columnName = column.Name;
					switch(column.Type.OleDbType)
					{
						case Dallerex.Data.OleDbType.WSTR:
							dt.Columns.Add(columnName, typeof(String));
							break;
						case Dallerex.Data.OleDbType.UI1:
							dt.Columns.Add(columnName, typeof(Byte));
							break;
						case Dallerex.Data.OleDbType.UI2:
							dt.Columns.Add(columnName, typeof(UInt16));
							break;
						case Dallerex.Data.OleDbType.I2:
							dt.Columns.Add(columnName, typeof(Int16));
							break;
						case Dallerex.Data.OleDbType.UI4:
							dt.Columns.Add(columnName, typeof(UInt32));
							break;
						case Dallerex.Data.OleDbType.I4:
							dt.Columns.Add(columnName, typeof(Int32));
							break;
						case Dallerex.Data.OleDbType.I8:
							dt.Columns.Add(columnName, typeof(Int64));
							break;
						case Dallerex.Data.OleDbType.BOOL:
							dt.Columns.Add(columnName, typeof(Boolean));
							break;
						case Dallerex.Data.OleDbType.DATE:
							dt.Columns.Add(columnName, typeof(DateTime));
							break;
						case Dallerex.Data.OleDbType.DBTIME:
							dt.Columns.Add(columnName, typeof(DateTime));
							break;
						case Dallerex.Data.OleDbType.DBTIMESTAMP:
							dt.Columns.Add(columnName, typeof(DateTime));
							break;
						case Dallerex.Data.OleDbType.NUMERIC:
							dt.Columns.Add(columnName, typeof(Decimal));
							break;
						case Dallerex.Data.OleDbType.CY:
							dt.Columns.Add(columnName, typeof(Double));
							break;
						case Dallerex.Data.OleDbType.R4:
							dt.Columns.Add(columnName, typeof(float));
							break;
						case Dallerex.Data.OleDbType.R8:
							dt.Columns.Add(columnName, typeof(Double));
							break;
						case Dallerex.Data.OleDbType.BYTES:
							dt.Columns.Add(columnName,typeof(Byte[]));
							break;
						case Dallerex.Data.OleDbType.GUID:
							dt.Columns.Add(columnName,typeof(Guid));
							break;
						default:
							// Any type without a case, DBDATE and DECIMAL among them, aborts the
							// whole build.
							throw new InvalidOperationException("Failed to map type: " + column.Type.OleDbType.ToString());
					}
				}
			}

			return dt;
		}

		private bool LoadDataRow(DataTable dt, int iRow, int nRowCount)
		{
			DataRow dr = dt.NewRow();
			int i;
			int cols = m_arrCol.Count;
			for (i = 0; i < cols; i++)
			{
				SqlCeColumn column = m_arrCol[i];
				int ordinal = column.Ordinal;
				// Values are read by native ordinal but stored by position i. This only lines up
				// when dt was built by BuildDataTable from the same rowset. NULL cells, and types
				// without a case below, stay DBNull.
				if (!IsNull(ordinal))
				{
					if (i == 0 && HasBookmark)	// If first column of table is a bookmark
						column.Name = "*";
					switch (column.Type.OleDbType)
					{
						case Dallerex.Data.OleDbType.WSTR:
							dr[i] = GetString(ordinal);
							break;
						case Dallerex.Data.OleDbType.UI1:
							dr[i] = GetByte(ordinal);
							break;
						case Dallerex.Data.OleDbType.UI2:
							dr[i] = GetUInt16(ordinal);
							break;
						case Dallerex.Data.OleDbType.I2:
							dr[i] = GetInt16(ordinal);
							break;
						case Dallerex.Data.OleDbType.UI4:
							dr[i] = GetUInt32(ordinal);
							break;
						case Dallerex.Data.OleDbType.I4:
							dr[i] = GetInt32(ordinal);
							break;
						case Dallerex.Data.OleDbType.I8:
							dr[i] = GetInt64(ordinal);
							break;
						case Dallerex.Data.OleDbType.BOOL:
							dr[i] = GetBoolean(ordinal);
							break;
						case Dallerex.Data.OleDbType.DBTIMESTAMP:
							dr[i] = GetDateTime(ordinal);
							break;
						case Dallerex.Data.OleDbType.CY:
							dr[i] = GetDouble(ordinal);
							break;
						case Dallerex.Data.OleDbType.NUMERIC:
							dr[i] = GetDecimal(ordinal);
							break;
						case Dallerex.Data.OleDbType.R4:
							dr[i] = GetSingle(ordinal);
							break;
						case Dallerex.Data.OleDbType.R8:
							dr[i] = GetDouble(ordinal);
							break;
						case Dallerex.Data.OleDbType.BYTES:
							dr[i] = GetBytes(ordinal);
							break;
						case Dallerex.Data.OleDbType.GUID:
							dr[i] = GetGuid(ordinal);
							break;
					}
				}
			}
			// The row is added before RowLoaded fires. Setting Cancel keeps the current row and
			// only stops further loading.
			dt.Rows.Add(dr);
			if (RowLoaded != null)
			{
				SqlCeRowLoadedEventArgs args = new SqlCeRowLoadedEventArgs(iRow, nRowCount);
				RowLoaded(this, args);
				if (args.Cancel)
					return false;
			}
			return true;
		}

		/// <summary>
		/// Loads a DataTable from the rowset.
		/// This method internally calls GetNextRow for each row in the rowset.
		/// </summary>
		/// <param name="dt">DataTable</param>
		/// <param name="nBatchRows">int: The number of rows to request on each GetNextRow call</param>
		/// <returns>bool</returns>
		public bool LoadDataTable(DataTable dt, int nBatchRows)
		{
			bool result = false;
			if (IsOpen)
			{	
				int cols = m_arrCol.Count;
				int iCurrentRow = 0;
				int nRowCount = 0;

				bool ret = true;
				ret = MoveFirst();
				while(ret)
				{
					// Neither nBatchRows nor nRowCount affects fetching, and the event always
					// reports a total of 0. A false result from LoadDataRow (a cancel) or from
					// MoveNext ends the loop, and the method still returns true.
					ret = LoadDataRow(dt, ++iCurrentRow, nRowCount);
					if (ret)
						ret = MoveNext();
				}

				result = true;
				if (RowLoaded != null)
					RowLoaded(this, new SqlCeRowLoadedEventArgs(0, 0));
			}
			return result;
		}


		/// <summary>
		/// Loads a DataTable from the rowset.
		/// </summary>
		/// <param name="dt">DataTable</param>
		/// <returns>bool</returns>
		public bool LoadDataTable(DataTable dt)
		{
			bool result = false;

			if(IsOpen)
			{	
				int iCurrentRow = 0;
				int nRowCount = 0;

				// An empty rowset, where MoveFirst returns false, loads nothing but still returns
				// true.
				for(bool ret = MoveFirst(); ret; ret = MoveNext())
				{
					if (!LoadDataRow(dt, ++iCurrentRow, nRowCount))
						break;
				}

				result = true;
				// The (0, 0) event marks the end of loading, and it also fires after a cancel.
				if (RowLoaded != null)
					RowLoaded(this, new SqlCeRowLoadedEventArgs(0, 0));
			}

			return result;
		}

		/// <summary>
		/// Loads a DataTable from the rowset.
		/// This method internally calls GetAllRows and GetNextRow until all rows have been loaded.
		/// </summary>
		/// <param name="dt">DataTable</param>
		/// <returns>bool</returns>
		public bool BulkLoadDataTable(DataTable dt)
		{
			bool result = false;

			if(IsOpen)
			{	
				int cols = m_arrCol.Count;
				int iCurrentRow = 0;
				// The count is taken before GetAllRows and passed to every RowLoaded event as the
				// total.
				int nRowCount = RowCount;

				GetAllRows();
			
				// Setting Cancel in RowLoaded keeps the current row and stops the loop.
				while (GetNextRow())
					if (!LoadDataRow(dt, ++iCurrentRow, nRowCount))
						break;

				result = true;
				if (RowLoaded != null)
					RowLoaded(this, new SqlCeRowLoadedEventArgs(0, 0));
			}
			return result;
		}

		#endregion // ADO.NET

		#region Additional methods and properties

		/// <summary>
		/// Returns a DataTable containing this rowset schema information
		/// </summary>
		/// <returns>DataTable</returns>
		public DataTable GetSchemaTable()
		{
			Pipe pipe = m_db.GetPipe();
			int hResult = 0;
			IntPtr pRowset = SqlCeApi.GetSchemaRowset(pipe.PipePtr, m_pRowset, out hResult);
			// The constructor reads the column info, so HResult reflects the schema rowset as it
			// was opened. The child rowset is closed after loading, and on a failure too.
			SqlCeRowset rs = new SqlCeRowset(m_db, pRowset);
			try
			{
				if (rs.HResult >= 0)
				{
					DataTable dt = rs.BuildDataTable("");
					rs.LoadDataTable(dt);
					return dt;
				}
				else
					throw SqlCeException.FromDevice(pipe);
			}
			finally
			{
				rs.Close();
			}
		}

		/// <summary>
		/// Copies a column from this table to another
		/// </summary>
		/// <param name="iColumn">int</param>
		/// <param name="rowsetTarget">SqlCeRowset</param>
		/// <param name="iColumnTarget">int</param>
		public void CopyColumn(int iColumn, SqlCeRowset rowsetTarget, int iColumnTarget)
		{
			int result = SqlCeApi.RowsetCopyColumnI(m_pRowset, iColumn, rowsetTarget.Ptr, iColumnTarget);
			// A zero result means the native copy rejected the indices or the target.
			if (result == 0)
				throw new ArgumentException("Invalid CopyColumn argument.");
		}

		// Rowset services
		/// <summary>
		/// Returns an Rowset that describes the current rowset's columns.
		/// "ColumnsRowset returns a rowset that describes the columns of the rowset it is invoked on, 
		/// much the same way as the normalized objects for the IDBSchemaRowset interface."
		/// </summary>
		/// <returns>
		/// Returns an SqlCeRowset.  The rowset contains the following columns: 
		/// [ColumnID DBTYPE_WSTR], [ColumnPosition DBTYPE_I4], [ColumnSize DBTYPE_I4], 
		/// [ColumnType DBTYPE_I4], [Flags DBTYPE_I4], [Precision DBTYPE_UI1], [Scale DBTYPE_UI1]
		/// </returns>
		public SqlCeRowset ColumnsRowset
		{
			get
			{
				Pipe pipe = m_db.GetPipe();
				int result = 0;
				// Each access opens a new native rowset. The caller owns the returned object and
				// should Close or Dispose it.
				IntPtr pRowset = SqlCeApi.GetSchemaRowset(pipe.PipePtr, m_pRowset, out result);
				if (pRowset == IntPtr.Zero)
				{
					StringBuilder sb = new StringBuilder(256);
					sb.Append("Error retrieving ColumnsRowset. ");
					sb.Append("Error value = ");
					sb.Append(result.ToString());
					sb.Append(". Pipe contains ");
					sb.Append(pipe.MessageCount.ToString());
					sb.Append(" messages.");
					if (pipe.MessageCount > 0)
					{
						// Only the code of the first pending message is added to the text.
						PipeMessage msg = pipe.GetMessage();
						sb.Append(" The first messages has code ");
						sb.Append(msg.Code.ToString());
					}
					throw new InvalidOperationException(sb.ToString());
				}
				return new SqlCeRowset(m_db, pRowset);
			}
		}
		#endregion // Additional services
	}

	public delegate void SqlCeRowLoadedEventHandler(object sender, SqlCeRowLoadedEventArgs e);

	/// <summary>
	/// When the device reports the errors of inserts and updates: at once, or after the batch.
	/// </summary>
	public enum SqlCeReportError
	{
		Sync = 0,
		Defer = 1
	}

	/// <summary>
	/// What the device tells of an open rowset.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
	public struct RowsetInfo
	{
		public int hr;
		public int nType;
		public int iIndex;
		public int nColumns;
		public int nIndexColumns;
	}

	[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
	internal struct COLUMNINFO
	{
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=128)]
		public string strName;
		public uint iOrdinal;
		public uint dwFlags;
		public uint ulColumnSize;
		public ushort wBlobType;
		public byte bPrecision;
		public byte bScale;
	}

	[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
	internal struct COLUMNDATA
	{
		public Dallerex.Data.ColumnStatus dbStatus;
		public int nLength;
	}
}
