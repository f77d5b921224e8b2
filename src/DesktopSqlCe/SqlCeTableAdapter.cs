using System;
using System.Collections;
using System.Data;
using Dallerex.Data;

namespace Dallerex.DesktopSqlCe
{
	/// <summary>
	/// The SqlCeTableAdapter provides methods to fill DataSets and 
	/// DataTables from tables within SQL Server CE database files.
	/// </summary>
	public class SqlCeTableAdapter : IDisposable
	{
		protected SqlCeDatabase m_db;
		protected SqlCeTable m_table;

		private SqlCeRowLoadedEventHandler m_rowLoaded;

		public event SqlCeRowLoadedEventHandler RowLoaded
		{
			add { m_rowLoaded = (SqlCeRowLoadedEventHandler) Delegate.Combine(m_rowLoaded, value); }
			remove { m_rowLoaded = (SqlCeRowLoadedEventHandler) Delegate.Remove(m_rowLoaded, value); }
		}

		/// <summary>
		/// Executes row loader callback.
		/// </summary>
		/// <param name="dataTable"></param>
		/// <returns></returns>
		private int BatchRowLoader(DataTable dataTable)
		{
			// Fetches rows from the device m_nBatchSize at a time and raises RowLoaded once per
			// batch. With 5000 per batch and 12000 rows, the batches are 5000, 5000 and 2000, and
			// loading then stops. An exact multiple costs one extra, empty fetch.
			int iRow = 0;
			bool bHasMore = true;
			object[] arrRow = new object[m_rowset.Columns.Count];

			// Notifications, indexes and constraints stay suspended until EndLoadData. LoadDataRow
			// with true leaves rows Unchanged, so Update never sends them back. Where a primary
			// key is set, a row with a matching key is overwritten instead of added.
			dataTable.BeginLoadData();
			if (m_rowset.MoveFirst())
			{
				while (bHasMore)
				{
					int nBatchCount = 0;
					m_rowset.GetRows(m_nBatchSize);
					
					while (m_rowset.GetNextRow())
					{
						nBatchCount++;
						iRow++;

						RowsetToDataRow(m_rowset, arrRow);
						LoadDataRow(dataTable, arrRow);
					}

					if (m_rowLoaded != null)
					{
						SqlCeRowLoadedEventArgs args 
							= new SqlCeRowLoadedEventArgs(iRow, m_nTotalRows);
						m_rowLoaded(this, args);
						bHasMore = !args.Cancel;
					}

					// A short batch means the rowset is exhausted. Cancel from a handler stops
					// after the batch already loaded.
					bHasMore = bHasMore && (nBatchCount == m_nBatchSize);
				}
			}
			dataTable.EndLoadData();

			return iRow;
		}

		/// <summary>
		/// Executes row loader callback.
		/// </summary>
		/// <param name="dataTable"></param>
		/// <returns></returns>
		private int BulkRowLoader(DataTable dataTable)
		{
			// Pulls every row in one call and raises RowLoaded after each row. Cancel set by a
			// handler is not consulted here.
			int iRow = 0;

			dataTable.BeginLoadData();

			m_rowset.GetAllRows();

			Object[] dataRow = new Object[m_rowset.Columns.Count];

			while (m_rowset.GetNextRow())
			{
				iRow++;

				RowsetToDataRow(m_rowset, dataRow);
				LoadDataRow(dataTable, dataRow);

				if (m_rowLoaded != null)
					m_rowLoaded(this, new SqlCeRowLoadedEventArgs(iRow, m_nTotalRows));
			}

			dataTable.EndLoadData();

			return iRow;
		}

		/// <summary>
		/// Executes row loader callback.
		/// </summary>
		/// <param name="dataTable"></param>
		/// <returns></returns>
		private int SingleRowLoader(DataTable dataTable)
		{
			int iRow = 0;
			// The total reported here is the rowset's own RowCount, even when EnableRowCount is
			// off. Cancel stops after the current row, which is already in the table.
			int nRowCount = m_rowset.RowCount;
			bool bHasMore = true;
			object[] arrRow = new object[m_rowset.Columns.Count];

			dataTable.BeginLoadData();

			bHasMore = m_rowset.MoveFirst();
			while (bHasMore)
			{
				iRow++;

				RowsetToDataRow(m_rowset, arrRow);
				LoadDataRow(dataTable, arrRow);

				if (m_rowLoaded != null)
				{
					SqlCeRowLoadedEventArgs args 
						= new SqlCeRowLoadedEventArgs(iRow, nRowCount);
					m_rowLoaded(this, args);

					if (args.Cancel)
						break;
				}

				bHasMore = m_rowset.MoveNext();
			}

			dataTable.EndLoadData();

			return iRow;
		}

		public event SqlCeRowTransferEventHandler RowUpdating
		{
			add { m_rowUpdating = (SqlCeRowTransferEventHandler) Delegate.Combine(m_rowUpdating, value); }
			remove { m_rowUpdating = (SqlCeRowTransferEventHandler) Delegate.Remove(m_rowUpdating, value); }
		}

		public event SqlCeRowTransferEventHandler RowUpdated
		{
			add { m_rowUpdated = (SqlCeRowTransferEventHandler) Delegate.Combine(m_rowUpdated, value); }
			remove { m_rowUpdated = (SqlCeRowTransferEventHandler) Delegate.Remove(m_rowUpdated, value); }
		}

		protected SqlCeRowset m_rowset = null;
		protected SqlCeTableAdapterUpdateMode m_nUpdateMode 
			= SqlCeTableAdapterUpdateMode.RoundTrip;
		protected bool m_bIsDisposed = false;
		protected MissingSchemaAction m_missingAction 
			= MissingSchemaAction.Add;
		protected SqlCeReportError m_reportError = SqlCeReportError.Sync;
		protected int m_nBatchSize = 5000;
		protected bool m_bCountRows = true;
		protected int m_nTotalRows = -1;
		protected bool m_bRejectChangesOnUpdate = true;
		private SqlCeRowTransferEventHandler m_rowUpdating = null;
		private SqlCeRowTransferEventHandler m_rowUpdated = null;

		/// <summary>
		/// Require a database file and a table name to create an 
		/// <see cref="SqlCeTableAdapter"/>.
		/// </summary>
		/// <param name="db">The <see cref="SqlCeDatabase"/> to use.</param>
		/// <param name="strTableName">The table to use.</param>
		public SqlCeTableAdapter(SqlCeDatabase db, string strTableName)
		{
			m_db = db;
			m_table = new SqlCeTable(db, strTableName);
		}

		public SqlCeTableAdapter(SqlCeConnection conn, string strTableName)
		{
			m_db = conn.SqlCeDatabase;
			m_table = new SqlCeTable(m_db, strTableName);
		}

		public SqlCeTableAdapter(SqlCeTable table)
		{
			m_db = table.Database;
			m_table = table;
		}

		~SqlCeTableAdapter()
		{
			Dispose(false);
		}

#region Properties

		/// <summary>
		/// Specify behavior when a method or event of the class raises an exception.
		/// </summary>
		/// <remarks>
		/// Defaults to Sync which means that an exception thrown in the class
		/// will be thrown immediately.
		/// </remarks>
		public SqlCeReportError ReportError
		{
			get { return m_reportError; }
			set { m_reportError = value; }
		}

		/// <summary>
		/// Specifiy how and when to update the device after updateing a 
		/// <see cref="DataSet"/>.
		/// </summary>
		/// <remarks>
		/// Defaults to RoundTrip, which reads each inserted or updated row
		/// back from the device into the DataRow after the operation.
		/// </remarks>
		public SqlCeTableAdapterUpdateMode UpdateMode
		{
			get { return m_nUpdateMode; }
			set { m_nUpdateMode = value; }
		}

		/// <summary>
		/// If an update throws a SqlCeException, reject changes made in the
		/// DataRow; otherwise the error message is set as the row error.
		/// </summary>
		public bool RejectChangesOnUpdate
		{
			get { return m_bRejectChangesOnUpdate; }
			set { m_bRejectChangesOnUpdate = value; }
		}

		/// <summary>
		/// Action to take when presented with missing columns in a 
		/// <see cref="DataSet"/>.
		/// </summary>
		/// <remarks>
		/// Defaults to Add.  This means that missing columns will 
		/// be created.  MissingSchemaAction.Add is good for a DataSet
		/// when you are only interested by the table data.  Use 
		/// AddWithKey in order to include primary keys and autoincrement
		/// columns.
		/// </remarks>
		public MissingSchemaAction MissingSchemaAction
		{
			get { return m_missingAction; }
			set { m_missingAction = value; }
		}

		public bool EnableRowCount
		{
			get { return m_bCountRows; }
			set { m_bCountRows = value; }
		}

#endregion

#region Fill and Update methods

		/// <summary>
		/// Fill the <paramref name="dataTable"/> with data using the default 
		/// bulk mode load.
		/// </summary>
		/// <param name="dataTable"></param>
		/// <returns></returns>
		public int Fill(DataTable dataTable)
		{
			return Fill(dataTable, "", SqlCeTableAdapterFillMode.Bulk);
		}

		/// <summary>
		/// Fill the <paramref name="dataTable"/> with data the specified 
		/// fill mode and optionally create a certain index on the server.
		/// </summary>
		/// <param name="dataTable"></param>
		/// <param name="strIndex"></param>
		/// <param name="fillMode"></param>
		/// <returns></returns>
		public int Fill(DataTable dataTable, string strIndex, 
			SqlCeTableAdapterFillMode fillMode)
		{
			int iLoop;
			int nColCount = 0;
			int iRowCount = 0;

			if (m_rowset == null)
			{
				// The rowset is opened once and kept for later Fill and Update calls until
				// Dispose.
				m_rowset = m_table.Open(strIndex);
			}
			nColCount = m_rowset.Columns.Count;

			// The table schema is loaded lazily, only while no columns are known.
			if (m_table.Columns.Count == 0)
				m_table.LoadSchema();

			if (m_bCountRows)
				m_nTotalRows = m_rowset.RowCount;
			else
				m_nTotalRows = -1;
					
			// Existing rows are discarded before every fill.
			dataTable.Rows.Clear();	
			if (m_bCountRows)
				dataTable.MinimumCapacity = m_nTotalRows;

			for (iLoop = 0; iLoop < nColCount; iLoop++)
			{
				string strColName;
				SqlCeColumn currentColumn = m_rowset.Columns[iLoop];
				OleDbType coltype = currentColumn.Type.OleDbType;

				// Rowset column 0 is renamed "*". It holds the bookmark that Update reads from
				// row[0] to find the device row. FillSchema adds the same column.
				if (iLoop == 0)
					currentColumn.Name = "*";

				strColName = currentColumn.Name;

				if (!dataTable.Columns.Contains(strColName))
				{
					SqlCeColumn reference;

					// Table schema columns lack the bookmark, so rowset column i takes its type
					// from table column i-1. For example, rowset column 3 uses m_table.Columns[2].
					if (iLoop > 0)
						reference = m_table.Columns[iLoop - 1];
					else
						reference = currentColumn;

					switch (m_missingAction)
					{
						// AddWithKey adds columns just like Add. Keys and identity settings are
						// applied only after the rows are loaded. Ignore leaves the column out.
						case MissingSchemaAction.AddWithKey:
						case MissingSchemaAction.Add:
							dataTable.Columns.Add(NewColumn(reference));
							break;
						case MissingSchemaAction.Error:
							throw new InvalidOperationException(
								"Missing column: " + strColName);
						case MissingSchemaAction.Ignore:
							break;
					}
				}
			}

			switch (fillMode)
			{
				case SqlCeTableAdapterFillMode.Bulk:
					iRowCount = BulkRowLoader(dataTable);
					break;

				case SqlCeTableAdapterFillMode.Batch:
					iRowCount = BatchRowLoader(dataTable);
					break;

				case SqlCeTableAdapterFillMode.Line:
					iRowCount = SingleRowLoader(dataTable);
					break;

				default:
					break;
			}

			if (m_missingAction == MissingSchemaAction.AddWithKey)
			{
				ArrayList cols = new ArrayList();

				foreach (DataColumn col in dataTable.Columns)
				{
					// "*" has no table column, so it is never a key or identity.
					if (col.ColumnName == "*")
						continue;

					SqlCeColumn dbcol = m_table.Columns[col.ColumnName];
					
					if (dbcol.PrimaryKey)
						cols.Add(col);

					if (dbcol.Identity)
					{
						col.AutoIncrement = true;
						col.AutoIncrementSeed = dbcol.Seed;
						col.AutoIncrementStep = dbcol.Increment;
					}
				}

				if (cols.Count > 0)
				{
					DataColumn[] key = new DataColumn[cols.Count];
					cols.CopyTo(key);
					dataTable.PrimaryKey = key;
				}
			}

			if (m_rowLoaded != null)
			{
				// A final RowLoaded with 0 of 0 marks the end of the fill.
				m_rowLoaded(this, new SqlCeRowLoadedEventArgs(0, 0));
			}

			return iRowCount;
		}

		/// <summary>
		/// Fill the table of <paramref name="dataSet"/> named after the
		/// database table with data, adding that table if it is missing.
		/// </summary>
		/// <param name="dataSet"></param>
		/// <returns></returns>
		public int Fill(DataSet dataSet)
		{
			DataTable table;
			string strTableName = m_table.Name;

			if (dataSet.Tables.Contains(strTableName))
				table = dataSet.Tables[strTableName];
			else
			{
				table = new DataTable(strTableName);
				dataSet.Tables.Add(table);
			}

			return Fill(table);
		}

		public int Update(DataRow row, DataRowAction action)
		{

			if (m_rowset == null)
			{
				// ReportError is copied to the rowset only when Update is the first to open it.
				m_rowset = m_table.Open();
				m_rowset.ReportError = m_reportError;
			}

			SqlCeException ceException;

			switch (action)
			{
				case DataRowAction.Add:
					// PrepareRow must precede setting values. In RoundTrip mode the stored row is
					// read back after the insert, including column 0. This picks up
					// device-assigned values before AcceptChanges.
					m_rowset.PrepareRow();
					DataRowToRowset(row, action, m_rowset);
					if (m_rowset.Insert())
					{
						if (m_nUpdateMode == SqlCeTableAdapterUpdateMode.RoundTrip)
						{
							m_rowset.GetRowData();
							RowsetToDataRow(m_rowset, row);
						}

						row.AcceptChanges();
					}
					else
					{
						// The device error is fetched before the row is rejected or marked, and it
						// is then thrown. When RejectChangesOnUpdate is off, the row keeps its
						// pending state and carries the message in RowError.
						ceException = SqlCeException.FromDevice(m_db.GetPipe());
						
						if (m_bRejectChangesOnUpdate)
							row.RejectChanges();
						else
							row.RowError = ceException.Message;

						throw ceException;
					}

					break;

				case DataRowAction.Change:
					// The device row is located by the bookmark in column 0 of the current
					// version. As with Delete, if the bookmark is not found, nothing is sent and
					// the row stays Modified.
					if (m_rowset.MoveToBookmark(Convert.ToUInt32(row[0])))
					{
						m_rowset.PrepareRow();
						DataRowToRowset(row, action, m_rowset);
						if (m_rowset.Update())
						{
							if (m_nUpdateMode == SqlCeTableAdapterUpdateMode.RoundTrip)
							{
								m_rowset.GetRowData();
								RowsetToDataRow(m_rowset, row);
							}

							row.AcceptChanges();
						}
						else
						{
							ceException = SqlCeException.FromDevice(m_db.GetPipe());

							if (m_bRejectChangesOnUpdate)
								row.RejectChanges();
							else
								row.RowError = ceException.Message;

							throw ceException;
						}
					}

					break;

				case DataRowAction.Delete:
					// A Deleted row's current values cannot be read, so the bookmark comes from
					// the Original version. If the bookmark is not found, nothing is sent and the
					// row stays Deleted.
					if (m_rowset.MoveToBookmark(Convert.ToUInt32(
						row[0, DataRowVersion.Original])))
					{
						if (m_rowset.Delete())
							row.AcceptChanges();
						else
						{
							ceException = SqlCeException.FromDevice(m_db.GetPipe());

							if (m_bRejectChangesOnUpdate)
								row.RejectChanges();
							else
								row.RowError = ceException.Message;

							throw ceException;
						}
					}

					break;

				default:
					break;
			}

			// Always returns 0, whatever the action.
			return 0;
		}

		public int Update(DataTable dataTable)
		{
			// GetChanges is used only for the total reported to handlers; null means there is
			// nothing to send.
			DataTable changes = dataTable.GetChanges();
			int iRow = 0;
			
			if (changes == null)
				return 0;

			// The rows are copied first because AcceptChanges on a deleted row removes it from
			// dataTable.Rows, which would shift the indices during iteration.
			DataRow[] rows = new DataRow[dataTable.Rows.Count];
			dataTable.Rows.CopyTo(rows, 0);
			for (int i = 0; i < rows.Length; i++)
			{
				DataRow row = rows[i];
				DataRowAction action;
				if (row.RowState == DataRowState.Unchanged)
					continue;

				SqlCeRowTransferEventArgs args;

				if (m_rowUpdating != null)
				{
					args = new SqlCeRowTransferEventArgs( 
						row,
						iRow + 1, 
						changes.Rows.Count, 
						TransferState.Updating);

					m_rowUpdating(this, args);

					// Cancel stops the whole pass before this row, and the later rows keep their
					// pending state. An exception from Update(row, action) also ends the pass.
					if (args.Cancel)
						break;
				}

				if (row.RowState == DataRowState.Added)
					action = DataRowAction.Add;
				else if (row.RowState == DataRowState.Deleted)
					action = DataRowAction.Delete;
				else if (row.RowState == DataRowState.Modified)
					action = DataRowAction.Change;
				else
					continue;

				Update(row, action);
				iRow++;

				if (m_rowUpdated != null)
				{
					args = new SqlCeRowTransferEventArgs( 
						row,
						iRow, 
						changes.Rows.Count, 
						TransferState.Updated);

					m_rowUpdated(this, args);

					if (args.Cancel)
						break;
				}

			}

			return iRow;
		}

#endregion

#region Structure

		public DataTable FillSchema(DataTable dataTable)
		{
			// "*" is added first as Int32, so the column positions match the rowset layout that
			// Fill and Update rely on.
			dataTable.Columns.Clear();

			if (m_table.Columns.Count == 0)
				m_table.LoadSchema();

			dataTable.TableName = m_table.Name;
			dataTable.Columns.Add("*", typeof(Int32));

			foreach (SqlCeColumn dbCol in m_table.Columns)
			{
				DataColumn col = NewColumn(dbCol);

				// NewColumn may already allow nulls for columns with a default or a row GUID; this
				// only widens the setting.
				if (dbCol.IsNullable)
					col.AllowDBNull = true;

				if (dbCol.Identity)
				{
					col.AutoIncrement = true;
					col.AutoIncrementSeed = dbCol.Seed;
					col.AutoIncrementStep = dbCol.Increment;
					col.ReadOnly = true;
				}

				dataTable.Columns.Add(col);
			}

			return dataTable;
		}

#endregion

#region Private conversion methods
		/// <summary>
		/// Method used internally to higher performance unmarshal of data rows.
		/// </summary>
		/// <param name="row"></param>
		/// <param name="rowset"></param>
		private void DataRowToRowset(DataRow row, DataRowAction action,
			SqlCeRowset rowset)
		{
			int iLoop;
			int nColCount = rowset.Columns.Count;

			// The loop starts at 1 so the bookmark is never written. Null values are skipped and
			// left as PrepareRow set them. Primary key columns are not rewritten on Change.
			for (iLoop = 1; iLoop < nColCount; iLoop++)
			{
				string strFieldName = rowset.Columns[iLoop].Name;
				SqlCeColumn col = m_table.Columns[strFieldName];

				if (row.IsNull(strFieldName))
					continue;

				if (action == DataRowAction.Change && col.PrimaryKey)
					continue;

				rowset.SetValue(strFieldName, row[strFieldName]);
			}

		}

		/// <summary>
		/// Method used internally to higher performance unmarshal of data rows.
		/// </summary>
		/// <param name="rowset"></param>
		/// <param name="row"></param>
		private void RowsetToDataRow(SqlCeRowset rowset, DataRow row)
		{
			int iLoop;
			int nColCount = rowset.Columns.Count;

			for (iLoop = 0; iLoop < nColCount; iLoop++)
			{
				OleDbType oleType = rowset.Columns[iLoop].Type.OleDbType;

				// Null device values leave the DataRow's existing value untouched, unlike the
				// object[] overload, which writes DBNull. Types not listed below are not copied.
				if (rowset.IsNull(iLoop))
					continue;

				switch (oleType)
				{
					case OleDbType.WSTR:
						row[iLoop] = rowset.GetString(iLoop);
						break;

					case OleDbType.UI1:
						row[iLoop] = rowset.GetByte(iLoop);
						break;

					case OleDbType.I2:
						row[iLoop] = rowset.GetInt16(iLoop);
						break;

					case OleDbType.I4:
						row[iLoop] = rowset.GetInt32(iLoop);
						break;

					case OleDbType.UI4:
						row[iLoop] = rowset.GetUInt32(iLoop);
						break;

					case OleDbType.I8:
						row[iLoop] = rowset.GetInt64(iLoop);
						break;

					case OleDbType.BOOL:
						row[iLoop] = rowset.GetBoolean(iLoop);
						break;

					case OleDbType.DATE:
					case OleDbType.DBTIME:
					case OleDbType.DBTIMESTAMP:
						row[iLoop] = rowset.GetDateTime(iLoop);
						break;

					// CY is read as double, matching the double column that NewColumn creates for
					// it.
					case OleDbType.CY:
						row[iLoop] = rowset.GetDouble(iLoop);
						break;

					case OleDbType.R4:
						row[iLoop] = rowset.GetSingle(iLoop);
						break;

					case OleDbType.R8:
						row[iLoop] = rowset.GetDouble(iLoop);
						break;

					case OleDbType.BYTES:
						row[iLoop] = rowset.GetBytes(iLoop);
						break;

					case OleDbType.GUID:
						row[iLoop] = rowset.GetGuid(iLoop);
						break;

					case OleDbType.NUMERIC:
						row[iLoop] = rowset.GetDecimal(iLoop);
						break;
				}
			}
		}

		/// <summary>
		/// Method used internally to higher performance unmarshal of data rows.
		/// </summary>
		/// <param name="rowset"></param>
		/// <param name="row"></param>
		private void RowsetToDataRow(SqlCeRowset rowset, object[] row)
		{
			int iLoop;
			int nColCount = rowset.Columns.Count;

			for (iLoop = 0; iLoop < nColCount; iLoop++)
			{
				OleDbType oleType = rowset.Columns[iLoop].Type.OleDbType;

				if (rowset.IsNull(iLoop))
				{
					row[iLoop] = DBNull.Value;
					continue;
				}

				switch (oleType)
				{
					case OleDbType.WSTR:
						row[iLoop] = rowset.GetString(iLoop);
						break;

					case OleDbType.UI1:
						row[iLoop] = rowset.GetByte(iLoop);
						break;

					case OleDbType.I2:
						row[iLoop] = rowset.GetInt16(iLoop);
						break;

					case OleDbType.I4:
						row[iLoop] = rowset.GetInt32(iLoop);
						break;

					case OleDbType.UI4:
						row[iLoop] = rowset.GetUInt32(iLoop);
						break;

					case OleDbType.I8:
						row[iLoop] = rowset.GetInt64(iLoop);
						break;

					case OleDbType.BOOL:
						row[iLoop] = rowset.GetBoolean(iLoop);
						break;

					case OleDbType.DATE:
					case OleDbType.DBTIME:
					case OleDbType.DBTIMESTAMP:
						row[iLoop] = rowset.GetDateTime(iLoop);
						break;

					case OleDbType.CY:
						row[iLoop] = rowset.GetDouble(iLoop);
						break;

					case OleDbType.R4:
						row[iLoop] = rowset.GetSingle(iLoop);
						break;

					case OleDbType.R8:
						row[iLoop] = rowset.GetDouble(iLoop);
						break;

					case OleDbType.BYTES:
						row[iLoop] = rowset.GetBytes(iLoop);
						break;

					case OleDbType.GUID:
						row[iLoop] = rowset.GetGuid(iLoop);
						break;

					case OleDbType.NUMERIC:
						row[iLoop] = rowset.GetDecimal(iLoop);
						break;
				}
			}
		}

		/// <summary>
		/// Loads the rowset values of a row into the DataTable column of the same name. Columns
		/// the table lacks, as MissingSchemaAction.Ignore leaves them, are passed over.
		/// </summary>
		private void LoadDataRow(DataTable dataTable, object[] arrRow)
		{
			object[] arrValues = new object[dataTable.Columns.Count];

			for (int iLoop = 0; iLoop < arrRow.Length; iLoop++)
			{
				int iColumn = dataTable.Columns.IndexOf(m_rowset.Columns[iLoop].Name);
				if (iColumn != -1)
					arrValues[iColumn] = arrRow[iLoop];
			}
			dataTable.LoadDataRow(arrValues, true);
		}

		private DataColumn NewColumn(SqlCeColumn column)
		{
			DataColumn dataColumn;
			string strColumn = column.Name;
			OleDbType oleType = column.Type.OleDbType;

			switch (oleType)
			{
				case OleDbType.WSTR:
					dataColumn = new DataColumn(strColumn, typeof(string));
					break;

				case OleDbType.UI1:
					dataColumn = new DataColumn(strColumn, typeof(byte));
					break;

				case OleDbType.I2:
					dataColumn = new DataColumn(strColumn, typeof(short));
					break;

				case OleDbType.I4:
					dataColumn = new DataColumn(strColumn, typeof(Int32));
					break;

				case OleDbType.UI4:
					dataColumn = new DataColumn(strColumn, typeof(uint));
					break;

				case OleDbType.I8:
					dataColumn = new DataColumn(strColumn, typeof(Int64));
					break;

				case OleDbType.BOOL:
					dataColumn = new DataColumn(strColumn, typeof(bool));
					break;

				case OleDbType.DATE:
					dataColumn = new DataColumn(strColumn, typeof(DateTime));
					break;

				case OleDbType.DBTIME:
					dataColumn = new DataColumn(strColumn, typeof(DateTime));
					break;

				case OleDbType.DBTIMESTAMP:
					dataColumn = new DataColumn(strColumn, typeof(DateTime));
					break;

				case OleDbType.CY:
					dataColumn = new DataColumn(strColumn, typeof(double));
					break;

				case OleDbType.R4:
					dataColumn = new DataColumn(strColumn, typeof(float));
					break;

				case OleDbType.R8:
					dataColumn = new DataColumn(strColumn, typeof(double));
					break;

				case OleDbType.BYTES:
					dataColumn = new DataColumn(strColumn, typeof(byte[]));
					break;

				case OleDbType.GUID:
					dataColumn = new DataColumn(strColumn, typeof(Guid));
					break;

				case OleDbType.NUMERIC:
					dataColumn = new DataColumn(strColumn, typeof(Decimal));
					break;

				default:
					throw new System.ArgumentOutOfRangeException("type", oleType,
						"Cannot create a DataColumn of this type");
			}

			// Columns with a default or a row GUID accept DBNull even when the device column is
			// not nullable.
			dataColumn.AllowDBNull = (column.IsNullable || column.Default.Length > 0
				|| column.RowGuid);

			return dataColumn;
		}

#endregion

#region IDisposable Implementation

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected void Dispose(bool bDisposing)
		{
			// Only the rowset is released, and only on the first call; the flag makes further
			// calls no-ops.
			if (!m_bIsDisposed)
			{
				if (m_rowset != null)
				{
					m_rowset.Dispose();
				}
			}
			m_bIsDisposed = true;
		}

#endregion

	}

	public delegate void SqlCeRowTransferEventHandler(object sender, SqlCeRowTransferEventArgs e);

	public enum SqlCeTableAdapterUpdateMode
	{
		RoundTrip
	}

	public enum SqlCeTableAdapterFillMode
	{
		Bulk,
		Batch,
		Line
	}

	public enum TransferState
	{
		Updating,
		Updated
	}
}
