using System;

namespace Dallerex.Data
{
    /// <summary>
    /// Represents the RowInserted event data.
    /// </summary>
    public class RowInsertedCancelEventArgs : System.ComponentModel.CancelEventArgs
    {
        /// <summary>
        /// Represents the row number.
        /// </summary>
        private int m_nRowNumber = 0;
        /// <summary>
        /// Represents the number of rows.
        /// </summary>
        private int m_nRowCount = -1;
        /// <summary>
        /// Represents the exception, if any.
        /// </summary>
        private Exception m_exception = null;

        /// <summary>
        /// Constructs a new instance of the RowInsertedCancelEventArgs class.
        /// </summary>
        public RowInsertedCancelEventArgs(
            int nRowNumber, int nRowCount, Exception exception)
        {
            // The values are stored without checks. The constructor always replaces the -1 default
            // of the count field.
            m_nRowNumber = nRowNumber;
            m_nRowCount = nRowCount;
            m_exception = exception;
        }
        /// <summary>
        /// Gets the row number.
        /// </summary>
        public int RowNumber
        {
            get { return m_nRowNumber; }
        }
        /// <summary>
        /// Gets the exception.
        /// </summary>
        public Exception Exception
        {
            // This holds whatever exception the raiser passed, which may be null.
            get { return m_exception; }
        }
    }

    /// <summary>
    /// Handles the RowInserted event.
    /// </summary>
    public delegate void RowInsertedEventHandler(object sender, RowInsertedCancelEventArgs e);

    /// <summary>
    /// A source of rows for a batch insert.
    /// </summary>
    public interface IRowset
    {
        int ColumnCount { get; }
        bool MoveFirst();
        bool MoveNext();
        int GetValues(object[] values);
    }
}
