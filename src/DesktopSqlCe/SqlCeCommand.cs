namespace Dallerex.DesktopSqlCe
{
	using System;
	using System.Data;
	using System.Data.Common;

	/// <summary>
	/// Represents a command to execute against a SQL CE database.
	/// </summary>
	public class SqlCeCommand : DbCommand
	{
		// Objects for this command.
		private SqlCeConnection		m_conn				= null;
		private SqlCeTransaction	m_trans				= null;
		/// <summary>
		/// The wrapped command holds the text, database and parameters. It is disposed together
		/// with this command.
		/// </summary>
		private SqlCeCmd2			m_cmd				= new SqlCeCmd2();
		private SqlCeTable			m_table				= null;
		private bool				m_bDisposed			= false;

		// Command return and type.
		private CommandType			m_type				= CommandType.Text;

		/// <summary>
		/// An empty index name is passed unchanged to the table open call for TableDirect commands.
		/// </summary>
		private string				m_strIndex			= "";
		private CommandReturns		m_return			= CommandReturns.Data;


		/// <summary>
		/// Default constructor.
		/// </summary>
		public SqlCeCommand()
		{

		}


		/// <summary>
		/// A constructor.
		/// </summary>
		/// <param name="strCommand">The command text.</param>
		public SqlCeCommand(string strCommand)
		{
			m_cmd.CommandText = strCommand;
		}

		
		/// <summary>
		/// A constructor.
		/// </summary>
		/// <param name="strCommand">The command text.</param>
		/// <param name="conn">The connection to use.</param>
		public SqlCeCommand(string strCommand, SqlCeConnection conn)
		{

			m_cmd.CommandText = strCommand;
			// conn must not be null; the database is read from it immediately.
			m_cmd.Database    = conn.SqlCeDatabase;
			m_conn = conn;

		}

		/// <summary>
		/// Destructor.
		/// </summary>
		~SqlCeCommand()
		{
			Dispose(false);
		}


		/// <summary>
		/// Gets access to the parameters collection.
		/// </summary>
		public SqlCeParameterCollection Parameters
		{
			get 
			{ 
				return m_cmd.Parameters;
			}
		}


		/// <summary>
		/// Gets or sets the index name to use when mulitiple indexes are defined for
		/// a table.
		/// </summary>
		public string IndexName
		{
			get
			{
				return m_strIndex;
			}
			set
			{
				m_strIndex = value;
			}
		}


		/// <summary>
		/// Gets or sets the return type of the command.
		/// </summary>
		public CommandReturns Returns
		{
			get
			{
				return m_return;
			}
			set
			{
				m_return = value;
			}
		}


		/// <summary>
		/// Cancels execution of a command.
		/// </summary>
		public override void Cancel()
		{

		}


		/// <summary>
		/// Creates a prepared (or compiled) version of the command on the data source.
		/// </summary>
		public override void Prepare()
		{
			m_cmd.Prepare();
		}


		/// <summary>
		/// CommandType property.
		/// </summary>
		public override System.Data.CommandType CommandType
		{
			get
			{
				return m_type;
			}
			set
			{
				m_type = value;
			}
		}


		/// <summary>
		/// Creates a new instance of an SqlCeDataReader using the string
		/// assigned to CommandText and with behaviour described by the
		/// CommandBehavior.
		/// </summary>
		/// <param name="behavior">An instance of CommandBehaviour.</param>
		public new SqlCeDataReader ExecuteReader(CommandBehavior behavior)
		{
			SqlCeRowset rowset;
		
			switch(m_type)
			{
				case CommandType.Text:
					rowset = m_cmd.ExecuteQuery();
					break;

				case CommandType.TableDirect:
					// For TableDirect, CommandText is the table name and a connection must already
					// be set. The table object is replaced on every call.
					m_table = new SqlCeTable(m_conn.SqlCeDatabase, m_cmd.CommandText);
					rowset = m_table.Open(m_strIndex);
					break;

				default:
					throw new InvalidOperationException("Invalid command type: " + m_type);
			}
			

			return new SqlCeDataReader(rowset);
		}

		/// <summary>
		/// Creates a new instance of SqlCeDataReader.
		/// </summary>
		public new SqlCeDataReader ExecuteReader()
		{
			return ExecuteReader(CommandBehavior.Default);			
		}
			
		
		/// <summary>
		/// Executes a query an returns the first column of the first row in the rowset
		/// returned by the query.  Additional columns or rows are ignored.
		/// </summary>
		/// <returns>The first column of the first row in the rowset.</returns>
		public override object ExecuteScalar()
		{
			SqlCeRowset rowset = m_cmd.ExecuteQuery();
			object value = null;

			// A negative HRESULT is a failure and is thrown before any row is read, once the
			// rowset is disposed.
			if (rowset.HResult < 0) 
			{
				HResult hr = new HResult(rowset.HResult);
				rowset.Dispose();
				throw new InvalidOperationException(hr.ToString());
			}

			// An empty result gives null, not DBNull. The rowset is closed and disposed either
			// way.
			if (rowset.MoveFirst())
				value = rowset.GetObject(1); //the column must be 1 based

			rowset.Close();
			rowset.Dispose();
			return value;

		}

		/// <summary>
		/// Executes the command that was assigned to the CommandText
		/// </summary>
		public override int ExecuteNonQuery()
		{
			if (m_type == CommandType.Text)
			{
				// Only Text commands can run here; TableDirect throws.
				return m_cmd.Execute();
			}
			else
				throw new InvalidOperationException("Wrong command type.");
		}

		/// <summary>
		/// CommandTimeout property.
		/// </summary>
		public override int CommandTimeout
		{
			get
			{
				// The value is always 0, and assignments are ignored.
				return 0;
			}
			set
			{
				// Do nothing, we don't implement it.
			}
		}


		/// <summary>
		/// Creates and returns an SqlCeParameter object.
		/// </summary>
		public new SqlCeParameter CreateParameter()
		{
			return new SqlCeParameter();
		}


		/// <summary>
		/// Connection property accessed by internal members.
		/// </summary>
		public new SqlCeConnection Connection
		{
			get
			{
				return m_conn;
			}
			set
			{
				// A null connection is stored first and then throws NullReferenceException when
				// its database is read.
				m_conn	  = value;
				// Update the database pointer.
				m_cmd.Database = value.SqlCeDatabase;
			}
		}


		/// <summary>
		/// Required to support the IDataAdapter interface.
		/// </summary>
		public override System.Data.UpdateRowSource UpdatedRowSource
		{
			get
			{
				return System.Data.UpdateRowSource.None;
			}
			set
			{
				// do nothing
			}
		}


		/// <summary>
		/// CommandText property.
		/// </summary>
		public override string CommandText
		{
			get
			{
				return m_cmd.CommandText;
			}
			set
			{
				m_cmd.CommandText = value;
			}
		}


		/// <summary>
		/// Transaction property.
		/// </summary>
		public new IDbTransaction Transaction
		{
			get
			{
				return m_trans;
			}
			set
			{
				// Values that are not SqlCeTransaction silently become null here. The
				// DbTransaction setter instead throws for them.
				m_trans = value as SqlCeTransaction;
			}
		}
	
		
		/// <summary>
		/// Frees unmanaged and managed memory and resources.
		/// </summary>
		new public void Dispose()		
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		
		
		/// <summary>
		/// Frees unmanaged and managed memory and resources.
		/// </summary>
		protected override void Dispose(bool bDisposing)
		{
			// Has the object already been disposed?
			if(m_bDisposed)
				return;

			// The wrapped command is disposed once; the flag makes later calls return immediately.
			m_cmd.Dispose();

			m_bDisposed = true;

			base.Dispose(bDisposing);
		}
	
		
		/// <summary>
		/// Required to support IDbCommand - do not use!
		/// </summary>
		protected override DbParameter CreateDbParameter()
		{
			return new SqlCeParameter();
		}


		/// <summary>
		/// Required to support IDbCommand - Connection property.
		/// </summary>
		protected override DbConnection DbConnection
		{
			get
			{
				return m_conn;
			}
			set
			{
				// Assigning through the base DbCommand.Connection always throws, so the typed
				// Connection property is the only way to set a connection.
				throw new Exception("The method or operation is not implemented.");
			}
		}


		/// <summary>
		/// Required to support IDbCommand - Parameters property.
		/// </summary>
		protected override DbParameterCollection DbParameterCollection
		{
			get
			{
				return m_cmd.Parameters;
			}
		}


		/// <summary>
		/// Required to support IDbCommand - Transaction property.
		/// </summary>
		protected override DbTransaction DbTransaction
		{
			get
			{
				return m_trans;
			}
			set
			{
				// A null assignment is ignored and the previous transaction is kept.
				if (value != null)
				{
					if (value is SqlCeTransaction)
						m_trans = value as SqlCeTransaction;
					else
						throw new ArgumentException("Value is not an SqlCeTransaction object.");
				}
			}
		}

		/// <summary>
		/// Required to support IDbCommand - DesignTimeVisible
		/// property.
		/// </summary>
		public override bool DesignTimeVisible
		{
			get { return false; }
			set { throw new NotSupportedException();}
		}

		/// <summary>
		/// Required to support IDbCommand.
		/// </summary>
		protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
		{
			// Base ExecuteReader calls go through the typed reader path.
			return this.ExecuteReader(behavior);
		}
	}

	public enum CommandReturns
	{
		Data
	}
}
