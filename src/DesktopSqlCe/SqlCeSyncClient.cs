/*
 * Reads and writes the sync client GUID on the device through the pipe. The last value read or
 * written is kept in a field, and the pipe must be open in either direction.
 */
using System;
using System.Runtime.InteropServices;

namespace Dallerex.DesktopSqlCe
{
    public class SqlCeSyncClient
    {
        private Guid m_guid;
        private Pipe m_pipe = null;

        public SqlCeSyncClient(Pipe pipe)
        {
            m_pipe = pipe;
        }

        /// <summary>
        /// Does the client have a GUID? False if GUID is all zeros
        /// </summary>
        public bool HasGuid
        {
            get
            {
                if (m_pipe.IsOpen == false)
                    throw new PipeException("Pipe not open when getting sync client GUID");

                // Each call asks the device again and refreshes m_guid; a nonzero result means a
                // GUID is present.
                return (SqlCeApi.SyncGetClientGuid(m_pipe.PipePtr, out m_guid) != 0);
            }
        }

        /// <summary>
        /// The GUID value
        /// </summary>
        public Guid Guid
        {
            get
            {
                // HasGuid both checks and reloads m_guid, so the value returned is the one just
                // read.
                if (HasGuid == false)
                    throw new InvalidOperationException("Sync client has no GUID");
  
                return m_guid;
            }

            set
            {
                if (m_pipe.IsOpen == false)
                    throw new PipeException("Pipe not open when setting sync client GUID");

                // Stored first because the field itself is passed by reference to the API.
                m_guid = value;
                SqlCeApi.SyncSetClientGuid(m_pipe.PipePtr, ref m_guid);
            }
        }

    }
}
