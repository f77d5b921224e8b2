using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;

namespace Dallerex.DesktopSqlCe
{
    /// <summary>
    /// The SqlCeTableCopy object allows application developers to copy the
    /// contents of a database table from one database to another. Table
    /// contents can be copied in a multi-threaded or a single-threaded
    /// manner. When using multiple threads, the SqlCeTableCopyEventHandler
    /// can be called to raise an event when the operation completes. In
    /// addition, the event may be raised to provide indications of progress.
    /// </summary>
    public class SqlCeTableCopy
    {
        /// <summary>
        /// <para>Delegate declaration for the TableCopy Progress event.</para>
        /// </summary>
        private SqlCeTableCopyEventHandler m_progress;
        public event SqlCeTableCopyEventHandler Progress
        {
            // Both accessors lock the instance, so handlers can be added or removed from another
            // thread while a copy runs. The copy loop reads the delegate field once per message.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { m_progress = (SqlCeTableCopyEventHandler) Delegate.Combine(m_progress, value); }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { m_progress = (SqlCeTableCopyEventHandler) Delegate.Remove(m_progress, value); }
        }

        /// <summary>
        /// Represents a column map
        /// </summary>
        private SCHColumnMap[] m_arrMap = new SCHColumnMap[1024];
        /// <summary>
        /// Represents the data
        /// </summary>
        SCHTableTransfer m_xfer = new SCHTableTransfer();
        /// <summary>
        /// Represents the server pipe
        /// </summary>
        Pipe m_pipe = null;
        /// <summary>
        /// The error that ended a copy begun with BeginCopy
        /// </summary>
        Exception m_exception = null;

        public SqlCeTableCopy()
        {
            // nColumns is also the next free slot in m_arrMap, so MapColumn depends on it starting
            // at zero.
            m_xfer.nColumns = 0;
        }

        /// <summary>
        /// Gets or sets the source table name
        /// </summary>
        public string SourceName
        {
            get { return m_xfer.strTableSrc; }
            set { m_xfer.strTableSrc = value; }
        }
        /// <summary>
        /// Gets or sets the target table name
        /// </summary>
        public string TargetName
        {
            get { return m_xfer.strTableTgt; }
            set { m_xfer.strTableTgt = value; }
        }
        /// <summary>
        /// Gets the error that ended the last copy begun with BeginCopy, or null. It is set once
        /// the copy thread has caught it, just after the Error progress event.
        /// </summary>
        public Exception Exception
        {
            get { return m_exception; }
        }
        /// <summary>
        /// Adds a column map
        /// </summary>
        /// <param name="strColSrc">Source column name</param>
        /// <param name="strColTgt">Target column name</param>
        public void MapColumn(string strColSrc, string strColTgt)
        {
            int i = m_xfer.nColumns;
            // The limit equals the length of m_arrMap. Each call takes the next slot without
            // checking names, so mapping the same column twice stores two entries.
            if (i == 1024)
                throw new InvalidOperationException("Maximum number of column maps reached");
            m_arrMap[i].strColumnSrc = strColSrc;
            m_arrMap[i].strColumnTgt = strColTgt;
            // Both positions start at -1 before TableTransfer is given the map.
            m_arrMap[i].iColumnSrc = -1;
            m_arrMap[i].iColumnTgt = -1;
            m_xfer.nColumns++;
        }
        /// <summary>
        /// Begins a table copy operation
        /// </summary>
        /// <param name="pipe">Pipe to be used for the operation</param>
        public void BeginCopy(Pipe pipe)
        {
            // The thread is created first but started only after TableTransfer succeeds. On
            // failure the exception leaves it unstarted, and no Progress event is raised. An
            // error on the thread is kept in Exception, where the caller can read it.
            ThreadStart start = delegate
            {
                try { CopyThread(); }
                catch (Exception exc) { m_exception = exc; }
            };
            Thread thread = new Thread(start);
            m_pipe = pipe;
            m_exception = null;
            // Call transfer API to find out which columns map
            if (!SqlCeApi.TableTransfer(pipe.PipePtr, ref m_xfer, m_arrMap))
                throw new PipeException("TransferTable failed.");
            // Start copy thread
            thread.Name = "CopyTable";
            thread.Start();
        }
        /// <summary>
        /// Performs a single-threaded table copy operation
        /// </summary>
        /// <param name="pipe">Pipe to be used for the operation</param>
        public void Copy(Pipe pipe)
        {
            // This is the same setup as BeginCopy, but the response loop runs on the caller's
            // thread, so Copy returns only after an Ok or Fail message arrives.
            m_pipe = pipe;
            // Call transfer API to find out which columns map
            if (!SqlCeApi.TableTransfer(pipe.PipePtr, ref m_xfer, m_arrMap))
                throw new PipeException("TransferTable failed.");
            CopyThread();
        }
        /// <summary>
        /// Handles multi-threaded response from the server
        /// </summary>
        private void CopyThread()
        {
            // Only Ok and Fail end the loop. Progress keeps it running and other codes are
            // dropped. When no message is queued the loop checks again at once, without waiting.
            bool bLoop = true;
            while (bLoop)
            {
                if (m_pipe.MessageCount > 0)
                {
                    // Get the message
                    PipeMessage msg = m_pipe.GetMessage();
                    // Read once, so a handler removed meanwhile on another thread cannot null it.
                    SqlCeTableCopyEventHandler progress = m_progress;
                    // Check command
                    switch (msg.CommandCode)
                    {
                        case CommandCode.Ok:
                            bLoop = false;
                            // Handlers run on whichever thread runs this loop: the "CopyTable"
                            // thread for BeginCopy, or the caller's thread for Copy.
                            if (progress != null)
                                progress(this, new SqlCeTableCopyEventArgs(TableCopyStatus.Done));
                            break;
                        case CommandCode.Fail:
                            bLoop = false;
                            if (progress != null)
                                progress(this, new SqlCeTableCopyEventArgs(TableCopyStatus.Error));
                            // The Error event is raised before ThrowException, so subscribers hear
                            // of the failure even when no exception follows.
                            ThrowException();
                            break;
                        case CommandCode.Progress:
                            if (progress != null)
                                progress(this, new SqlCeTableCopyEventArgs(TableCopyStatus.Progress));
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// Throws an SqlCeException exception
        /// </summary>
        private void ThrowException()
        {
            // With no queued error this returns without throwing, and the copy simply ends after
            // the Error event.
            if (m_pipe.ErrorCount > 0)
            {
                PipeMessage msg = m_pipe.GetError();
                throw new SqlCeException(msg);
            }
        }
    }

    public delegate void SqlCeTableCopyEventHandler(object sender, SqlCeTableCopyEventArgs e);

    public enum TableCopyStatus
    {
        Done,
        Error,
        Progress
    }

    /// <summary>
    /// The tables of a copy; nColumns counts the column maps.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
    internal struct SCHTableTransfer
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=128)]
        public string strTableSrc;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=128)]
        public string strTableTgt;
        public int nColumns;
    }

    /// <summary>
    /// A column of a copy; the device fills in both positions.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
    internal struct SCHColumnMap
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=128)]
        public string strColumnSrc;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=128)]
        public string strColumnTgt;
        public int iColumnSrc;
        public int iColumnTgt;
    }
}
