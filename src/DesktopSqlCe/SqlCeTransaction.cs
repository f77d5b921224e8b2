/*
 * Drives a device transaction over the Pipe. Construction writes BeginTransaction, Commit and
 * Rollback write their own codes, and each then waits for the next message and throws a device
 * exception if its code is Fail. A terminated flag set by Commit or Rollback stops Dispose(true)
 * from rolling back a second time.
 */
using System;
using System.Data;
using System.Data.Common;

namespace Dallerex.DesktopSqlCe
{
	public class SqlCeTransaction : DbTransaction
	{
		Pipe m_pipe = null;
		bool m_bTerminated = false;
		SqlCeConnection m_connection = null;

		internal SqlCeTransaction(SqlCeConnection conn)
			:base()
		{
			m_connection = conn;
			Construct(conn.Pipe);
		}

		internal SqlCeTransaction(SqlCeDatabase db)
		{
			// Built from a database alone, the transaction has no connection, so Connection and
			// DbConnection return null.
			Construct(db.GetPipe());
		}

		void Construct(Pipe pipe)
		{
			m_pipe = pipe;
			m_pipe.Write(CommandCode.BeginTransaction);
			HandleReturn();
			m_bTerminated = false;
		}

		void HandleReturn()
		{
			// Any reply counts as success unless its code is Fail, and no reply at all throws a
			// PipeException.
			if (m_pipe.WaitForAny())
			{
				PipeMessage message = m_pipe.GetMessage();
				if (message.CommandCode == CommandCode.Fail)
					throw SqlCeException.FromDevice(m_pipe);
			}
			else
				throw new PipeException("Timeout waiting for device.");
		}

		public override void Rollback()
		{
			m_pipe.Write(CommandCode.Rollback);
			HandleReturn();
			m_bTerminated = true;
		}

		public override void Commit()
		{
			m_pipe.Write(CommandCode.Commit);
			HandleReturn();
			m_bTerminated = true;
		}

		public IDbConnection Connection
		{
			get
			{
				return m_connection;
			}
		}

		public override IsolationLevel IsolationLevel
		{
			get
			{
				return IsolationLevel.ReadCommitted;
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected override void Dispose(bool bDisposing)
		{
			if (bDisposing == true)
			{
				if (! m_bTerminated)
					Rollback();
			}
		}

		protected override DbConnection DbConnection
		{
			get
			{
				return m_connection;
			}
		}
	}
}
