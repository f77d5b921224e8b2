using System;

namespace Dallerex.DesktopSqlCe
{
	//
	//	class PipeAbortEventArgs
	public class PipeAbortEventArgs : EventArgs
	{
		//
		//	constructors
		public PipeAbortEventArgs(Pipe pipe, int hr)
		{
			m_pipe = pipe;
			// The raw code is wrapped once here, so handlers read the abort reason as an HResult.
			m_hr = new HResult(hr);
		}

		//
		//	public properties
		#region public properties
		public HResult HResult
		{
			get
			{
				return m_hr;
			}
		}

		public Pipe Pipe
		{
			get
			{
				return m_pipe;
			}
		}
		#endregion

	    //
	    //	member variables
        #region member variables

        //	pipe reference
        private Pipe m_pipe;
                
        //	reason why the pipe is aborted
        private HResult m_hr;
        #endregion
	}
}
