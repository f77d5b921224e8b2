using System;
using System.Data.OleDb;
using System.Data.SqlTypes;

namespace Dallerex.Data
{
	/// <summary>
	/// Represents an SQL column.
	/// </summary>
	public class DbColumn
	{
		#region Attributes
		
		/// <summary>
		/// Strings start empty rather than null, so Name, Schema and Default are non-null until a
		/// caller assigns null.
		/// </summary>
		protected string			m_strSchema  = "";
		protected string			m_strName    = "";
		protected string			m_strDefault = "";
		protected DbColumnType		m_type       = new DbColumnType();
		/// <summary>
		/// The OLE DB column flags back IsNullable, IsReadOnly, IsKey, IsFixedLength, IsLong and
		/// IsRowVersion. Assigning Flags replaces all of them at once.
		/// </summary>
		protected uint				m_dwFlags    = 0;
		/// <summary>
		/// Identity and IsIdentity both read and write this field; they are aliases.
		/// </summary>
		protected bool				m_bIdentity  = false;
		protected int				m_nSeed      = 0;
		protected int				m_nIncr      = 0;
		protected short				m_nPrecision = 0;
		protected short				m_nScale     = 0;
		protected int				m_nSize      = 0;
		protected int				m_nOrdinal   = 0;
		protected bool				m_bPrimaryKey= false;
		/// <summary>
		/// The row GUID field has no public setter; only derived classes can set it.
		/// </summary>
		protected bool				m_bRowGuid   = false;
		protected int				m_nUserInt   = 0;		// for client userdata
		protected object			m_userData   = null;	// for client userdata
		#endregion
		
		#region Public Constructors
		
		/// <summary>
		/// Default constructor for DbColumn class.
		/// </summary>
		public DbColumn()
		{
		} // DbColumn
		
		/// <summary>
		/// Constructor for DbColumn class that sets column name.
		/// </summary>
		public DbColumn( string strName )
		{
			m_strName = strName;
		} // DbColumn
		
		#endregion
		
		#region Public Properties
		
		/// <summary>
		/// Gets/sets the column name.
		/// </summary>
		public string Name
		{
			get { return m_strName; }
			set { m_strName = value; }
		} // Name
		
		/// <summary>
		/// Gets/sets the column schema name.
		/// </summary>
		public string Schema
		{
			get { return m_strSchema; }
			set { m_strSchema = value; }
		} // Schema

		/// <summary>
		/// Gets/sets default value.
		/// </summary>
		public string Default
		{
			get { return m_strDefault; }
			set { m_strDefault = value; }
		} // Default
		
		/// <summary>
		/// Gets/sets the column type.
		/// </summary>
		public DbColumnType Type
		{
			get { return m_type; }
			set { m_type = value; }
		} // Type
		
		/// <summary>
		/// Gets/sets flags (OLE DB column flags).
		/// </summary>
		public uint Flags
		{
			get { return m_dwFlags; }
			set { m_dwFlags = value; }
		} // Flags
		
		/// <summary>
		/// Gets/sets if this column has an identity (automatically generated, usually an auto-incrementing primary key).
		/// </summary>
		public bool Identity
		{
			get { return m_bIdentity; }
			set { m_bIdentity = value; }
		} // Identity
		
		/// <summary>
		/// Gets/sets if this column has an identity (automatically generated, usually an auto-incrementing primary key).
		/// </summary>
		public bool IsIdentity
		{
			get { return m_bIdentity; }
			set { m_bIdentity = value; }
		} // IsIdentity

		/// <summary>
		/// Gets/sets the identity seed.
		/// </summary>
		public int Seed
		{
			get { return m_nSeed; }
			set { m_nSeed = value; }
		} // Seed
		
		/// <summary>
		/// Gets/sets the identity increment.
		/// </summary>
		public int Increment
		{
			get { return m_nIncr; }
			set { m_nIncr = value; }
		} // Increment
		
		/// <summary>
		/// Gets/sets the precision, used for numeric(n,m) types.
		/// </summary>
		public short Precision
		{
			get { return m_nPrecision; }
			set { m_nPrecision = value; }
		} // Precision
		
		/// <summary>
		/// Gets/sets the scale, used for numeric(n,m) types.
		/// </summary>
		public short Scale
		{
			get { return m_nScale; }
			set { m_nScale = value; }
		} // Scale
		
		/// <summary>
		/// Gets/sets the ordinal position.
		/// </summary>
		public int Ordinal
		{
			get { return m_nOrdinal; }
			set { m_nOrdinal = value; }
		} // Ordinal
		
		/// <summary>
		/// Gets/sets the length, used for nchar abd nvarchar types.
		/// </summary>
		public int Size
		{
			get { return m_nSize; }
			set { m_nSize = value; }
		} // Size
		
		/// <summary>
		/// Gets/sets a user integer value for client data.
		/// </summary>
		public virtual int UserInt
		{
			get { return m_nUserInt; }
			set { m_nUserInt = value; }
		} // UserInt
		
		/// <summary>
		/// Gets/sets the column as nullable.
		/// </summary>
		public bool IsNullable
		{
			get { return (m_dwFlags & 0x20  ) != 0 /* DBCOLUMNFLAGS_ISNULLABLE    */; }
			// Each flag setter sets or clears a single bit and leaves the others unchanged.
			set
			{
				if ( value ) 
					m_dwFlags |= 0x20;
				else
					m_dwFlags &= ~(uint)0x20;
			}
		} // IsNullable
		
		/// <summary>
		/// Gets a value noting if this column is read-only (IS NOT WRITABLE).
		/// </summary>
		public bool IsReadOnly
		{
			// This is read-only and inverted: a column is read-only when the write bit is clear,
			// so a default column with zero flags reports read-only.
			get { return (m_dwFlags & 0x4 ) == 0 /* DBCOLUMNFLAGS_WRITE    */; }
		} // IsReadOnly

		/// <summary>
		/// Gets/sets if this column is a key column.
		/// </summary>
		public bool IsKey
		{
			get { return (m_dwFlags & 0x8000) != 0 /* DBCOLUMNFLAGS_KEYCOLUMN */; }
			set
			{
				if ( value ) 
					m_dwFlags |= 0x8000;
				else
					m_dwFlags &= ~(uint)0x8000;
			}
		} // IsKey

		/// <summary>
		/// Gets/sets if this column is fixed length.
		/// </summary>
		public bool IsFixedLength
		{
			get { return (m_dwFlags & 0x10) != 0 /* DBCOLUMNFLAGS_ISFIXEDLENGTH */; }
			set
			{
				if ( value ) 
					m_dwFlags |= 0x10;
				else
					m_dwFlags &= ~(uint)0x10;
			}
		} // IsFixedLength
		
		/// <summary>
		/// Gets/sets if this column is long (ntext or image for example).
		/// </summary>
		public bool IsLong
		{
			get { return (m_dwFlags & 0x80 ) != 0 /* DBCOLUMNFLAGS_ISLONG         */; }
			set
			{
				if ( value ) 
					m_dwFlags |= 0x80;
				else
					m_dwFlags &= ~(uint)0x80;
			}
		} // IsLong
		
		/// <summary>
		/// Gets/sets if this column is row version (for the optimistic concurrency model).
		/// </summary>
		public bool IsRowVersion
		{
			get { return (m_dwFlags & 0x0200 ) != 0 /* DBCOLUMNFLAGS_ISROWVER       */; }
			set
			{
				if ( value ) 
					m_dwFlags |= 0x0200;
				else
					m_dwFlags &= ~(uint)0x0200;
			}
		} // IsRowVersion
				
		/// <summary>
		/// Gets if this column is a global unique identifier row.
		/// </summary>
		public bool RowGuid
		{
			get { return m_bRowGuid; }
		} // RowGuid
		
		/// <summary>
		/// Gets if this column is a global unique identifier row.
		/// </summary>
		public bool IsRowGuid
		{
			get { return m_bRowGuid; }
		} // IsRowGuid
		
		/// <summary>
		/// Gets/sets client user data.
		/// </summary>
		public object UserData
		{
			get { return m_userData; }
			set	{ m_userData = value; }
		} // UserData
		#endregion
	} // DbColumn

	/// <summary>
	/// The OLE DB status of a column value.
	/// </summary>
	public enum ColumnStatus
	{
		Ok = 0,
		IsNull = 3
	}
} // Dallerex.Data
