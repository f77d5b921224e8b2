using System;
using System.Data;
using System.Data.Common;
using System.Text;

namespace Dallerex.DesktopSqlCe
{
	/// <summary>
	/// SqlCeTable class.  Represents an SQL CE database table.
	/// </summary>
	public class SqlCeTable : Data.DbTable
	{
		#region Member variables
		/// <summary>
		/// Record sizes in the schema reply used to step through columns, indexes and foreign keys;
		/// they must match the layout that the device sends.
		/// </summary>
		const int						RawColSize = 552;
		const int						RawIdxSize = 536;
		const int						RawFkySize = 1812;

		SqlCeDatabase					m_db;
		SqlCeColumnCollection			m_sqlCeColumns;
		SqlCeIndex						m_primaryKey;
		SqlCeIndexCollection			m_arrIndex;
		SqlCeIndexCollection			m_arrUnique;
		SqlCeForeignKeyCollection		m_arrForKey;
		int								m_nTag;
		SqlCeTableDroppedEventHandler	m_eventDropped = null;
		Exception						m_exception;

		#endregion Member variables

		#region Constructors

		/// <summary>
		/// Construct an SqlCeTable object.
		/// </summary>
		/// <param name="db">SqlCeDatabase object containing this table.</param>
		/// <param name="strName">Name of the table.</param>
		public SqlCeTable(SqlCeDatabase db, string strName) : base(strName)
		{
			m_db = db;
			// Wraps m_dbColumns from the base class, so the columns loaded here are the same list
			// that DbTable holds.
			m_sqlCeColumns = new SqlCeColumnCollection(m_dbColumns);
			m_arrIndex = new SqlCeIndexCollection();
			m_arrUnique = new SqlCeIndexCollection();
			m_arrForKey = new SqlCeForeignKeyCollection();
			m_nTag = 0;
		}

		/// <summary>
		/// Exception returned if the Try* methods fail.
		/// </summary>
		public Exception Exception
		{
			get { return m_exception; } 
		}

		/// <summary>
		/// Open a table for access.
		/// </summary>
		/// <param name="strIndex">Index to open on.</param>
		/// <returns>SqlCeRowset representing the open table.</returns>
		public SqlCeRowset Open(string strIndex)
		{
			Pipe	pipe = m_db.GetPipe();

			if (!pipe.IsOpen)
				throw new PipeException("Pipe not open.");

			if (!m_db.IsOpen)
				throw new InvalidOperationException("Database not open.");

			int		nResult = 0;
			IntPtr	ptrHandle = SqlCeApi.TableOpen(pipe.PipePtr, m_strName, strIndex, ref nResult);

			if (ptrHandle == IntPtr.Zero)
				throw SqlCeException.FromDevice(pipe);

			SqlCeRowset	rowset = new SqlCeRowset(m_db, ptrHandle);
			// The rowset is built before its HResult is checked; on failure it is disposed once
			// the device error is read, and not returned to the caller.
			if (rowset.HResult < 0)
			{
				SqlCeException exc = SqlCeException.FromDevice(pipe);
				rowset.Dispose();
				throw exc;
			}

			return rowset;
		}

		/// <summary>
		/// Open a table for access.
		/// </summary>
		/// <param name="strIndex">Index to open on.</param>
		/// <returns>SqlCeRowset representing the open table.  Null if an error occurred.</returns>
		public SqlCeRowset TryOpen(string strIndex)
		{
			Pipe	pipe = m_db.GetPipe();

			// Cleared on every try, so Exception always describes the latest TryOpen call.
			m_exception = null;
			if (!pipe.IsOpen) 
			{
				m_exception = new PipeException("Pipe not open.");
				return null;
			}
			if (!m_db.IsOpen) 
			{
				m_exception = new InvalidOperationException("Database not open.");
				return null;
			}

			int		nResult = 0;
			IntPtr	ptrHandle = SqlCeApi.TableOpen(pipe.PipePtr, m_strName, strIndex, ref nResult);

			if (ptrHandle == IntPtr.Zero)
			{
				m_exception = SqlCeException.FromDevice(pipe);
				return null;
			}

			SqlCeRowset	rowset = new SqlCeRowset(m_db, ptrHandle);
			if (rowset.HResult < 0)
			{
				m_exception = SqlCeException.FromDevice(pipe);
				rowset.Dispose();
				return null;
			}

			return rowset;
		}

		/// <summary>
		/// Open a table for access.
		/// </summary>
		/// <returns>SqlCeRowset representing the open table.</returns>
		public SqlCeRowset Open()
		{
			// Opens with an empty index name.
			return Open("");
		}

		/// <summary>
		/// Open a table for access.
		/// </summary>
		/// <returns>SqlCeRowset representing the open table.  Null if an error occurred.</returns>
		public SqlCeRowset TryOpen()
		{
			return TryOpen("");
		}

		/// <summary>
		/// Rename this table.
		/// </summary>
		/// <param name="strNewName">New name for this table.</param>
        public void Rename(string strNewName)
        {
			Pipe	pipe = m_db.GetPipe();
			if (!pipe.IsOpen)
				throw new PipeException("Pipe not open.");

			// The local name changes only after the device rename succeeds.
			if (!SqlCeApi.TableRename(pipe.PipePtr, m_strName, strNewName))
				throw SqlCeException.FromDevice(pipe);

			m_strName = strNewName;
		}
		#endregion Constructors

		#region Properties

		/// <summary>
		/// Tag property.  This property has no use within the library.
		/// </summary>
		/// <value>Gets and sets the Tag value.</value>
		public int Tag
		{
			get { return m_nTag; }
			set { m_nTag = value; }
		}

		/// <summary>
		/// Columns property.
		/// </summary>
		/// <value>Gets the Collection of columns.</value>
		public SqlCeColumnCollection Columns
		{
			get { return m_sqlCeColumns; }
		}


		/// <summary>
		/// Indexes property.
		/// </summary>
		/// <value>Gets a SqlCeIndexCollection of the non-unique indexes.</value>
        public SqlCeIndexCollection Indexes
        {
			get { return m_arrIndex; }
		}

		/// <summary>
		/// Unique constraints property.
		/// </summary>
		/// <value>Gets a SqlCeIndexCollection of unique constraints.</value>
		public SqlCeIndexCollection UniqueConstraints
		{
			get { return m_arrUnique; }
		}

		/// <summary>
		/// Foreign keys property.
		/// </summary>
		/// <value>Gets the collection of foreign keys.</value>
		public SqlCeForeignKeyCollection ForeignKeys
		{
			get { return m_arrForKey; }
		}


		/// <summary>
		/// Get the primary key property.
		/// </summary>
		/// <value>Gets a SqlCeIndex object representing the primary key.</value>
		public SqlCeIndex PrimaryKey
		{
			get { return m_primaryKey; }
		}

		/// <summary>
		/// Database containing this table.
		/// </summary>
		/// <value>Gets the SqlCeDatabase object for this table.</value>
		public SqlCeDatabase Database
		{
			get { return m_db; }
		}

		/// <summary>
		/// Raised if this table is dropped.
		/// </summary>
		public event SqlCeTableDroppedEventHandler Dropped
		{
			add { m_eventDropped += value; }
			remove { m_eventDropped -= value; }
		}

		/// <summary>
		/// Raise this object's Dropped event.
		/// </summary>
		public void OnDropped()
		{
			// Copying the delegate is not done, so a handler removed between the check and the
			// call can leave the field null.
			if (m_eventDropped != null)
				m_eventDropped(this, new EventArgs());
		}
		#endregion Properties

	

		#region Utility
		private void LoadColumns(byte[]data, int nColumns, int nOffset)
		{
			m_sqlCeColumns.Clear();
			for (int i = 0; i < nColumns; i++)
			{
				SqlCeColumn	col = new SqlCeColumn(data, nOffset + i * RawColSize);
				col.Table = this;

				m_sqlCeColumns.Add(col);
			}
		}

		private void LoadIndexes(byte[]data, int nIndexes, int nOffset)
		{
			char[]	chars = new char[] {'\0'};

			// Clear table index collections and primary key index.
			m_arrIndex.Clear();
			m_arrUnique.Clear();
			m_primaryKey = null;
			
			// Index collections and the primary key are cleared before this check, so a reload
			// with no indexes leaves them empty.
			if (nIndexes <= 0)
				return;

			// The device sends one record for each column of each index, so records with the same
			// name are merged into a single SqlCeIndex with several columns.
			for (int i = 0; i < nIndexes; i++)
			{
				// Structure index
				int		iStruct = nOffset + i * RawIdxSize;

				// Get index name
				string	strName = Encoding.Unicode.GetString(data, iStruct, 256);
				strName = strName.TrimEnd(chars);

				// Get or create index object
				SqlCeIndex	idx;
				// Index lookup also ignores the type flags of later records; only the first record
				// of a name decides whether it is unique, primary or plain.
				if (m_arrIndex.Contains(strName))
					idx = m_arrIndex[strName];
				else if (m_arrUnique.Contains(strName))
					idx = m_arrUnique[strName];
				else if ((m_primaryKey != null) && (m_primaryKey.Name == strName))
					idx = m_primaryKey;
				else
				{
					// New index
					idx = new SqlCeIndex(this, data, iStruct);

					// Add index to appropriate container
					if (idx.IsUniqueConstraint)
						m_arrUnique.Add(idx);
					else if (idx.IsPrimaryKey)
						m_primaryKey = idx;
					else
						m_arrIndex.Add(idx);
				}

				// Create index column
				SqlCeIndexColumn	idxCol = new SqlCeIndexColumn(idx, data, iStruct);
				idx.Columns.Add(idxCol);

				// Update column if it is a primary key
				if (idx.Primary)
					if (m_sqlCeColumns.Contains(idxCol.Name))
					{
						SqlCeColumn	c = m_sqlCeColumns[idxCol.Name];
						c.PrimaryKey = true;
					}
			}
		}

		private void LoadForeignKeys(byte[]data, int nCount, int nOffset)
		{
			char[]	chars = new char[] {'\0'};

			// As with indexes, there is one record per column pair, merged by foreign key name.
			m_arrForKey.Clear();
			if (nCount <= 0)
				return;

			for (int i = 0; i < nCount; i++)
			{
				// Points to foreign key structure
				int		iStruct = nOffset + i * RawFkySize;

				// OLEDB_FOREIGNKEY.wszName (foreign key name)
				string	strName = SqlCeConvert.GetString(data, iStruct, 256);

				SqlCeForeignKey	fk;
				if (m_arrForKey.Contains(strName))
					fk = m_arrForKey[strName];
				else
				{
					// Create new foreign key
					fk = new SqlCeForeignKey(this, data, iStruct);
					m_arrForKey.Add(fk);
				}

				// OLEDB_FOREIGNKEY.rgwszReferencedColumns[0] - PK name for the index column
				iStruct += 1290;
				strName = SqlCeConvert.GetString(data, iStruct, 256);

				// The referenced table's schema is loaded on demand the first time a key points to
				// it.
				if (fk.RefTable.Columns.Count == 0)
					fk.RefTable.LoadSchema();
				fk.PKColumns.Add(fk.RefTable.Columns[strName]);

				// OLEDB_FOREIGNKEY.rgwszColumns[0] - FK name for the index column
				iStruct += 2 + 256;		// Must be 1548
				strName = SqlCeConvert.GetString(data, iStruct, 256);
				// Relies on this table's columns already being loaded by LoadColumns.
				fk.FKColumns.Add(fk.Table.Columns[strName]);
			}
		}

		/// <summary>
		/// LoadSchema method of DbTable.
		/// </summary>
		/// <exception cref="SqlCeException">Thrown if schema load fails.</exception>
		/// <exception cref="PipeException">Thrown if pipe is not open.</exception>
		public override void LoadSchema()
		{
			// Get reference to pipe object
			Pipe	pipe = m_db.GetPipe();
			if (!pipe.IsOpen)
				throw new PipeException("Pipe not open.");

			// Call OLEDBCEDB API for SQLCE
			if (!SqlCeApi.GetTableSchemaInfo(pipe.PipePtr, m_strName))
				throw new ApplicationException("GetTableSchemaInfo failed.");
	
			// Wait for reply
			if (pipe.WaitFor(CommandCode.SchemaTableInfo))
			{
				// Pull out schema info block from pipe queue
				PipeMessage msg = pipe.GetMessage();

				// Contents of message
				int nColumns		= msg.ReadInt32();
				int nColumnsOffset	= msg.ReadInt32();
				int nIndexes		= msg.ReadInt32();
				int nIndexesOffset	= msg.ReadInt32();
				int nForeignKeys	= msg.ReadInt32();
				int nForeignKeysOffset = msg.ReadInt32();

				// Check validity of message
				if (msg.Length <= 6 * 4)
					throw new ApplicationException("Invalid SchemaTableInfo structure size.");

				// Load column information
				LoadColumns(msg.Data, nColumns, nColumnsOffset);
				LoadIndexes(msg.Data, nIndexes, nIndexesOffset);
				LoadForeignKeys(msg.Data, nForeignKeys, nForeignKeysOffset);
			}
		}
		#endregion Utility

		/// <summary>
		/// 'Create' command for this table.
		/// </summary>
		/// <value>Gets the DDL create command for this table.</value>
		public string CreateCommand
		{
			get
			{
				return NamedCreateCommand(m_strName);
			}
		}

		/// <summary>
		/// 'Drop' command for this table.
		/// </summary>
		/// <value>Gets the DDL drop command for this table.</value>
		public string DropCommand
		{
			get
			{
				System.Text.StringBuilder cmd = new System.Text.StringBuilder(1024);

				cmd.Append("DROP TABLE \"");
				cmd.Append(m_strName);
				cmd.Append("\"");

				return cmd.ToString();
			}
		}


		/// <summary>
		/// Builds CREATE TABLE under a given name, so the current table's columns can be copied to
		/// another table name. Indexes and constraints are not included.
		/// </summary>
		public string NamedCreateCommand(string strTableName)
		{
			System.Text.StringBuilder cmd = new System.Text.StringBuilder(16384);

			cmd.Append("CREATE TABLE \"");
			cmd.Append(strTableName);
			cmd.Append("\" (\r\n");

			for (int i = 0; i < m_sqlCeColumns.Count; i++)
			{
				SqlCeColumn	col = m_sqlCeColumns[i];
				if (i > 0)
					cmd.Append(",\r\n");

				cmd.Append("\"");
				cmd.Append(col.Name);
				cmd.Append("\" ");								// Col name
				cmd.Append(col.Type.SqlTypeName);					// Col type

				// NumArgs picks the form of the type: 1 gives TYPE(size), 2 gives
				// TYPE(precision,scale), and any other value adds no brackets. For example
				// NVARCHAR with size 50 gives NVARCHAR(50).
				switch (col.Type.NumArgs)
				{
					case 1:
						cmd.Append("(");						// TYPE(SIZE)
						cmd.Append(col.Size);
						cmd.Append(")");
						break;
					case 2:
						cmd.Append("(");						//  TYPE(PREC,SCALE)
						cmd.Append(col.Precision);
						cmd.Append(",");
						cmd.Append(col.Scale);
						cmd.Append(")");
						break;
				}
				cmd.Append(" ");								// (required space)

				// IDENTITY takes priority, so a default on an identity column is left out.
				if (col.Identity)
				{												// ColIdentity and optional settings
					cmd.Append("IDENTITY(");
					cmd.Append(col.Seed);
					cmd.Append(",");
					cmd.Append(col.Increment);
					cmd.Append(") ");
				}
				else if (col.Default.Length > 0)
				{												// ColDefault and optional settings
					cmd.Append("DEFAULT ");
					// The default text is copied without quoting, so it must already be valid SQL.
					cmd.Append(col.Default);
					cmd.Append(" ");
				}

				if (!col.IsNullable)							// ColNon-null setting
					cmd.Append("NOT NULL ");
			}

			cmd.Append(")");
			return cmd.ToString();
		}
			

		/// <summary>
		/// ToString function returns string representation of the table.
		/// </summary>
		/// <returns>String representation of the table.</returns>
		public override string ToString ()
		{
			return m_strName;
		}
	}

	public delegate void SqlCeTableDroppedEventHandler(object sender, System.EventArgs e);
}
