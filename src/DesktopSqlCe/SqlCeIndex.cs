using System;
using System.Text;

namespace Dallerex.DesktopSqlCe
{
	/// <summary>
	/// SqlCeIndex class.
	/// </summary>
	public class SqlCeIndex
	{
		#region Member variables

			SqlCeTable				m_table;
			string					m_strName;
			bool					m_bUnique;
			bool					m_bPrimary;
			bool					m_bConstraint;
			SqlCeIndexColumnCollection	m_arrColumns = new SqlCeIndexColumnCollection();

		#endregion Member variables

		#region Constructors

		/// <summary>
		/// Create an SqlCeIndex object from binary data.
		/// </summary>
		/// <param name="table">Table object.</param>
		/// <param name="data">Binary data.</param>
		/// <param name="iIndex">Index into binary data for beginning of index.</param>
		public SqlCeIndex(SqlCeTable table, byte[]data, int iIndex)
		{
			int		i = iIndex;
			// Names are fixed 256-character UTF-16 fields padded with nulls; this array trims the
			// padding.
			char[]	chars = new char[] {'\0'};

			// Point to structure
			m_table = table;
	
			// OLEDB_INDEX.wszName
			string	strName = Encoding.Unicode.GetString(data, i, 256);
			// Skips the 512-byte name and a further 4 bytes, so the three flags start at iIndex +
			// 516.
			i += 256 * 2 + 4;
			m_strName = strName.TrimEnd(chars);

			// Unique
			m_bUnique = (BitConverter.ToInt32(data, i) != 0);
			i += 4;

			// Primary
			m_bPrimary = (BitConverter.ToInt32(data, i) != 0);
			i += 4;

			// Constraint
			m_bConstraint = (BitConverter.ToInt32(data, i) != 0);
		}
		#endregion Constructors

		#region Methods

		/// <summary>
		/// Get the create command for this index.
		/// </summary>
		/// <param name="delim">ColumnDelimiter enum.</param>
		/// <returns>Create command string.</returns>
		public string GetCreateCommand(ColumnDelimiter delim)
		{
			System.Text.StringBuilder cmd = new System.Text.StringBuilder(1024);

			string	strOpenDelim, strCloseDelim;

			if (delim == ColumnDelimiter.DoubleQuote)
			{
				strOpenDelim = "\"";
				strCloseDelim = "\"";
			}
			else
			{
				strOpenDelim = "[";
				strCloseDelim = "]";
			}

			// Primary keys and unique constraints are created through ALTER TABLE ... ADD
			// CONSTRAINT and take no ASC/DESC per column; plain indexes use CREATE INDEX.
			if (m_bPrimary || m_bConstraint)
			{
				cmd.Append("ALTER TABLE ").Append(strOpenDelim);

				cmd.Append(m_table.Name).Append(strCloseDelim);
				cmd.Append(" ADD CONSTRAINT ").Append(strOpenDelim);
				cmd.Append(m_strName).Append(strCloseDelim);

				if (m_bPrimary)
					cmd.Append(" PRIMARY KEY (");
				else
					cmd.Append(" UNIQUE (");

				// Column order follows the order in which LoadIndexes added the index columns.
				for (int i = 0; i < m_arrColumns.Count; i++)
				{
					SqlCeIndexColumn col = m_arrColumns[i];
					if (i > 0)
						cmd.Append(", ");

					cmd.Append(strOpenDelim);
					cmd.Append(col.Name);
					cmd.Append(strCloseDelim);
				}

				cmd.Append(")");
			}
			else
			{
				cmd.Append("CREATE ");

				if (m_bUnique)
					cmd.Append("UNIQUE ");

				cmd.Append("INDEX ").Append(strOpenDelim);
				cmd.Append(m_strName).Append(strCloseDelim);

				cmd.Append(" ON ").Append(strOpenDelim);
				cmd.Append(m_table.Name).Append(strCloseDelim);

				cmd.Append(" (");

				for (int i = 0; i < m_arrColumns.Count; i++)
				{
					SqlCeIndexColumn col = m_arrColumns[i];
					if (i > 0)
						cmd.Append(", ");

					cmd.Append(strOpenDelim);
					cmd.Append(col.Name).Append(strCloseDelim);

					cmd.Append(" ");
					if (col.Collation == Collation.ASC)
						cmd.Append("ASC");
					else
						cmd.Append("DESC");
				}

				cmd.Append(")");
			}

			return cmd.ToString();
		}
		#endregion Methods

		#region Properties

		/// <summary>
		/// 'Create' command for this index.
		/// </summary>
		/// <value>Gets index create command.</value>
		public string CreateCommand
		{
			get
			{
				// Always double-quoted; call GetCreateCommand to use brackets.
				return GetCreateCommand(ColumnDelimiter.DoubleQuote);
			}
		}

		/// <summary>
		/// 'Drop' command for this index.
		/// </summary>
		/// <value>Gets drop command.</value>
		public string DropCommand
		{
			get
			{
				System.Text.StringBuilder cmd = new System.Text.StringBuilder(1024);

				if (m_bPrimary || m_bConstraint)
				{
					// Constraints must be dropped through the table; plain indexes use the
					// table.index form.
					cmd.Append("ALTER TABLE \"");
					cmd.Append(m_table.Name); 
					cmd.Append("\" DROP CONSTRAINT \"");
					cmd.Append(m_strName);
				}
				else
				{
					cmd.Append("DROP INDEX \"");
					cmd.Append(m_table.Name);
					cmd.Append("\".\"");
					cmd.Append(m_strName);
				}

				cmd.Append("\"");
				return cmd.ToString();
			}
		}
	

		/// <summary>
		/// Name of index.
		/// </summary>
		/// <value>Gets or sets the index name.</value>
		public string Name
		{
			get { return m_strName; }
			set 
			{
				SqlCeDatabase	db = m_table.Database;
				Pipe			pipe = db.GetPipe();

				// Renames on the device first; the local name changes only if that succeeds,
				// otherwise the exception leaves it unchanged.
				if (!SqlCeApi.IndexRename(pipe.PipePtr, m_table.Name, m_strName, value))
					throw SqlCeException.FromDevice(pipe);

				m_strName = value; 
			}
		}

		/// <summary>
		/// SqlCeTable object to which this index belongs.
		/// </summary>
		/// <value>Gets the SqlCeTable object.</value>
		public SqlCeTable Table
		{
			get { return m_table; }
		}

		/// <summary>
		/// Primary property.
		/// </summary>
		/// <value>Gets the Primary property.</value>
		public bool Primary
		{
			get { return m_bPrimary; }
		}

		/// <summary>
		/// IsPrimaryKey property.
		/// </summary>
		/// <value>Gets the IsPrimaryKey property.</value>
		public bool IsPrimaryKey
		{
			get { return m_bPrimary; }
		}

		/// <summary>
		/// IsUniqueConstraint property.
		/// </summary>
		/// <value>Gets the IsUniqueConstraint property.</value>
		public bool IsUniqueConstraint
		{
			get { return m_bConstraint; }
		}

		/// <summary>
		/// Unique property.
		/// </summary>
		/// <value>Gets the Unique property.</value>
		public bool Unique
		{
			get { return m_bUnique; }
		}

		/// <summary>
		/// IsUnique property.
		/// </summary>
		/// <value>Gets the IsUnique property.</value>
		public bool IsUnique
		{
			get { return m_bUnique; }
		}


		/// <summary>
		/// Columns collection.
		/// </summary>
		/// <value>Gets the Columns collection.</value>
		public SqlCeIndexColumnCollection Columns
		{
			get { return m_arrColumns; }
		}

		/// <summary>
		/// ToString method.
		/// </summary>
		/// <returns>String representation of index.</returns>
		public override string ToString()
		{
			return m_strName;
		}

		#endregion Properties
	}

	/// <summary>
	/// How names are quoted in the SQL that is built.
	/// </summary>
	public enum ColumnDelimiter
	{
		DoubleQuote
	}
}
