using System.ComponentModel;
using Dallerex.Data;

namespace Dallerex.DesktopSqlCe
{
    /// <summary>
    /// Represents the RowLoaded event data.
    /// </summary>
    public class SqlCeRowLoadedEventArgs : CancelEventArgs
    {
        /// <summary>
        /// Represents the row number.
        /// </summary>
        private int m_nRowNumber = 0;
        /// <summary>
        /// Represents the number of rows.
        /// </summary>
        private int m_nRowCount = 0;

        /// <summary>
        /// Constructs a new instance of the SqlCeRowLoadedEventArgs class.
        /// </summary>
        /// <param name="nRowNumber">Number of the loaded row.</param>
        /// <param name="nRowCount">Number of rows.</param>
        public SqlCeRowLoadedEventArgs(int nRowNumber, int nRowCount)
        {
            // Both values are stored as given; nothing checks that the row number is within the
            // count. Cancel, inherited from CancelEventArgs, starts false.
            m_nRowNumber = nRowNumber;
            m_nRowCount = nRowCount;
        }
        /// <summary>
        /// Gets the row number.
        /// </summary>
        public int RowNumber
        {
            get { return m_nRowNumber; }
        }
        /// <summary>
        /// Gets the number of rows.
        /// </summary>
        public int RowCount
        {
            get { return m_nRowCount; }
        }
    }
}
