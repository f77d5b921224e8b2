using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Data;
using System.Collections.Generic;
using Dallerex.Data;

namespace Dallerex.DesktopSqlCe
{
    /// <summary>
    /// Represents a database on the connected device.
    /// </summary>
    public class SqlCeDatabase : DbDatabase, IDisposable
    {
        /// <summary>
        /// Represents the database tables.
        /// </summary>
        protected SqlCeTableCollection m_arrTables;
        /// <summary>
        /// Represents the server pipe.
        /// </summary>
        protected Pipe m_pipe = null;
        /// <summary>
        /// Represents the native database handle.
        /// </summary>
        protected IntPtr m_pDb = IntPtr.Zero;
        /// <summary>
        /// Represents the disposed state.
        /// </summary>
        protected bool m_bIsDisposed = false;
        /// <summary>
        /// Represents the server index of the open database.
        /// </summary>
        protected int m_iIndex = -1;
        /// <summary>
        /// Represents the Closed event handlers.
        /// </summary>
        protected SqlCeDatabaseClosedEventHandler m_closedEvent = null;
        /// <summary>
        /// Represents the TableCreated event handlers.
        /// </summary>
        protected SqlCeTableCreatedEventHandler m_newTableEvent = null;
        /// <summary>
        /// Represents the database properties.
        /// </summary>
        protected RSQL_DATABASE m_dbProps = new RSQL_DATABASE();

        /// <summary>
        /// Initializes a new instance of the SqlCeDatabase class.
        /// </summary>
        /// <param name="pipe">Server pipe.</param>
        public SqlCeDatabase(Pipe pipe)
        {
            // PropDefaults runs first, so the file-name overload can overwrite the empty default
            // name. Each instance creates its own native handle, which Dispose releases.
            PropDefaults();
            m_pipe = pipe;
            m_pDb = SqlCeApi.SqlCeDbNew();
            m_arrTables = new SqlCeTableCollection(m_dbTables);
        }
        /// <summary>
        /// Initializes a new instance of the SqlCeDatabase class.
        /// </summary>
        /// <param name="pipe">Server pipe.</param>
        /// <param name="strFileName">Database file name.</param>
        public SqlCeDatabase(Pipe pipe, string strFileName)
        {
            PropDefaults();
            m_pipe = pipe;
            m_dbProps.strFileName = strFileName;
            m_pDb = SqlCeApi.SqlCeDbNew();
            m_arrTables = new SqlCeTableCollection(m_dbTables);
        }
        /// <summary>
        /// Sets the default database properties.
        /// </summary>
        private void PropDefaults()
        {
            // These values reach the server only when Open or Create passes m_dbProps. Changing a
            // property while the database is open does not affect that open database.
            m_dbProps.nEncryptMode = 0;
            m_dbProps.nAutoShrink = 60;
            m_dbProps.nBufferMax = 640;
            m_dbProps.nCommitMode = 0;
            m_dbProps.nDatabaseMax = 128;
            m_dbProps.nFlushInterval = 10;
            m_dbProps.nLocale = 0;
            m_dbProps.nLockEscalation = 100;
            m_dbProps.nLockTimeout = 2000;
            m_dbProps.nTempFileMax = 128;
            m_dbProps.nVersion = 0;
            m_dbProps.nInitMode = 3;
            m_dbProps.strFileName = "";
            m_dbProps.strPassword = "";
            m_dbProps.strTempPath = "";
        }

        /// <summary>
        /// The finalizer runs only when Dispose was never called, because Dispose suppresses
        /// finalization.
        /// </summary>
        ~SqlCeDatabase()
        {
            Dispose(false);
        }

        /// <summary>
        /// Closes the database and releases the native handle.
        /// </summary>
        /// <param name="bDisposing">True when called from Dispose.</param>
        protected virtual void Dispose(bool bDisposing)
        {
            // This guard makes a second Dispose do nothing.
            if (m_bIsDisposed)
                return;
            // Close comes before the delete because Close queries and uses m_pDb. The finalizer
            // skips it: the pipe may be finalized already, and Closed must not fire there.
            if (bDisposing)
                Close();
            SqlCeApi.SqlCeDbDelete(m_pDb);
            m_pDb = IntPtr.Zero;
            m_bIsDisposed = true;
        }
        /// <summary>
        /// Opens the database.
        /// </summary>
        /// <returns>True if the database was opened.</returns>
        public bool Open()
        {
            // Any database this instance has open is closed first, and Closed is raised if that
            // succeeds. The same handle is then used for the new open.
            Close();
            if (SqlCeApi.SqlCeDbOpenEx(m_pipe.PipePtr, m_pDb, ref m_dbProps) != 0)
            {
                // The server index is kept so that Select can switch the pipe to this database
                // before later commands.
                m_iIndex = SqlCeApi.SqlCeDbGetIndex(m_pDb);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Creates the database.
        /// </summary>
        /// <param name="bOverwrite">Overwrite flag.</param>
        /// <returns>True if the database was created.</returns>
        public bool Create(bool bOverwrite)
        {
            Close();
            // As with Open, a nonzero native result means success, and only then is the server
            // index stored.
            if (SqlCeApi.SqlCeDbCreateEx(m_pipe.PipePtr, m_pDb, ref m_dbProps) != 0)
            {
                m_iIndex = SqlCeApi.SqlCeDbGetIndex(m_pDb);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Occurs when the database is closed.
        /// </summary>
        public event SqlCeDatabaseClosedEventHandler Closed
        {
            add { m_closedEvent += value; }
            remove { m_closedEvent -= value; }
        }
        /// <summary>
        /// Occurs when a table is created.
        /// </summary>
        public event SqlCeTableCreatedEventHandler TableCreated
        {
            add { m_newTableEvent += value; }
            remove { m_newTableEvent -= value; }
        }
        /// <summary>
        /// Handles the creation of a new table.
        /// </summary>
        /// <param name="strTableName">Name of the new table.</param>
        public void OnNewTable(string strTableName)
        {
            // The new table is added to Tables only when a TableCreated handler is attached. With
            // no subscribers the collection is left unchanged.
            if (m_newTableEvent != null)
            {
                SqlCeTable table = new SqlCeTable(this, strTableName);
                Tables.Add(table);
                m_newTableEvent(this, new SqlCeTableCreatedEventArgs(strTableName));
            }
        }
        /// <summary>
        /// Raises the Closed event.
        /// </summary>
        protected void OnClose()
        {
            if (m_closedEvent != null)
            {
                EventArgs e = new EventArgs();
                m_closedEvent(this, e);
            }
        }
        /// <summary>
        /// Closes the database.
        /// </summary>
        /// <returns>True if the database was closed.</returns>
        public bool Close()
        {
            if (IsOpen)
            {
                // The pipe is switched to this database's server index before the close is sent.
                Select();
                if (SqlCeApi.SqlCeDbClose(m_pipe.PipePtr, m_pDb) != 0)
                {
                    // With the index reset to -1, later Select calls return true without switching
                    // the pipe.
                    m_iIndex = -1;
                    OnClose();
                    return true;
                }
            }
            // False covers both a database that was not open and a close that failed.
            return false;
        }
        /// <summary>
        /// Gets a value indicating whether the database is open.
        /// </summary>
        public bool IsOpen
        {
            get { return SqlCeApi.SqlCeDbIsOpen(m_pDb) != 0; }
        }
        /// <summary>
        /// Gets or sets the database file name.
        /// </summary>
        public string FileName
        {
            get { return m_dbProps.strFileName; }
            set { m_dbProps.strFileName = value; }
        }
        /// <summary>
        /// Sets the database password.
        /// </summary>
        public string Password
        {
            // There is no getter. The password is only passed on through m_dbProps at Open or
            // Create.
            set { m_dbProps.strPassword = value; }
        }
        /// <summary>
        /// Gets or sets a value indicating whether the database is encrypted.
        /// </summary>
        public bool Encrypted
        {
            // Encrypted and EncryptionMode share one field. Setting Encrypted to true stores 1 and
            // replaces any mode set through EncryptionMode.
            get { return m_dbProps.nEncryptMode != 0; }
            set { m_dbProps.nEncryptMode = value ? 1 : 0; }
        }
        /// <summary>
        /// Gets or sets the encryption mode.
        /// </summary>
        public SqlCeEncryptionMode EncryptionMode
        {
            get { return (SqlCeEncryptionMode) m_dbProps.nEncryptMode; }
            set { m_dbProps.nEncryptMode = (int) value; }
        }
        /// <summary>
        /// Gets or sets the temporary file path.
        /// </summary>
        public string TempPath
        {
            get { return m_dbProps.strTempPath; }
            set { m_dbProps.strTempPath = value; }
        }
        /// <summary>
        /// Gets or sets the transaction commit mode.
        /// </summary>
        public SqlCeTransactionCommitMode CommitMode
        {
            get { return (SqlCeTransactionCommitMode) m_dbProps.nCommitMode; }
            set { m_dbProps.nCommitMode = (int) value; }
        }
        /// <summary>
        /// Gets or sets the database locale.
        /// </summary>
        public int Locale
        {
            get { return m_dbProps.nLocale; }
            set { m_dbProps.nLocale = value; }
        }
        /// <summary>
        /// Gets or sets the flush interval.
        /// </summary>
        public int FlushInterval
        {
            get { return m_dbProps.nFlushInterval; }
            set { m_dbProps.nFlushInterval = value; }
        }
        /// <summary>
        /// Gets or sets the lock timeout.
        /// </summary>
        public int LockTimeout
        {
            get { return m_dbProps.nLockTimeout; }
            set { m_dbProps.nLockTimeout = value; }
        }
        /// <summary>
        /// Gets or sets the lock escalation threshold.
        /// </summary>
        public int LockEscalation
        {
            get { return m_dbProps.nLockEscalation; }
            set { m_dbProps.nLockEscalation = value; }
        }
        /// <summary>
        /// Gets or sets the auto shrink threshold.
        /// </summary>
        public int AutoShrinkThreshold
        {
            get { return m_dbProps.nAutoShrink; }
            set { m_dbProps.nAutoShrink = value; }
        }
        /// <summary>
        /// Gets or sets the database initialization mode.
        /// </summary>
        public SqlCeDatabaseInitMode InitMode
        {
            get { return (SqlCeDatabaseInitMode) m_dbProps.nInitMode; }
            set { m_dbProps.nInitMode = (int) value; }
        }
        /// <summary>
        /// Gets or sets the maximum database size.
        /// </summary>
        public int MaximumSize
        {
            get { return m_dbProps.nDatabaseMax; }
            set { m_dbProps.nDatabaseMax = value; }
        }
        /// <summary>
        /// Gets or sets the maximum buffer size.
        /// </summary>
        public int MaximumBuffer
        {
            get { return m_dbProps.nBufferMax; }
            set { m_dbProps.nBufferMax = value; }
        }
        /// <summary>
        /// Gets the collection of tables in the database.
        /// </summary>
        public SqlCeTableCollection Tables
        {
            get { return m_arrTables; }
        }
        /// <summary>
        /// Selects the database and returns the server pipe.
        /// </summary>
        /// <returns>The server pipe.</returns>
        public Pipe GetPipe()
        {
            Select();
            return m_pipe;
        }
        /// <summary>
        /// Selects the database and returns the native pipe pointer.
        /// </summary>
        /// <returns>The native pipe pointer.</returns>
        internal IntPtr GetPipePtr()
        {
            // Unlike GetPipe, which ignores the result of Select, this throws when the switch
            // fails.
            if (!Select())
                throw new InvalidOperationException("Failed to select the database.");
            return m_pipe.PipePtr;
        }
        /// <summary>
        /// Gets the major version of the database.
        /// </summary>
        public int MajorVersion
        {
            // Shifting right by 8 drops the low byte. For example, a version value of 0x0401 gives
            // 4.
            get { return SqlCeApi.SqlCeDbGetVersion(m_pDb) >> 8; }
        }
        /// <summary>
        /// Gets or sets the database version.
        /// </summary>
        public SqlCeVersion Version
        {
            // The getter reads the open handle, while the setter only stores the value for the
            // next Open or Create. A value just set is therefore not what the getter returns.
            get { return (SqlCeVersion) SqlCeApi.SqlCeDbGetVersion(m_pDb); }
            set { m_dbProps.nVersion = (int) value; }
        }
        /// <summary>
        /// Gets the server index of the database.
        /// </summary>
        public int ServerIndex
        {
            get { return m_iIndex; }
        }
        /// <summary>
        /// Selects the database on the server.
        /// </summary>
        /// <returns>True if the database is selected.</returns>
        public bool Select()
        {
            // A database that is not open has index -1 and counts as selected without using the
            // pipe.
            if (m_iIndex == -1)
                return true;
            return m_pipe.SelectServer(m_iIndex);
        }
        /// <summary>
        /// Begins a new transaction.
        /// </summary>
        /// <returns>The new transaction.</returns>
        public SqlCeTransaction BeginTransaction()
        {
            return new SqlCeTransaction(this);
        }
        /// <summary>
        /// Gets the names of the database tables.
        /// </summary>
        /// <returns>Array of table names, or null if there are none.</returns>
        public string[] GetTableNames()
        {
            List<string> listNames = new List<string>();
            string[] arrNames = null;

            Select();
            m_pipe.Write(CommandCode.SchemaGetTables);
            if (m_pipe.WaitFor(CommandCode.SchemaTableList))
            {
                PipeMessage msg = m_pipe.GetMessage();
                char[] arrTrim = new char[] { '\0' };
                // The reply holds a 32-bit table count at offset 0, followed by 264-byte entries
                // from offset 8. Each entry starts with a 256-byte UTF-16 name padded with NULs.
                // For example, entry 2 starts at 8 + 2 * 264 = 536.
                int nTables = BitConverter.ToInt32(msg.Data, 0);
                for (int i = 0; i < nTables; i++)
                {
                    string strName = Encoding.Unicode.GetString(msg.Data, 8 + i * 264, 256);
                    listNames.Add(strName.TrimEnd(arrTrim));
                }
            }
            else
                throw new ApplicationException("Failed to receive the database schema.");

            // The result is null rather than an empty array when there are no tables.
            if (listNames.Count > 0)
                arrNames = listNames.ToArray();
            return arrNames;
        }
        /// <summary>
        /// Loads the table list from the database.
        /// </summary>
        public override void LoadSchema()
        {
            // The list is cleared first. If the reply does not arrive, it stays empty when the
            // exception is thrown.
            m_arrTables.Clear();
            Select();
            m_pipe.Write(CommandCode.SchemaGetTables);
            if (m_pipe.WaitFor(CommandCode.SchemaTableList))
            {
                PipeMessage msg = m_pipe.GetMessage();
                char[] arrTrim = new char[] { '\0' };
                int nTables = BitConverter.ToInt32(msg.Data, 0);
                for (int i = 0; i < nTables; i++)
                {
                    string strName = Encoding.Unicode.GetString(msg.Data, 8 + i * 264, 256);
                    m_arrTables.Add(new SqlCeTable(this, strName.TrimEnd(arrTrim)));
                }
            }
            else
                throw new ApplicationException("Failed to receive the database schema.");
        }
        /// <summary>
        /// Drops the constraints and indexes that involve a table.
        /// </summary>
        /// <param name="table">Table to disconnect.</param>
        public void DisconnectTable(SqlCeTable table)
        {
            // Drop order matters. Foreign keys that refer to this table go first, then its own
            // foreign keys, indexes and unique constraints, and the primary key last, since
            // referencing keys depend on it.
            SqlCeCmd cmd = new SqlCeCmd(this);
            try
            {
                // Drop the foreign keys of other tables that refer to this one
                foreach (SqlCeTable other in m_arrTables)
                {
                    if (other != table)
                    {
                        // Another table's schema is loaded if it has no columns yet, so its foreign
                        // keys can be checked.
                        if (other.Columns.Count == 0)
                            other.LoadSchema();
                        foreach (SqlCeForeignKey foreignKey in other.ForeignKeys)
                        {
                            if (foreignKey.RefTable == table)
                            {
                                cmd.CommandText = foreignKey.DropCommand;
                                cmd.Execute();
                            }
                        }
                    }
                }
                // Drop the table's own foreign keys
                foreach (SqlCeForeignKey foreignKey in table.ForeignKeys)
                {
                    cmd.CommandText = foreignKey.DropCommand;
                    cmd.Execute();
                }
                // Drop the indexes
                foreach (SqlCeIndex index in table.Indexes)
                {
                    cmd.CommandText = index.DropCommand;
                    cmd.Execute();
                }
                // Drop the unique constraints
                foreach (SqlCeIndex index in table.UniqueConstraints)
                {
                    cmd.CommandText = index.DropCommand;
                    cmd.Execute();
                }
                // Drop the primary key
                if (table.PrimaryKey != null)
                {
                    cmd.CommandText = table.PrimaryKey.DropCommand;
                    cmd.Execute();
                }
            }
            finally
            {
                cmd.Dispose();
            }
        }
        /// <summary>
        /// Recreates the constraints and indexes that involve a table.
        /// </summary>
        /// <param name="table">Table to reconnect.</param>
        public void ReconnectTable(SqlCeTable table)
        {
            // Creation runs in the reverse order of DisconnectTable. The primary key comes before
            // anything that refers to it. The table objects must still list the dropped
            // constraints when this runs.
            SqlCeCmd cmd = new SqlCeCmd(this);
            try
            {
                // Create the primary key
                if (table.PrimaryKey != null)
                {
                    cmd.CommandText = table.PrimaryKey.CreateCommand;
                    cmd.Execute();
                }
                // Create the indexes
                foreach (SqlCeIndex index in table.Indexes)
                {
                    cmd.CommandText = index.CreateCommand;
                    cmd.Execute();
                }
                // Create the unique constraints
                foreach (SqlCeIndex index in table.UniqueConstraints)
                {
                    cmd.CommandText = index.CreateCommand;
                    cmd.Execute();
                }
                // Create the foreign keys of other tables that refer to this one
                foreach (SqlCeTable other in m_arrTables)
                {
                    if (other != table)
                    {
                        // Unlike DisconnectTable, this does not load other tables' schemas. Only
                        // foreign keys already held by those table objects are recreated.
                        foreach (SqlCeForeignKey foreignKey in other.ForeignKeys)
                        {
                            if (foreignKey.RefTable == table)
                            {
                                cmd.CommandText = foreignKey.CreateCommand;
                                cmd.Execute();
                            }
                        }
                    }
                }
                // Create the table's own foreign keys
                foreach (SqlCeForeignKey foreignKey in table.ForeignKeys)
                {
                    cmd.CommandText = foreignKey.CreateCommand;
                    cmd.Execute();
                }
            }
            finally
            {
                cmd.Dispose();
            }
        }
        /// <summary>
        /// Starts tracking changes.
        /// </summary>
        /// <param name="nGeneration">Tracking generation.</param>
        /// <returns>True on success.</returns>
        public bool TrackChanges(int nGeneration)
        {
            return SqlCeApi.SqlCeDbTrack(m_pipe.PipePtr, m_pDb, nGeneration) != 0;
        }
        /// <summary>
        /// Starts tracking marked changes.
        /// </summary>
        /// <param name="nGeneration">Tracking generation.</param>
        /// <returns>True on success.</returns>
        public bool TrackMarkedChanges(int nGeneration)
        {
            return SqlCeApi.SqlCeDbTrackMarked(m_pipe.PipePtr, m_pDb, nGeneration) != 0;
        }
        /// <summary>
        /// Changes the seed and increment of an identity column.
        /// </summary>
        /// <param name="strTable">Table name.</param>
        /// <param name="strColumn">Column name.</param>
        /// <param name="nSeed">New seed.</param>
        /// <param name="nIncrement">New increment.</param>
        /// <returns>True on success.</returns>
        public bool AlterIdentity(string strTable, string strColumn, int nSeed, int nIncrement)
        {
            ALTERIDENTITY identity = new ALTERIDENTITY();
            identity.iIndex = -1;
            identity.nType = 0;
            identity.strTableName = strTable;
            identity.strColumnName = strColumn;
            identity.nSeed = nSeed;
            identity.nIncr = nIncrement;
            return SqlCeApi.TableSetIdentity(m_pipe.PipePtr, ref identity);
        }
        /// <summary>
        /// Releases the database.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Suppressing finalization keeps the finalizer from running Dispose a second time.
            GC.SuppressFinalize(this);
        }
    }

    public delegate void SqlCeDatabaseClosedEventHandler(object sender, EventArgs e);
    public delegate void SqlCeTableCreatedEventHandler(object sender, SqlCeTableCreatedEventArgs e);

    /// <summary>
    /// Database versions, as numbered by the device.
    /// </summary>
    public enum SqlCeVersion
    {
    }

    /// <summary>
    /// Encryption modes, as numbered by the device.
    /// </summary>
    public enum SqlCeEncryptionMode
    {
    }

    /// <summary>
    /// Transaction commit modes, as numbered by the device.
    /// </summary>
    public enum SqlCeTransactionCommitMode
    {
    }

    /// <summary>
    /// Database initialization modes, as numbered by the device.
    /// </summary>
    public enum SqlCeDatabaseInitMode
    {
    }

    /// <summary>
    /// The database properties passed to the device on Open and Create.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
    public struct RSQL_DATABASE
    {
        public string strFileName;
        public string strPassword;
        public string strTempPath;
        public int nEncryptMode;
        public int nAutoShrink;
        public int nBufferMax;
        public int nCommitMode;
        public int nDatabaseMax;
        public int nFlushInterval;
        public int nLocale;
        public int nLockEscalation;
        public int nLockTimeout;
        public int nTempFileMax;
        public int nVersion;
        public int nInitMode;
    }

    /// <summary>
    /// The new seed and increment of an identity column.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
    internal struct ALTERIDENTITY
    {
        public int iIndex;
        public int nType;
        public string strTableName;
        public string strColumnName;
        public int nSeed;
        public int nIncr;
    }
}
