/*
 * Runs SQL through a command object that the device creates and keeps by index. Text, preparation
 * and parameters are sent as separate pipe requests before each run. SetupExecution is the shared
 * path: it creates the device command on first use, resends the text only if it changed, prepares
 * if asked, then sends the parameters. Execute and ExecuteQuery throw on failure, while TryExecute
 * and TryExecuteQuery return -1 or null and store the error in Exception. GetParameterInfo asks
 * the device to describe the parameters of the current text and rebuilds Parameters from the
 * reply.
 */
using System;

namespace Dallerex.DesktopSqlCe
{
	public class SqlCeCmd2 : IDisposable
	{
		/// <summary>
		/// -1 until CreateCommand returns an index from the device; Dispose releases the index and
		/// resets this to -1.
		/// </summary>
		int m_iCommand = -1;	// Unmanaged command index
		SqlCeDatabase m_db = null;
		string m_strCmdText = "";
		int m_nRows = 0;
		SqlCeParameterCollection m_params = new SqlCeParameterCollection();
		/// <summary>
		/// True while text set here has not yet reached the device. SetCommandText sends the text
		/// only in that case.
		/// </summary>
		bool m_bNewCommand = false;
		/// <summary>
		/// A pending preparation request, cleared once PrepareCommand succeeds.
		/// </summary>
		bool m_bPrepare = false;
		/// <summary>
		/// The error from the last TryExecute or TryExecuteQuery, reset to null at the start of
		/// each.
		/// </summary>
		Exception m_exception = null;

		public SqlCeCmd2()
		{
		}

		public SqlCeCmd2(SqlCeDatabase db)
		{
			m_db = db;
		}

		public SqlCeCmd2(
			SqlCeDatabase db,
			string strCmdText
			)
		{
			m_db = db;
			m_strCmdText = strCmdText;
			m_bNewCommand = true;
		}

		~SqlCeCmd2()
		{
			Dispose(false);
		}

		public SqlCeParameterCollection Parameters
		{
			get
			{
				return m_params;
			}
		}

		public Exception Exception
		{
			get
			{
				return m_exception;
			}
		}

		public void Prepare()
		{
			// Without a device command yet, the request waits for SetupExecution; otherwise the
			// command is prepared at once over the pipe.
			if (m_iCommand < 0)
				m_bPrepare = true;
			else
				PrepareCommand();
		}

		public string CommandText
		{
			get
			{
				return m_strCmdText;
			}
			set
			{
				m_strCmdText = value;
				m_bNewCommand = true;
				// Once the device holds a command, the new text is sent right away. If sending
				// throws, the flag stays set and the next run resends the text.
				if (m_iCommand != -1)
				{
					SetCommandText(m_strCmdText);
					m_bNewCommand = false;
				}
			}
		}

		public SqlCeDatabase Database
		{
			get
			{
				return m_db;
			}
			set
			{
				m_db = value;
			}
		}

		public int RecordsAffected
		{
			get
			{
				return m_nRows;
			}
		}

		int CreateCommand()
		{
			Pipe pipe = m_db.GetPipe();
			int iCommand = SqlCeApi.SqlCeCmdCreate(pipe.PipePtr);
			// -100 and -101 become PipeExceptions, and any other value is returned as the command
			// index.
			switch (iCommand)
			{
			case -100:
				throw new PipeException("Failed to write to Pipe.");
			case -101:
				throw new PipeException("Time out waiting for reply from server.");
			}
			return iCommand;
		}

		void SetCommandText(string strCmdText)
		{
			if (m_iCommand < 0)
				throw new InvalidOperationException("Invalid command handle.");
			// Skips the round trip when the device already has this text. A return of 0 means
			// success, -1 is a device error read back over the pipe, and -100 or -101 is a pipe
			// failure.
			if (m_bNewCommand)
			{
				Pipe pipe = m_db.GetPipe();
				int ret = SqlCeApi.SqlCeCmdSetText(pipe.PipePtr, m_iCommand, strCmdText);
				switch (ret)
				{
				case 0:
					m_bNewCommand = false;
					break;
				case -1:
					throw SqlCeException.FromDevice(m_db.GetPipe());
				case -100:
					throw new PipeException("Failed to write to Pipe.");
				case -101:
					throw new PipeException("Time out waiting for reply from server.");
				}
			}
		}

		void SetCommandParameters()
		{
			// With no parameters, no request is sent at all.
			if (m_params.Count == 0)
				return;

			IntPtr pParams;
			Pipe pipe = m_db.GetPipe();

			if (m_iCommand < 0)
				throw new InvalidOperationException("Invalid command handle.");

			pParams = SqlCeApi.SqlCeParamListNew(m_iCommand);
			if (pParams == IntPtr.Zero)
				throw new OutOfMemoryException("Out of memory allocating unmanaged command parameter array.");

			for (int i = 0; i < m_params.Count; i++)
			{
				SqlCeParameter param = m_params[i];
				if (param.Value == null ||
					param.Value == System.DBNull.Value)
				{
					byte[] nothing = new byte[1];
					SqlCeApi.SqlCeParamListAdd(pParams,
						nothing, nothing.Length,
						Dallerex.Data.ColumnStatus.IsNull,
						param.Size
						);
				}
				else
				{
					byte [] b = param.GetBytes();
					// Long types send the actual byte count as the length, while other types send
					// the declared Size. For example, a 5-byte long value with Size 0 sends 5, and
					// a fixed type with Size 4 sends 4.
					int nLength = param.SqlCeColumnType.IsLong ? b.Length : param.Size;
					SqlCeApi.SqlCeParamListAdd(pParams,
						b, b.Length, Dallerex.Data.ColumnStatus.Ok, nLength);
				}
			}

			// The native list is deleted once it is sent, before any failure is thrown.
			int ret = SqlCeApi.SqlCeParamListSet(pipe.PipePtr, pParams);
			SqlCeApi.SqlCeParamListDelete(pParams);
			switch (ret)
			{
			case 0:
				break;
			case -1:
				throw SqlCeException.FromDevice(m_db.GetPipe());
			case -100:
				throw new PipeException("Failed to write to Pipe.");
			case -101:
				throw new PipeException("Time out waiting for reply from server.");
			}
		}

		void PrepareCommand()
		{
			Pipe pipe = m_db.GetPipe();
			if (m_iCommand < 0)
				throw new InvalidOperationException("Invalid command handle.");
			switch (SqlCeApi.SqlCeCmdPrepare(pipe.PipePtr, m_iCommand))
			{
			case 0:
				m_bPrepare = false;
				break;
			case -1:
				throw SqlCeException.FromDevice(m_db.GetPipe());
			case -100:
				throw new PipeException("Failed to write to Pipe.");
			case -101:
				throw new PipeException("Time out waiting for reply from server.");
			}
		}

		void SetupExecution()
		{
			// The command must exist first, because each later step throws
			// InvalidOperationException without a handle.
			if (m_iCommand == -1)
				m_iCommand = CreateCommand();
			SetCommandText(m_strCmdText);
			if (m_bPrepare)
				PrepareCommand();
			SetCommandParameters();
		}

		public SqlCeRowset TryExecuteQuery()
		{
			IntPtr pRowset = IntPtr.Zero;
			SqlCeRowset rowset = null;
			Pipe pipe = m_db.GetPipe();
			
			m_exception = null;

			if (!pipe.IsOpen)
			{
				m_exception = new PipeException("Pipe not open.");
				return null;
			}
			if (!m_db.IsOpen)
			{
				m_exception = new SqlCeException("Database not open.");
				return null;
			}

			// SetupExecution can still throw here; only the pipe and database checks above are
			// turned into Exception.
			SetupExecution();

			// Try to retrieve a result set
			pRowset = SqlCeApi.SqlCeCmdExecRowset(
										pipe.PipePtr,
										m_iCommand,
										1
										);
			// A zero pointer is treated as a failed allocation, whereas a device error comes back
			// as a negative HResult on the rowset.
			if (pRowset == IntPtr.Zero)
			{
				m_exception = new OutOfMemoryException("Failed to allocate the " +
					"unmanaged rowset object.");
				return null;
			}

			rowset = new SqlCeRowset(m_db, pRowset);
			m_nRows = 0;
			if (rowset.HResult < 0)
			{
				HResult hr = new HResult(rowset.HResult);
				m_exception = SqlCeException.FromDevice(hr, pipe);
				rowset.Dispose();
				return null;
			}
			return rowset;
		}

		public SqlCeRowset ExecuteQuery()
		{
			IntPtr pRowset = System.IntPtr.Zero;
			SqlCeRowset rowset = null;
			Pipe pipe = m_db.GetPipe();
			
			if (!pipe.IsOpen)
				throw new PipeException("Pipe not open.");
			if (!m_db.IsOpen)
				throw new SqlCeException("Database not open.");

			SetupExecution();

			// Try to retrieve a result set
			pRowset = SqlCeApi.SqlCeCmdExecRowset(
										pipe.PipePtr,
										m_iCommand,
										1
										);
			if (pRowset == IntPtr.Zero)
			{
				throw new OutOfMemoryException("Failed to allocate the " +
												"unmanaged rowset object.");
			}

			rowset = new SqlCeRowset(m_db, pRowset);
			m_nRows = 0;
			if (rowset.HResult < 0)
			{
				HResult hr = new HResult(rowset.HResult);
				SqlCeException exc = SqlCeException.FromDevice(hr, pipe);
				rowset.Dispose();
				throw exc;
			}
			return rowset;
		}

		public int TryExecute()
		{
			IntPtr pRowset = IntPtr.Zero;
			Pipe pipe = m_db.GetPipe();

			m_exception = null;
			
			if (!pipe.IsOpen)
			{
				m_exception = new PipeException("Pipe not open.");
				return -1;
			}
			if (!m_db.IsOpen)
			{
				m_exception = new SqlCeException("Database not open.");
				return -1;
			}

			SetupExecution();

			// SqlCeCmdExec writes the affected-row count into m_nRows, and a negative return is a
			// device HResult.
			int ret = SqlCeApi.SqlCeCmdExec(
						pipe.PipePtr,
						m_iCommand,
						ref m_nRows);
			if (ret < 0)
			{
				HResult hr = new HResult(ret);
				m_exception = SqlCeException.FromDevice(hr, pipe);
				return -1;
			}
			return m_nRows;
		}

		public int Execute()
		{
			IntPtr pRowset = IntPtr.Zero;
			Pipe pipe = m_db.GetPipe();
			
			if (!pipe.IsOpen)
				throw new PipeException("Pipe not open.");
			if (!m_db.IsOpen)
				throw new SqlCeException("Database not open.");

			SetupExecution();

			int ret = SqlCeApi.SqlCeCmdExec(
						pipe.PipePtr,
						m_iCommand,
						ref m_nRows);
			if (ret < 0)
			{
				HResult hr = new HResult(ret);
				throw SqlCeException.FromDevice(hr, pipe);
			}
			return m_nRows;
		}

		public int GetParameterInfo()
		{
			Pipe pipe = m_db.GetPipe();

			int count = 0;
			// Runs the full setup first, so the device has the current text and parameters before
			// it is asked to describe them.
			SetupExecution();
			
			if (SqlCeApi.SqlCeCmdGetParamInfo(pipe.PipePtr, m_iCommand) < 0)
				throw new PipeException("Failed to write to Pipe.");

			// A successful reply holds count records, each read in this order: five Int32 fields,
			// an Int16 type, precision and scale bytes, then a length-prefixed name.
			if (pipe.WaitFor(CommandCode.GetCommandParameterInfo))
			{
				PipeMessage message = pipe.GetMessage();
				count = message.ReadInt32();
				// Existing parameters are discarded only after a reply has arrived, so a failed
				// request leaves them in place.
				m_params.Clear();
				for (int i = 0; i < count; i++)
				{
					int flags = message.ReadInt32();
					int lcid = message.ReadInt32();
					int maxLength = message.ReadInt32();
					int ordinal = message.ReadInt32();
					int size = message.ReadInt32();
					short dataType = message.ReadInt16();
					byte precision = message.ReadInt8();
					byte scale = message.ReadInt8();
					string name = message.ReadString();

					// The flags are OLE DB column flags: bit 16 marks a fixed-length type and bit 128
					// a long one.
					bool fixedLength = ((flags & 16) != 0);
					bool isLong = ((flags & 128) != 0);

					// dataType is cast through ushort, so a negative Int16 keeps its unsigned
					// value; for example, -1 becomes 65535.
					SqlCeColumnType type = new SqlCeColumnType(
														(Dallerex.Data.OleDbType)(ushort)dataType,
														fixedLength,
														isLong);
					
					SqlCeParameter param = new SqlCeParameter(
						name,
						type,
						size);

					m_params.Add(param);
				}
			}
			else
			{
				// If it weren't a PE_Error, something weird would be going on.
				PipeMessage message = pipe.GetMessage();
				if (message.CommandCode == CommandCode.Fail)
					throw SqlCeException.FromDevice(pipe);
				
				throw new PipeException("Unexpected message on Pipe.");
			}
			
			return count;
		}

		protected void Dispose(bool bDisposing)
		{
			if (m_iCommand != -1)
			{
				Pipe pipe = m_db.GetPipe();
				// With a closed pipe, the index is dropped without a release call.
				if (pipe.IsOpen)
					SqlCeApi.SqlCeCmdRelease(pipe.PipePtr, m_iCommand);
				m_iCommand = -1;
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
