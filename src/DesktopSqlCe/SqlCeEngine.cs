namespace Dallerex.DesktopSqlCe
{
    /// <summary>
    /// Database maintenance operations.
    /// </summary>
    public class SqlCeEngine
    {
        /// <summary>
        /// Each repair blocks until one reply arrives.
        /// </summary>
        private Pipe m_pipe;

        /// <summary>
        /// Create an engine object
        /// </summary>
        /// <param name="pipe">pipe to use</param>
        public SqlCeEngine(Pipe pipe)
		{
            m_pipe = pipe;
		}

        /// <summary>
        /// Repair a database
        /// </summary>
        /// <param name="strSource">Database to repair</param>
        /// <param name="strDest">Destination</param>
        /// <param name="nRepair">Repair options</param>
        public void Repair(string strSource, string strDest, SqlCeRepairOption nRepair)
        { 
            // A zero result, or no reply to wait for, is reported as a timeout. After that, reply
            // code 31 carries an error, 10 means success and any other code throws.
            if (SqlCeApi.RepairDatabase3(m_pipe.PipePtr, strSource, strDest, (int)nRepair) != 0)
            {
                if (m_pipe.WaitForAny())
                {
                    PipeMessage msg = m_pipe.GetMessage();
                    if (msg.CommandCode == CommandCode.OleDbError)
                    {
                        SqlCeException exc = new SqlCeException(msg);
                        throw exc;
                    }
                    else
                    {
                        if (msg.CommandCode != CommandCode.Ok)
                        {
                            string strError = "Unexpected reply from device: " + msg.Code.ToString();
                            throw new PipeException(strError);   
                        }
                    }
                }
                else
                    throw new PipeException("Timeout waiting for server reply.");
            }
            else
            {
                throw new PipeException("Timeout waiting for server reply.");
            }
        }

        /// <summary>
        /// Repair a database
        /// </summary>
        /// <param name="strSource">Database to repair</param>
        /// <param name="strDest">Destination</param>
        /// <param name="nRepair">Repair options</param>
        /// <param name="version">Database version</param>
        public void Repair(string strSource, string strDest, SqlCeRepairOption nRepair, SqlCeVersion version)
        {
            // Same reply handling as the overload above, with the database version passed to the
            // request.
            if (SqlCeApi.RepairDatabase(m_pipe.PipePtr, strSource, strDest, (int)nRepair, (int)version) != 0)
            {
                if (m_pipe.WaitForAny())
                {
                    PipeMessage msg = m_pipe.GetMessage();
                    if (msg.CommandCode == CommandCode.OleDbError)
                    {
                        SqlCeException exc = new SqlCeException(msg);
                        throw exc;
                    }
                    else
                    {
                        if (msg.CommandCode != CommandCode.Ok)
                        {
                            string strError = "Unexpected reply from device: " + msg.Code.ToString();
                            throw new PipeException(strError);
                        }
                    }
                }
                else
                    throw new PipeException("Timeout waiting for server reply.");
            }
            else
            {
                throw new PipeException("Timeout waiting for server reply.");
            }
        }
    }

    /// <summary>
    /// Repair options, as numbered by the device.
    /// </summary>
    public enum SqlCeRepairOption
    {
    }
}
