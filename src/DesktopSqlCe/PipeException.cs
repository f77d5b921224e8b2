using System;

namespace Dallerex.DesktopSqlCe
{
	/// <summary>
	/// PipeException class.
	/// </summary>
	public class PipeException : ApplicationException
	{
		/// <summary>
		/// PipeException constructor.
		/// </summary>
		/// <param name="strMessage">Message to display.</param>
        public PipeException(string strMessage) : base(strMessage)
		{
			// Source marks errors raised by the pipe connection.
			this.Source = "Pipe";
		}
	}
}
