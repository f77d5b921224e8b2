using System.ComponentModel;
using System.Data;
using System.Windows.Forms;

using Dallerex.Data;

namespace Dallerex.DesktopSqlCe
{
	/// <summary>
	/// Provides information about the row being transferred during a SQL Server CE
	/// table transfer.
	/// </summary>
	public class SqlCeRowTransferEventArgs : CancelEventArgs
	{
		/// <summary>
		/// All fields are set only by the internal constructor, so handlers can read the values but
		/// not change them.
		/// </summary>
		private DataRow			m_row;
		private TransferState	m_state = TransferState.Updating;
		private int				m_nRowNumber = 0;
		private int				m_nRowCount  = 0;


		/// <summary>
		/// Internal constructor called by Dallerex.DesktopSqlCe only
		/// </summary>
		/// <param name="row">Current row</param>
		/// <param name="nRowNumber">Current row number</param>
		/// <param name="nRowCount">Number of rows</param>
		/// <param name="mode">Transfer state</param>
		internal SqlCeRowTransferEventArgs(	DataRow row,
											int nRowNumber, 
											int nRowCount, 
											TransferState mode	) 
		{
			// Row number and count are passed through as given; this class assumes no base or
			// range for them.
			m_row			= row;
			m_state			= mode;
			m_nRowNumber	= nRowNumber;
			m_nRowCount		= nRowCount;
		} // RowTransferArgs
		
		#region Public Properties
		
		/// <summary>
		/// Gets the current row number.
		/// </summary>
		public int RowNumber
		{
			get { return m_nRowNumber; }
		} // RowNumber
		
		/// <summary>
		/// Gets the total number of rows.
		/// </summary>
		public int RowCount
		{
			get { return m_nRowCount; }
		} // RowCount
		
		/// <summary>
		/// Gets the row.
		/// </summary>
		public DataRow Row
		{
			get { return m_row; }
		} // Row
		
		/// <summary>
		/// Gets the state of transfering table data.
		/// </summary>
		public TransferState State
		{
			get { return m_state; }
		} // State
		#endregion
	} // SqlCeRowTransferEventArgs
} // Dallerex.DesktopSqlCe
