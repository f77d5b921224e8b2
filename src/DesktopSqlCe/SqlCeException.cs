using System;
using Dallerex.Data;

namespace Dallerex.DesktopSqlCe
{
	/// <summary>
	/// Exception thrown by the <see cref="SqlCeEngine"/> class.
	/// </summary>
	/// <remarks>
	/// This class is also used by the <see cref="SqlCeTableAdapter"/> as
	/// a reason for <see cref="SqlCeTableAdapter.ReportError"/> if that 
	/// property is not <see cref="SqlCeReportError.Sync"/>.
	/// </remarks>
	public class SqlCeException : DbException
	{
		private string m_strMessage = "";
		private string m_strSource = "";
		private int m_hr = 0;
		private int m_nNative = 0;

		/// <summary>
		/// The first entry in errors supplies Source, HResult and the native error; an empty
		/// collection leaves them at "" and 0.
		/// </summary>
		internal SqlCeException(string strMessage,
			SqlCeErrorCollection errors) :	base(strMessage)
		{
			m_errors = errors;
			m_strMessage = strMessage;
	
			if (errors.Count > 0)
			{
				m_strSource = errors[0].Source;
				m_hr = errors[0].HResult;
				m_nNative = errors[0].NativeError;
			}

		}

		public SqlCeException(Pipe pipe)
		{	
			BuildFromCommand(pipe);
		}

		public SqlCeException(PipeMessage msg)
		{
			// A message with code 31 has no leading HResult or text. Its body goes straight to the
			// error list read by Build.
			if (msg.CommandCode != CommandCode.OleDbError)
			{
				m_hr = msg.ReadInt32();
				m_strMessage = msg.ReadString();
			}

			Build(msg);
		}

		public SqlCeException(Pipe pipe, string strMessage)
			: base(strMessage)
		{
			m_strMessage = strMessage;
			BuildFromCommand(pipe);
		}

		public SqlCeException(string strMessage) : base(strMessage)
		{
			m_strMessage = strMessage;
		}

		public SqlCeException(HResult hrValue) : base(hrValue.ToString())
		{
			m_hr = (int) hrValue.Value;
			m_strMessage = hrValue.ToString();
		}

#region Properties

		public int HResult { get { return m_hr; } }

		/// <summary>
		/// The error message of this exception.
		/// </summary>
		public override string Message { get { return m_strMessage; } }

		/// <summary>
		/// The native error number returned by the SQL Server CE provider.
		/// </summary>
		public int NativeError
		{
			get
			{
				if (m_errors.Count > 0)
					return m_errors[0].NativeError;

				return 0;
			}
		}

		/// <summary>
		/// The source of the error.
		/// </summary>
		public override string Source { get { return m_strSource; } }

#endregion

		/// <summary>
		/// Create an SqlCeException from the active error on the device.
		/// </summary>
		/// <param name="pipe"></param>
		/// <returns></returns>
		public static SqlCeException FromDevice(Pipe pipe)
		{
			// Asks the device for its current OLE DB error. If no reply arrives, an exception
			// carrying only a message is returned rather than thrown.
			pipe.Write(CommandCode.GetOleDbError);

			if (!pipe.WaitFor(CommandCode.OleDbError))
				return new SqlCeException("No exception returned from server.");

			PipeMessage msg = pipe.GetMessage();
			SqlCeErrorCollection errors = new SqlCeErrorCollection(msg);

			if (errors.Count > 0)
				return new SqlCeException(errors[0].Message, errors);
			
			// Fallback order: the device's error list first, then an error queued on the pipe,
			// then "Unknown error."
			if (pipe.ErrorCount > 0)
			{
				msg = pipe.GetError();
				return new SqlCeException(msg);
			}

			return new SqlCeException("Unknown error.");
		}

		/// <summary>
		/// Get a SqlCeException can can optionally include more information 
		/// from the device.
		/// </summary>
		/// <param name="hrValue"></param>
		/// <param name="pipe"></param>
		/// <returns></returns>
		public static SqlCeException FromDevice(HResult hrValue, Pipe pipe)
		{
			pipe.Write(CommandCode.GetOleDbError);

			if (!pipe.WaitFor(CommandCode.OleDbError))
				return new SqlCeException("No exception returned from server.");

			PipeMessage msg = pipe.GetMessage();
			SqlCeErrorCollection errors = new SqlCeErrorCollection(msg);

			if (errors.Count > 0)
				return new SqlCeException(errors[0].Message, errors);
			
			// With no device error entries, the caller's HResult supplies both the code and the
			// message.
			return new SqlCeException(hrValue);
		}

		/// <summary>
		/// Wire layout per error: HResult, native error, message, source, three ints, then three
		/// strings. An empty message adds nothing. Only the first error sets this exception's own
		/// code, native error, message and source.
		/// </summary>
		internal void Build(PipeMessage msg)
		{
			if (msg.Length <= 0)
				return;

			int nErrors = msg.ReadInt32();

			for (int e = 0; e < nErrors; e++)
			{
				int hr;
				int nNative;
				string strMessage;
				string strSource;
				int[] arrSpecific;
				string[] arrParams;

				arrSpecific = new int[3];
				arrParams = new string[3] { "", "", "" };

				hr = msg.ReadInt32();
				nNative = msg.ReadInt32();
				strMessage = msg.ReadString();
				strSource = msg.ReadString();
				
				arrSpecific[0] = msg.ReadInt32();
				arrSpecific[1] = msg.ReadInt32();
				arrSpecific[2] = msg.ReadInt32();

				arrParams[0] = msg.ReadString();
				arrParams[1] = msg.ReadString();
				arrParams[2] = msg.ReadString();

				SqlCeError error = new SqlCeError(hr, nNative, strMessage,
					strSource, arrSpecific, arrParams);
				
				m_errors.Add(error);

				if (e == 0)
				{
					m_hr = hr;
					m_nNative = nNative;
					m_strMessage = strMessage;
					m_strSource = strSource;
				}
			}

		}

		internal void BuildFromCommand(Pipe pipe)
		{
			pipe.Write(CommandCode.GetOleDbError);

			// With no reply, the exception keeps whatever message its constructor gave it.
			if (!pipe.WaitFor(CommandCode.OleDbError))
				return;

			PipeMessage msg = pipe.GetMessage();

			Build(msg);
		}

		/// <summary>
		/// Return the message of this exception.
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return m_strMessage;
		}

	}
}
