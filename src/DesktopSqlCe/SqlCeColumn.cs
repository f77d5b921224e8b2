using System;
using System.Text;
using System.Data;
using System.Data.SqlTypes;

using Dallerex.Data;

namespace Dallerex.DesktopSqlCe
{
	/// <summary>
	/// SQL Server CE DbColumn.
	/// </summary>
	public class SqlCeColumn : DbColumn
	{
		#region Attributes
		
		/// <summary>
		/// This stays null until Table is set. DropCommand throws while it is null, and Rename
		/// dereferences it.
		/// </summary>
		private SqlCeTable	m_table  = null;
		private int			m_nTag   = 0;
		#endregion
		
		// Constructors .......................................................................
		#region Constructors
		
		/// <summary>
		/// Creates an initially unattached SqlCeColumn.
		/// </summary>
		public SqlCeColumn()
		{
		} // SqlCeColumn
		
		/// <summary>
		/// Constructor, sets only name.
		/// </summary>
		/// <param name="strName">Name of column</param>
		public SqlCeColumn( string strName ) : base(strName)
		{
		} // SqlCeColumn

		/// <summary>
		/// Constructs a SqlCeColumn based on another (copies all details eg Name, Ordinal etc).
		/// </summary>
		/// <param name="column">column to copy</param>
		public SqlCeColumn( SqlCeColumn column )
		{
			// The constructor copies only what is listed; Schema, Tag, UserInt and UserData are
			// not copied. The Type reference is shared, so a later change to one column's type
			// object affects both.
			m_table      = column.Table;
			m_strName    = column.Name;
			m_strDefault = column.Default;
			m_dwFlags    = column.Flags;
			m_nSize      = column.Size;
			m_nOrdinal   = column.Ordinal;
			m_nPrecision = column.Precision;
			m_nScale     = column.Scale;
			m_bPrimaryKey= column.PrimaryKey;
			m_bIdentity  = column.Identity;
			m_nSeed      = column.Seed;
			m_nIncr      = column.Increment;
			m_bRowGuid   = column.RowGuid;
			m_type		 = column.Type;
		} // SqlCeColumn

		/// <summary>
		/// Constructs a SqlCeColumn from database metadata.
		/// </summary>
		/// <param name="data">Raw column metadata</param>
		/// <param name="iIndex">Index to position in data</param>
		public SqlCeColumn( byte[] data, int iIndex )
		{
			// Each record starts at iIndex and must be at least 552 bytes. Name and default are
			// 256-byte UTF-16 fields, padded with NUL characters that are trimmed.
			int		i = iIndex;
			short	nDataType;
			bool	bFixed;
			bool	bLong;
			
			m_strName    = System.Text.Encoding.Unicode.GetString(data, i, 256).Trim(new char[] {'\0'});
			m_strDefault = System.Text.Encoding.Unicode.GetString(data, i+258, 256).Trim(new char[] {'\0'});
			nDataType    = BitConverter.ToInt16( data,   i+516 );
			m_dwFlags    = BitConverter.ToUInt32(  data, i+520 );
			m_nSize      = BitConverter.ToInt32(   data, i+524 );
			m_nOrdinal   = BitConverter.ToInt32(   data, i+528 );
			m_nPrecision = BitConverter.ToInt16( data,   i+532 );
			m_nScale     = BitConverter.ToInt16( data,   i+534 );
			m_bIdentity  = (BitConverter.ToInt16( data,  i+536 ) == 0) ? false : true;
			m_nSeed      = BitConverter.ToInt32(   data, i+540 );
			m_nIncr      = BitConverter.ToInt32(   data, i+544 );
			m_bRowGuid   = (BitConverter.ToInt32(  data, i+548 ) == 0) ? false : true;
			
			// The fixed and long flags of the type come from the column flags, so the type and
			// flags agree when read from metadata.
			bFixed       = ((m_dwFlags & 0x10 ) != 0 /* DBCOLUMNFLAGS_ISFIXEDLENGTH */);
			bLong        = ((m_dwFlags & 0x80 ) != 0 /* DBCOLUMNFLAGS_ISLONG         */);
			
			// The raw short is cast to the project's OleDbType enum; an unknown value gives a type
			// that later throws in the conversion properties.
			m_type		 = new SqlCeColumnType( (OleDbType)nDataType, bFixed, bLong );
		} // SqlCeColumn
		#endregion
		
		// Public Properties ..................................................................
		#region Public Properties
		
		/// <summary>
		/// Gets the DROP COLUMN instruction to remove this column from the table.
		/// </summary>
		public string DropCommand
		{
			get
			{
				if ( m_table == null )
					throw new System.InvalidOperationException( "Column not attached to a table." );

				System.Text.StringBuilder sb = new System.Text.StringBuilder( 1024 );

				// Both names are wrapped in double quotes, with embedded quotes doubled. For
				// example, a"b becomes "a""b".
				sb.Append( "ALTER TABLE \"" );
				sb.Append( QuoteIdentifier( m_table.Name ) );
				sb.Append( "\" DROP COLUMN \"" );
				sb.Append( QuoteIdentifier( m_strName ) );
				sb.Append( "\"" );
				
				return sb.ToString();
			}
		} // DropCommand
		#endregion
		
		// Public Methods .......................................................................
		#region Public Methods
		
		/// <summary>
		/// Renames the column.
		/// </summary>
		/// <param name="strNewName">New name for column</param>
		public void Rename( string strNewName )
		{
			// The table must be attached; otherwise this throws NullReferenceException rather than
			// InvalidOperationException.
			SqlCeDatabase	db		= m_table.Database;
			Pipe			pipeout	= db.GetPipe();
			
			if ( !SqlCeApi.ColumnRename( pipeout.PipePtr, m_table.Name, m_strName, strNewName ) )
				throw SqlCeException.FromDevice( pipeout );
				
			// The local name changes only after the rename succeeds, so a failure leaves the
			// object matching the database.
			m_strName = strNewName;
		} // Rename
		#endregion
		
		/// <summary>
		/// Gets/sets the SqlCeTable that this column belongs to.
		/// </summary>
		public SqlCeTable Table
		{
			get { return m_table; }
			set { m_table = value; }
		} // Table

		/// <summary>
		/// Gets/sets if this column is a primary key (legal values are Boolean True, Boolean False).
		/// </summary>
		public bool PrimaryKey
		{
			get { return m_bPrimaryKey; }
			set { m_bPrimaryKey = value; }
		} // PrimaryKey
		
		/// <summary>
		/// Gets/sets the int tag for client data.
		/// </summary>
		public int Tag
		{
			get { return m_nTag; }
			set { m_nTag = value; } 
		} // Tag
		
		#region Standard Overrides
		
		/// <summary>
		/// Convert to string.
		/// </summary>
		/// <remarks>
		/// SQL name.
		/// </remarks>
		public override string ToString()
		{
			return m_strName;
		} // ToString
		#endregion
		
		#region SQL Specific Code Generation
		
		/// <summary>
		/// Returns the fully-qualified type of a column eg int, numeric(10,2), nchar(10).
		/// </summary>
		public string FullSqlType
		{
			get
			{
				StringBuilder	sb = new StringBuilder();
				string			sqlName = Type.SqlTypeName;
				
				sb.Append( sqlName );
				
				// Precision and scale come from the column's own fields, not the type's argument
				// count. For example, precision 10 and scale 2 give numeric(10,2).
				if ( sqlName == "numeric" )
				{
					sb.Append( "(" );
					sb.Append( Precision );
					sb.Append( "," );
					sb.Append( Scale );
					sb.Append( ")" );
				}
				else if ( sqlName == "nchar" || sqlName=="nvarchar" || sqlName=="binary" || sqlName=="varbinary" )
				{
					sb.Append( "(" );
					sb.Append( Size );
					sb.Append( ")" );
				}
				
				if ( Identity )
				{
					sb.Append( " IDENTITY(" );
					sb.Append( Seed );
					sb.Append( "," );
					sb.Append( Increment );
					sb.Append( ")" );
				}
				
				// Nullability comes from the flags bit, so a column whose flags are left at zero
				// gets NOT NULL.
				if ( !this.IsNullable )
					sb.Append( " NOT NULL" );
					
				return sb.ToString();
			}
		}
		
		/// <summary>
		/// Doubles embedded quotes in a name placed inside a quoted identifier.
		/// </summary>
		private static string QuoteIdentifier( string strName )
		{
			// A null name is returned unchanged.
			return strName == null ? strName : strName.Replace( "\"", "\"\"" );
		} // QuoteIdentifier
		#endregion
	} // SqlCeColumn
} // Dallerex.DesktopSqlCe
