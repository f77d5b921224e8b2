/*
 * Runs SQL on the device through the database's Pipe and builds a fresh native command for each
 * run. Execute and ExecuteQuery each call BuildCommand to make the native command from the current
 * text, flags and parameters. They then send it with SqlCmdExecute, check the device result and
 * free the native command. The first run returns a device command index, later runs pass that
 * index back so the device reuses its stored command, and Dispose asks the device to destroy it.
 */
using System;
using System.Runtime.InteropServices;

namespace Dallerex.DesktopSqlCe
{
	public class SqlCeCmd : IDisposable
	{
		public enum PersistCommand
		{
			No = 0,
			Yes = 1
		}
		public enum ReturnRowset
		{
			No = 0,
			Yes = 1
		}

		/// <summary>
		/// Native command from BuildCommand. It is non-zero from the build until the run frees it,
		/// or until Dispose if the run threw.
		/// </summary>
		IntPtr m_pSqlCmd = IntPtr.Zero;
		SqlCeDatabase m_db = null;
		string m_strCommand = "";

		/// <summary>
		/// Set when CommandText changes. For a command the device already stores, BuildCommand
		/// resends the text only while this is true, then clears it.
		/// </summary>
		bool m_bNewCommand = false;
		bool m_bPrepare = false;
		/// <summary>
		/// Device-side command index, -1 until a run returns one. ExecuteQuery takes it from the
		/// rowset and Execute takes it from RowsetGetInfo.
		/// </summary>
		int m_iIndex = -1;	// index

		int m_nRows = 0;

		SqlCeParameterCollection m_params = new SqlCeParameterCollection();

		public SqlCeCmd()
		{
		}

		public SqlCeCmd(SqlCeDatabase db)
		{
			m_db = db;
		}

		public SqlCeCmd(
			SqlCeDatabase db,
			string strCommand
			)
		{
			m_db = db;
			m_strCommand = strCommand;
			m_bNewCommand = true;
		}

		~SqlCeCmd()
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

		public void Prepare()
		{
			// Only recorded here. BuildCommand asks for preparation only while no device index
			// exists yet.
			m_bPrepare = true;
		}

		public string CommandText
		{
			get
			{
				return m_strCommand;
			}
			set
			{
				m_strCommand = value;
				m_bNewCommand = true;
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

		void BuildCommand(PersistCommand persist, ReturnRowset rowset)
		{
			// Frees a native command left by an earlier failed run before it is replaced.
			if (m_pSqlCmd != IntPtr.Zero)
			{
				SqlCeApi.SqlCmdDelete(m_pSqlCmd);
				m_pSqlCmd = IntPtr.Zero;
			}

			SQLCOMMAND  sqlCommand;
			sqlCommand.bImmediate =	(persist == PersistCommand.No);
			sqlCommand.bRowset = (rowset == ReturnRowset.Yes);
			// Preparation is requested on the first run only. For example, after Prepare() two
			// runs send bPrepare true and then false, because the second run has an index.
			sqlCommand.bPrepare = (m_iIndex == -1) ? m_bPrepare : false;
			sqlCommand.iIndex = m_iIndex;
			sqlCommand.bHasText = false;

			if (m_iIndex != -1)
			{
				// We have an index. So we're redoing this
				if (m_bNewCommand)
				{
					// Use a new command string
					m_pSqlCmd = SqlCeApi.SqlCmdNewText(ref sqlCommand, m_strCommand);
				}
				else
				{
					m_pSqlCmd = SqlCeApi.SqlCmdNew(ref sqlCommand);
				}
			}
			else
			{

				// With no stored command and empty text, the command is built without text.
				if (m_strCommand.Length == 0)
					m_pSqlCmd = SqlCeApi.SqlCmdNew(ref sqlCommand);
				else
					m_pSqlCmd = SqlCeApi.SqlCmdNewText(ref sqlCommand, m_strCommand);
			}

			m_bNewCommand = false;

			if (m_pSqlCmd == System.IntPtr.Zero)
				throw new OutOfMemoryException("Out of memory allocating SQL Command");

			byte[] p;
			foreach (SqlCeParameter param in m_params)
			{
				if (param.Value == null ||
					param.Value == System.DBNull.Value)
				{
					// A null or DBNull value is sent as a one-byte buffer with length 0 and status
					// IsNull, so the parameter keeps its slot but carries no data.
					p = new byte[1];
					SqlCeApi.SqlCmdAddParam(m_pSqlCmd, p, 0, Dallerex.Data.ColumnStatus.IsNull, param.Size);
				}
				else
				{
					p = param.GetBytes();
					SqlCeApi.SqlCmdAddParam(m_pSqlCmd, p, p.Length, Dallerex.Data.ColumnStatus.Ok, param.Size);
				}
			}
		}

		public SqlCeRowset ExecuteQuery()
		{
			IntPtr pNativeRowset = System.IntPtr.Zero;
			SqlCeRowset rowset = null;
			Pipe pipe = m_db.GetPipe();
			int nError = 0;
			
			if (! pipe.IsOpen)
				throw new PipeException("Pipe not open.");
			if (! m_db.IsOpen)
				throw new SqlCeException("Database not open.");

			BuildCommand(SqlCeCmd.PersistCommand.Yes, SqlCeCmd.ReturnRowset.Yes);
			
			pNativeRowset = SqlCeApi.SqlCmdExecute(
										pipe.PipePtr,
										m_pSqlCmd,
										ref nError
										);
			if (pNativeRowset == IntPtr.Zero)
			{
				switch (nError)
				{
				// These native failure codes map to their own exception types, and any other code
				// becomes an ApplicationException carrying the number.
				case 110:
					throw new PipeException("Error writing to Pipe");
				case 111:
					throw new PipeException("Error waiting for command.");
				case 900:
					throw new OutOfMemoryException("Out of memory executing command.");
				default:
					throw new ApplicationException("Error: " + nError);
				}
			}

			rowset = new SqlCeRowset(m_db, pNativeRowset);
			// Stored before the HResult check, so a failed query still keeps the device index for
			// Dispose to destroy.
			m_iIndex = rowset.InternalIndex;
			SqlCeApi.SqlCmdDelete(m_pSqlCmd);
			m_pSqlCmd = IntPtr.Zero;
			// A query reports no affected rows, so RecordsAffected reads zero after it.
			m_nRows = 0;
			// The device error is read before the rowset is disposed, which releases it.
			if (rowset.HResult < 0)
			{
				HResult hr = new HResult(rowset.HResult);
				SqlCeException exc = SqlCeException.FromDevice(hr, pipe);
				rowset.Dispose();
				throw exc;
			}
			return rowset;
		}


		public int Execute()
		{
			IntPtr pNativeRowset = System.IntPtr.Zero;
			Pipe pipe = m_db.GetPipe();
			int nError = 0;
			
			if (! pipe.IsOpen)
				throw new PipeException("Pipe not open.");
			if (! m_db.IsOpen)
				throw new SqlCeException("Database not open.");

			BuildCommand(
				SqlCeCmd.PersistCommand.Yes,
				SqlCeCmd.ReturnRowset.No);
			
			pNativeRowset = SqlCeApi.SqlCmdExecute(
										pipe.PipePtr,
										m_pSqlCmd,
										ref nError
										);
			if (pNativeRowset == IntPtr.Zero)
			{
				switch (nError)
				{
				case 110:
					throw new PipeException("Error writing to Pipe");
				case 111:
					throw new PipeException("Error waiting for command.");
				case 900:
					throw new OutOfMemoryException("Out of memory executing command.");
				default:
					throw new ApplicationException("Error: " + nError);
				}
			}
			
			int ret = SqlCeApi.RowsetGetResult(pNativeRowset);
			RowsetInfo info;
			// A negative result is a device HResult. Index and row count are read only after
			// success. Either way the native rowset is closed once it has been read.
			if (ret < 0)
			{
				HResult hr = new HResult(ret);
				SqlCeException exc = SqlCeException.FromDevice(hr, pipe);
				SqlCeApi.RowsetClose(pipe.PipePtr, pNativeRowset);
				throw exc;
			}
			SqlCeApi.RowsetGetInfo(pNativeRowset, out info);
			m_iIndex = info.iIndex;
			// The row count is read from the native rowset before the rowset is closed.
			m_nRows = SqlCeApi.GetRowCount(pNativeRowset);
			SqlCeApi.RowsetClose(pipe.PipePtr, pNativeRowset);
			SqlCeApi.SqlCmdDelete(m_pSqlCmd);
			m_pSqlCmd = IntPtr.Zero;

			return m_nRows;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// A native command left by a failed run is freed. Nothing is held on the device until
		/// an index exists. With a closed pipe the index is simply forgotten.
		/// </summary>
		void Dispose(bool bDisposing)
		{
			if (m_pSqlCmd != IntPtr.Zero)
			{
				SqlCeApi.SqlCmdDelete(m_pSqlCmd);
				m_pSqlCmd = IntPtr.Zero;
			}
			if (m_iIndex == -1)
				return;
			Pipe pipe = m_db.GetPipe();

			if (pipe.IsOpen)
				SqlCeApi.SqlCmdDestroy(pipe.PipePtr, m_iIndex);
			m_iIndex = -1;
		}
	}

	/// <summary>
	/// How SqlCeCmd asks the device to build a command.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
	internal struct SQLCOMMAND
	{
		public bool bImmediate;
		public bool bRowset;
		public bool bPrepare;
		public int iIndex;
		public bool bHasText;
	}
}
