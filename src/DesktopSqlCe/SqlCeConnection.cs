using System;
using System.Data;
using System.Data.Common;
using Dallerex.Data;

namespace Dallerex.DesktopSqlCe
{
    /// <summary>
    /// Spports the DbConnection interface
    /// </summary>
    public class SqlCeConnection: DbConnection
    {
        /// <summary>
        /// Connection string
        /// </summary>
        private string m_strConnection = "";

        /// <summary>
        /// IP address
        /// </summary>
        private string m_strIP = "";

        /// <summary>
        /// TCP/IP port
        /// </summary>
        private int m_nPort = 5691;

        /// <summary>
        /// Using RAPI?
        /// </summary>
        private bool m_bUseRapi = true;

        /// <summary>
        /// Local connection
        /// </summary>
        private bool m_bLocal = false;

        /// <summary>
        /// Is this connection a wrapper around a database object?
        /// </summary>
        private bool m_bIsWrapper = false;

        /// <summary>
        /// The pipe carries all traffic, and m_db works over it.
        /// </summary>
        private Pipe m_pipe = null;
        private SqlCeDatabase m_db = null;

        /// <summary>
        /// Create a connection
        /// </summary>
        public SqlCeConnection()
		{
			// A connection built here owns its pipe and database object and closes them on
			// Dispose.
			m_pipe = new Pipe();
			m_db = new SqlCeDatabase(m_pipe);
        }

        /// <summary>
        /// Create a connection
        /// </summary>
        /// <param name="strConnection">Connection string</param>
		public SqlCeConnection(string strConnection)
		{
			m_pipe = new Pipe();
			m_db = new SqlCeDatabase(m_pipe);
            m_strConnection = strConnection;
            ParseConnectionString();
        }

        /// <summary>
        /// Create a connection from a SqlCeDatabase object
        /// </summary>
        /// <param name="db">Database object to wrap</param>
        public SqlCeConnection(SqlCeDatabase db)
        {
            // A wrapper shares the database's pipe, and Dispose leaves both open.
            m_db = db;
            m_pipe = db.GetPipe();
            m_bIsWrapper = true;
        }

        /// <summary>
        /// Is this connection a wrapper around a SqlCeDatabase?
        /// </summary>
        public bool IsDatabaseWrapper
        {
            get
            {
                return m_bIsWrapper;
            }
        }

        /// <summary>
        /// Get the underlying data pipe
        /// </summary>
        /// <returns>The pipe object</returns>
        public Pipe Pipe
        {
            get
            {
                return m_pipe;
            }
        }

        /// <summary>
        /// The product license to be used
        /// </summary>
        public License License
        {
            set
            {
                m_pipe.License = value;
            }
        }

        /// <summary>
        /// Get the db object...not portable
        /// </summary>
        public SqlCeDatabase SqlCeDatabase
        {
            get
            {
                return m_db;
            }
        }

        /// <summary>
        /// Begin a database transaction
        /// </summary>
        /// <returns>The transaction</returns>
        public SqlCeTransaction BeginTransaction()
        {
            return new SqlCeTransaction(this);
        }

        /// <summary>
        /// Begin a database transaction
        /// </summary>
        /// <returns>The transaction</returns>
        public SqlCeTransaction BeginTransaction(IsolationLevel il)
        {
            // The isolation level is ignored; the result is the same as the overload without
            // arguments.
            return new SqlCeTransaction(this);
        }

        /// <summary>
        /// Is a connection method specified?
        /// </summary>
        public bool UsingRapi
        {
            get 
            {
                return m_bUseRapi;
            }
        }

        /// <summary>
        /// Database filename
        /// </summary>
        public string FileName
        {
            get
            {
                return m_db.FileName;
            }

            set
            {
                m_db.FileName = value;
            }
        }

        /// <summary>
        /// Password for the database
        /// </summary>
        public string Password
        {
            set
            {
                m_db.Password = value;
            }
        }

        /// <summary>
        /// Set the encrypted state for the database
        /// </summary>
        public bool Encrypted
        {
            set
            {
                m_db.Encrypted = value;
            }
        }

        /// <summary>
        /// Temp file directory
        /// </summary>
        public string TempPath
        {
            get
            {
                return m_db.TempPath;
            }

            set
            {
                m_db.TempPath = value;
            }
        }

        /// <summary>
        /// Parse the connection string
        /// </summary>
        private void ParseConnectionString()
        {
            // Tags are searched in the lowered copy, but Extract cuts values from m_strConnection
            // at the same offsets, so the case of paths and passwords is kept.
            string str = m_strConnection.ToLower();
            string strValue;

            strValue = Extract("data source", str);
            if (strValue.Length > 0)
                m_db.FileName = strValue;

            strValue = Extract("ssce:temp file directory", str);
            if (strValue.Length > 0)
                m_db.TempPath = strValue;

            // Extract matches a tag anywhere, so "password" would also hit "database password".
            // The longer tags are therefore tried first.
            strValue = Extract("ssce:database password", str);
            if (strValue.Length > 0)
                m_db.Password = strValue;
            else
			{
				strValue = Extract("database password", str);
				if (strValue.Length > 0)
					m_db.Password = strValue;
				else
				{
					strValue = Extract("password", str);
					if (strValue.Length > 0)
						m_db.Password = strValue;
				}
			}

            strValue = Extract("ssce:encrypt database", str);
            // The value is compared without case, so True and TRUE turn encryption on too.
            if (strValue.Length > 0)
                m_db.Encrypted = strValue.ToLower() == "true";

            // Giving an IP switches the connection from RAPI to a socket.
            strValue = Extract("dssce:ip", str);
            if (strValue.Length > 0)
            {
                m_strIP = strValue.Trim();
                m_bUseRapi = false;
            }

            strValue = Extract("dssce:port", str);
            if (strValue.Length > 0)
            {
                try
                {
                    // A port that does not parse falls back to the default 5691.
                    m_nPort = Convert.ToInt32(strValue.Trim());
                }
                catch
                {
                    m_nPort = 5691;
                }
            }

            strValue = Extract("dssce:local", str);
            if (strValue.Length > 0)
            {
                // Local also turns RAPI off, and Open tries local before the IP.
                m_bLocal = (strValue.ToLower() == "true");
                if (m_bLocal)
                    m_bUseRapi = false;
            }
        }

        /// <summary>
        /// Extract a value from the connection string
        /// </summary>
        private string Extract(string strTag, string strConn)
        {
            // The value runs from the first '=' after the tag to the next ';' or the end, then is
            // trimmed. For "Data Source=a.sdf; Password=x" and the tag "data source" it returns
            // "a.sdf". The result is empty when the tag or '=' is missing, and callers treat empty
            // as not set.
            string strResult = "";
            int iIndex = 0;

            iIndex = strConn.IndexOf(strTag);
            if (iIndex != -1)
            {
                int iIndex2 = strConn.IndexOf("=", iIndex);
                if (iIndex2 != -1)
                {
                    int iIndex3 = strConn.IndexOf(";", iIndex2 + 1);
                    if (iIndex3 == -1)
                        strResult = m_strConnection.Substring(iIndex2 + 1);
                    else
                        strResult = m_strConnection.Substring(iIndex2 + 1, iIndex3 - iIndex2 - 1);
                }        
            }

            return strResult.Trim();
        }

        /// <summary>
        /// Change active database
        /// </summary>
        /// <param name="strDatabaseName">New database name</param>
        public override void ChangeDatabase(string strDatabaseName)
        {
            m_db.FileName = strDatabaseName;  
        }

        /// <summary>
        /// Connection state
        /// </summary>
        public override ConnectionState State
        {
            get
            {
                if (m_db.IsOpen)
                    return ConnectionState.Open;
                else
                    return ConnectionState.Closed;
            }
        }

        /// <summary>
        /// Connection string
        /// </summary>
        public override string ConnectionString
        {
            get
            {
                return m_strConnection;
            }

            set
            {
                m_strConnection = value;
                ParseConnectionString();
            }
        }

        /// <summary>
        /// Create a command
        /// </summary>
        /// <returns>Command object</returns>
        public SqlCeCommand CreateCommand()
        {
            SqlCeCommand cmd = new SqlCeCommand();
            cmd.Connection = this;
            return cmd;
        }

        /// <summary>
        /// Open a connection
        /// </summary>
        public override void Open()
        {
            // An already open pipe is reused. The socket branch is reached only after an IP was
            // parsed, since only the IP and local tags clear m_bUseRapi.
            if (m_pipe.IsOpen == false)
            {
                if (m_bUseRapi)
                    m_pipe.OpenRAPI();
                else
                {
                    if (m_bLocal)
                        m_pipe.OpenLocal();
                    else
                        m_pipe.OpenSocket(System.Net.IPAddress.Parse(m_strIP), m_nPort);
                }
            }

            // If the database fails to open, the pipe stays open; Close still shuts it.
            if (m_db.Open() == false)
                throw (new InvalidOperationException("Cannot open database " + m_db.FileName));
           
        }

        /// <summary>
        /// Close the connection
        /// </summary>
		public override void Close()
		{
			if (m_pipe.IsOpen)
			{
                // The database is closed before the pipe it runs over.
                if (m_db.IsOpen)
				    m_db.Close();

                m_pipe.Close();
			}
		}

        /// <summary>
        /// Database
        /// </summary>
        public override string Database
        {
            get 
            {
                return m_db.FileName;
            }
        }

        /// <summary>
        /// Connection time out
        /// </summary>
        public override int ConnectionTimeout
        {
            get 
            { 
                // No timeout is kept, so 0 is always reported.
                return 0;
            }
        }

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected override void Dispose(bool bDisposing)
        {
            // A wrapper does not own the pipe or database, so it never closes them.
            if (m_bIsWrapper)
                return;

            // Dispose closes an open pipe, and the database on it if that is open too.
            if (m_pipe.IsOpen)
                Close();
        }
        #endregion

        #region IDbConnection explicit implementations

        protected override DbTransaction BeginDbTransaction(System.Data.IsolationLevel isolationLevel)
        {
            return BeginTransaction(isolationLevel);
        }

        protected override DbCommand CreateDbCommand()
        {
            SqlCeCommand cmd = new SqlCeCommand();
            cmd.Connection = this;
            return cmd;
        }

        /// <summary>
        /// Database file name
        /// </summary>
        public override string DataSource
        {
            get
            {
                return m_db.FileName;
            }
        }

        /// <summary>
        /// Database version
        /// </summary>
        public override string ServerVersion
        {
            get
            {
                // Only the major version number is reported.
                return m_db.MajorVersion.ToString();
            }
        }

        #endregion        
    }
}
