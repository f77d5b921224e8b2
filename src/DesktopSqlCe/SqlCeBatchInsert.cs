/*
 * Copies rows from an IRowset or a DbDataReader into one SqlCe table through a rowset opened on
 * that table. Open builds the rowset and a default column map, MapColumn may then redirect single
 * target columns, and Execute reads each source row, writes the mapped values and inserts it. In
 * Sync mode each failure is read at once and reported through RowInserted, whose handler can
 * cancel. In Defer mode replies stay on the pipe and ReportDeferred reads them after the loop.
 * Close or Dispose releases the rowset, and Open can be called again for another table.
 */
using System;
using System.Data.Common;

namespace Dallerex.DesktopSqlCe
{
    /// <summary>
    /// Inserts rows from a source into a table.
    /// </summary>
    public class SqlCeBatchInsert: IDisposable
    {
        /// <summary>
        /// Database supplied by the caller; the pipe used to fetch insert errors comes from it.
        /// </summary>
        private SqlCeDatabase m_dbSqlCe;

        private SqlCeRowset m_rowset = null;
        /// <summary>
        /// Maps a target column position to an index into the source values; -1 skips the column.
        /// Entry 0 is never read by Execute.
        /// </summary>
        private int[] m_mapCol = null;
        private int m_nColumns = 0;

        /// <summary>
        /// Fires when a row is inserted
        /// </summary>
        public event Dallerex.Data.RowInsertedEventHandler RowInserted;

        /// <summary>
        /// Error reporting setting
        /// </summary>
        private SqlCeReportError m_errorReport = SqlCeReportError.Sync;

        /// <summary>
        /// Create a bulk insert object
        /// </summary>
        /// <param name="dbSqlCe">Target database</param>
		public SqlCeBatchInsert(SqlCeDatabase dbSqlCe)
		{
			m_dbSqlCe = dbSqlCe;
        }

        /// <summary>
        /// Create a bulk insert object
        /// </summary>
        /// <param name="connection">Connection to the target database</param>
        public SqlCeBatchInsert(SqlCeConnection connection)
        {
            // Uses the connection's database object, so inserts travel over that connection's
            // pipe.
            m_dbSqlCe = connection.SqlCeDatabase;
        }

        /// <summary>
        /// Finalizer path. Close runs here too, so an instance that was never disposed still
        /// releases its rowset.
        /// </summary>
        ~SqlCeBatchInsert()
        {
            Dispose(false);
        }

        /// <summary>
        /// Error reporting setting
        /// </summary>
        public SqlCeReportError ReportError
        {
            get
            {
                // While a rowset is open its setting is read back, so the cached value follows any
                // change made on the rowset.
                if (m_rowset != null)
                {
                    m_errorReport = m_rowset.ReportError;
                }
                return m_errorReport;
            }

            set
            {
                if (m_rowset != null)
                {
                    m_rowset.ReportError = value;
                }
                // Stored even when closed, so a value set before Open is handed to the rowset that
                // Open creates.
                m_errorReport = value;
            }
        }

        /// <summary>
        /// Open the bulk insert object
        /// </summary>
        public void Open(string strTable)
        {
            int iCol;

            SqlCeTable table = new SqlCeTable(m_dbSqlCe, strTable);

            //Close(), just to make sure
            Close();

            // Any rowset from an earlier Open was disposed just before, so the new one replaces
            // it.
            m_rowset = table.Open();
            m_nColumns = m_rowset.Columns.Count;
            // A fresh map on each Open discards earlier MapColumn calls, so mappings must be set
            // after Open.
            m_mapCol = new int[m_nColumns];

            m_rowset.ReportError = m_errorReport;

            // Default map: target column n takes source value n-1. With four columns the map is
            // {0, 0, 1, 2}, so target 1 reads source 0 and target 3 reads source 2.
            for (iCol = 1; iCol < m_nColumns; iCol++)
            {
                m_mapCol[iCol] = iCol - 1;
            }
        }

        /// <summary>
        /// Close the bulk insert object
        /// </summary>
        public void Close()
        {
            if (m_rowset != null)
            {
                m_rowset.Dispose();
                m_rowset = null;
            }
        }

        /// <summary>
        /// Map a source and target index
        /// </summary>
        public void MapColumn(int iTgtColumn, int iSrcColumn)
        {
            // Needs Open first, because the map is allocated there. iTgtColumn must be below the
            // rowset's column count, and iSrcColumn must be below the source's column count or be
            // -1 to leave the target unset.
            m_mapCol[iTgtColumn] = iSrcColumn;
        }

        /// <summary>
        /// Report errors when using deferred mechanism
        /// </summary>
        private void ReportDeferred(int nRows)
        {
            Pipe pipe = m_dbSqlCe.GetPipe();
            Dallerex.Data.RowInsertedCancelEventArgs arg;
            int iRow;
            bool bContinue = true;
            SqlCeException exc = null;
            PipeMessage msg;

            // Reads exactly one reply per inserted row, in insert order. Ok replies are reported
            // with no exception, OleDbError replies with one built from the message, and other
            // codes are read and skipped. After a handler cancels, the remaining replies are still
            // taken from the pipe but no more events fire.
            for (iRow = 0; iRow < nRows; iRow++)
            {
                msg = pipe.GetMessage();
                switch (msg.CommandCode)
                {
                    case CommandCode.Ok:
                        if ((RowInserted != null) && bContinue)
                        {
                            // Row numbers start at 1 and the total is known here, e.g. row 3 of
                            // 10.
                            arg = new Dallerex.Data.RowInsertedCancelEventArgs(iRow + 1, nRows, null);
                            RowInserted(this, arg);
                            bContinue = !arg.Cancel;
                        }
                        break;
                    case CommandCode.OleDbError:
                        if ((RowInserted != null) && bContinue)
                        {
                            exc = new SqlCeException(msg);
                            arg = new Dallerex.Data.RowInsertedCancelEventArgs(iRow + 1, nRows, exc);
                            RowInserted(this, arg);
                            bContinue = !arg.Cancel;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Execute the batch insert
        /// </summary>
        public void Execute(Dallerex.Data.IRowset rowsetSrc)
        {
            int nSrcColumns = rowsetSrc.ColumnCount;
            int nRows = 0;
            // One buffer sized to the source's columns is reused for every row.
            object[] values = new object[nSrcColumns];
            int iCol;
            bool bContinue = true;
            bool bOk;
            Dallerex.Data.RowInsertedCancelEventArgs arg;
            SqlCeException exc = null;

            //Check that we have a connection
            if (m_rowset == null)
                throw (new InvalidOperationException("SqlCeBulkInsert not open when executing."));

            // The loop ends when the source runs out or a handler cancels. A cancel stops it only
            // after MoveNext has run once more, and rows already inserted stay in the table.
            for (bOk = rowsetSrc.MoveFirst(); (bOk)&&(bContinue); bOk=rowsetSrc.MoveNext())
            {
                // Cleared each row so a failure is not reported again for later rows.
                exc = null;
                rowsetSrc.GetValues(values);
                m_rowset.PrepareRow();

                for (iCol = 1; iCol < m_nColumns; iCol++)
                {
                    // -1 leaves this target column unset for the row; any other value must index
                    // into the source values.
                    int iSrcIndex = m_mapCol[iCol];

                    //Check if column is missing
                    if (iSrcIndex == -1)
                        continue;

                    m_rowset.SetValue(iCol, values[iSrcIndex]);
                }

                // A failed insert becomes an exception only in Sync mode; in Defer mode the
                // failure reply stays on the pipe for ReportDeferred.
                if ((m_rowset.Insert() == false)&&(m_errorReport==SqlCeReportError.Sync))
                { 
                    exc = SqlCeException.FromDevice(m_dbSqlCe.GetPipe());
                }
                // Counts failed rows too, so in Defer mode it equals the number of replies
                // ReportDeferred reads.
                nRows++;

                if ((RowInserted != null) && (m_errorReport == SqlCeReportError.Sync))
                {
                    // The total is -1 because the source's row count is not known while reading;
                    // the row number is 1-based.
                    arg = new Dallerex.Data.RowInsertedCancelEventArgs(nRows, -1, exc);
                    RowInserted(this, arg);
                    bContinue = !arg.Cancel;
                }
            }
            
            // Deferred errors are read only after the whole source has been sent.
            if (m_errorReport == SqlCeReportError.Defer)
                ReportDeferred(nRows);      
        }


        /// <summary>
        /// Execute the batch insert
        /// </summary>
        public void Execute(DbDataReader dataReader)
        {
            int nFieldCount = dataReader.FieldCount;
            int nRows = 0;
            object[] values = new object[nFieldCount];
            int iCol;
            bool bContinue = true;
            SqlCeException exc = null;

            //Check that we have a connection
            if (m_rowset == null)
                throw (new InvalidOperationException("SqlCeBulkInsert not open when executing.")); 

            // Read runs before the cancel flag is tested, so after a cancel the reader advances
            // one row that is not inserted.
            while ((dataReader.Read()) && (bContinue))
            {
                exc = null;
                dataReader.GetValues(values);
                m_rowset.PrepareRow();

                for (iCol = 1; iCol < m_nColumns; iCol++)
                {
                    int iSrcIndex = m_mapCol[iCol];

                    //Check if column is missing
                    if (iSrcIndex == -1)
                        continue;

                    m_rowset.SetValue(iCol, values[iSrcIndex]);
                }

                if ((m_rowset.Insert()==false)&&(m_errorReport==SqlCeReportError.Sync))
                { 
                    exc = SqlCeException.FromDevice(m_dbSqlCe.GetPipe());
                }
                nRows++;

                if ((RowInserted != null) && (m_errorReport==SqlCeReportError.Sync))
                {
                   Dallerex.Data.RowInsertedCancelEventArgs arg = new Dallerex.Data.RowInsertedCancelEventArgs(nRows, -1, exc);
                    RowInserted(this, arg);
                    bContinue = !arg.Cancel;
                }

            }

            if (m_errorReport == SqlCeReportError.Defer)
                ReportDeferred(nRows);         
        }

        /// <summary>
        /// Dispose the batch insert object
        /// </summary>
        protected void Dispose(bool bDisposing)
        {
            // Both the finalizer and Dispose end here, and both release the rowset the same way.
            Close();
        }

        /// <summary>
        /// Dispose the batch insert object
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Close has already run, so the finalizer is no longer needed.
            GC.SuppressFinalize(this);
        }
    }
}
