/*
 * Holds the data that Pipe exchanges with the device. PipeTimeoutEventArgs lets a PipeTimeout
 * handler cancel the wait or change its length. PipeMessage wraps a received code and its payload
 * behind a forward-only cursor. The Read methods consume the payload in order from the cursor.
 * They return zero or an empty string instead of throwing when too few bytes remain, and Reset
 * rewinds to the start.
 */
using System;
using System.ComponentModel;
using System.Text;
using Dallerex.Data;

namespace Dallerex.DesktopSqlCe
{
	public class PipeTimeoutEventArgs : CancelEventArgs
	{
		Pipe m_pipe;
		int m_nTimeout;

		internal PipeTimeoutEventArgs(Pipe pipe, int nTimeout)
		{
			m_pipe = pipe;
			m_nTimeout = nTimeout;
		}

		public int Timeout
		{
			get
			{
				return m_nTimeout;
			}
			set
			{
				// Pipe's timeout callback copies this value back to the native side unless Cancel
				// is set.
				m_nTimeout = value;
			}
		}

		public Pipe Pipe
		{
			get
			{
				return m_pipe;
			}
		}
	}

	public class PipeMessage
	{
		int m_nCode;
		byte[] m_data;
		int m_iIndex;

		public PipeMessage(int nCode, byte[] data)
		{
			m_nCode = nCode;
			m_data = data;
			m_iIndex = 0;
		}

		public int Code
		{
			get
			{
				return m_nCode;
			}
		}

		public CommandCode CommandCode
		{
			get
			{
				return (CommandCode)m_nCode;
			}
		}

		public int Length
		{
			get
			{
				return m_data.Length;
			}
		}

		public void Reset()
		{
			m_iIndex = 0;
		}

		public byte[] Data
		{
			get
			{
				return m_data;
			}
		}

		public int ReadInt32()
		{
			if (m_iIndex + 4 <= m_data.Length)
			{
				int i = BitConverter.ToInt32(m_data, m_iIndex);
				m_iIndex += 4;
				return i;
			}
			return 0;
		}

		public Int16 ReadInt16()
		{
			if (m_iIndex + 2 <= m_data.Length)
			{
				Int16 i = BitConverter.ToInt16(m_data, m_iIndex);
				m_iIndex += 2;
				return i;
			}
			return 0;
		}

		public byte ReadInt8()
		{
			if (m_iIndex + 1 <= m_data.Length)
			{
				byte retValue = m_data[m_iIndex];
				m_iIndex += 1;
				return retValue;
			}
			return 0;
		}

		public string ReadString()
		{
			// The prefix is a byte count, because it is passed to Encoding.Unicode.GetString as
			// the byte count: a prefix of 10 yields five UTF-16 characters, and trailing NULs are
			// then trimmed.
			int cch = ReadInt32();
			if (cch > 0)
			{
				string str = Encoding.Unicode.GetString(m_data, m_iIndex, cch);
				char[] szEndTrim = { '\0' };
				m_iIndex = SqlCeConvert.AddOffset(m_iIndex, cch);
				return str.TrimEnd(szEndTrim);
			}
			return "";
		}
	}
}
