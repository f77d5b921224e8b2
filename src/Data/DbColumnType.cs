using System;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlTypes;

namespace Dallerex.Data
{
	// DbColumnType implementation .............................

	/// <summary>
	/// Represents a database column type (all portable details only).
	/// </summary>
	public class DbColumnType
	{
		/// <summary>
		/// These four fields are the whole state; the SqlDbType, DbType and SqlTypeName setters
		/// reset long, fixed and the argument count before applying a new type.
		/// </summary>
		protected OleDbType m_type   = OleDbType.I4;
		protected bool      m_bLong  = false;
		protected bool      m_bFixed = true;
		protected int       m_nArgs  = 0;
		
		#region Constructors
		
		/// <summary>
		/// Default constructor: I4 fixed length integer.
		/// </summary>
		public DbColumnType()
		{
		} // DbColumnType
		
		/// <summary>
		/// Constructs a column type for the specified underlying database type.
		/// </summary>
		/// <param name="oleDbType">OLE DB type value</param>
		/// <param name="bFixed">Is the type fixed-length (e.g. binary as opposed to varbinary)</param>
		/// <param name="bLong">Is the type long, in which case bFixed must be false</param>
		public DbColumnType( OleDbType oleDbType, bool bFixed, bool bLong )
		{
			m_type     = oleDbType;
			m_bFixed   = bFixed;
			m_bLong    = bLong;
			m_nArgs    = 0;
			
			// Only non-long strings and binaries take a length argument, so ntext and image report
			// zero arguments.
			if ( oleDbType == OleDbType.WSTR || oleDbType == OleDbType.BYTES )
			{
				if (!bLong)	m_nArgs = 1;
			}
			else if ( oleDbType == OleDbType.NUMERIC )
			{
				// NUMERIC always has precision and scale, whatever bFixed and bLong say.
				m_nArgs = 2;
			}
		} // DbColumnType
		#endregion
		
		#region Public Properties
		
		/// <summary>
		/// Gets the underlying OLE DB type value.
		/// </summary>
		public OleDbType OleDbType
		{
			get { return m_type; }
		} // OleDbType
		
		/// <summary>
		/// Converts to the equivalent <see ref="System.Data.OleDb.OleDbType">System.Data.OleDb.OleDbType</see>
		/// value.
		/// </summary>
		/// <returns></returns>
		public System.Data.OleDb.OleDbType GetStdOleDbType()
		{
			// The long flag wins over the fixed flag for BYTES and WSTR.
			switch ( m_type )
			{
				case OleDbType.BOOL:			return System.Data.OleDb.OleDbType.Boolean;
				case OleDbType.BYTES:			
					if (m_bLong)					return System.Data.OleDb.OleDbType.LongVarBinary;
					else if (m_bFixed)				return System.Data.OleDb.OleDbType.Binary;
					else							return System.Data.OleDb.OleDbType.VarBinary;
				case OleDbType.CY:				return System.Data.OleDb.OleDbType.Currency;
				case OleDbType.DATE:			return System.Data.OleDb.OleDbType.Date;
				case OleDbType.DBDATE:			return System.Data.OleDb.OleDbType.DBDate;
				case OleDbType.DBTIME:			return System.Data.OleDb.OleDbType.DBTime;
				case OleDbType.DBTIMESTAMP:		return System.Data.OleDb.OleDbType.DBTimeStamp;
				case OleDbType.DECIMAL:			return System.Data.OleDb.OleDbType.Decimal;
				case OleDbType.GUID:			return System.Data.OleDb.OleDbType.Guid;
				case OleDbType.UI1:				return System.Data.OleDb.OleDbType.UnsignedTinyInt;
				case OleDbType.I1:				return System.Data.OleDb.OleDbType.TinyInt;
				case OleDbType.I2:				return System.Data.OleDb.OleDbType.SmallInt;
				case OleDbType.I4:				return System.Data.OleDb.OleDbType.Integer;
				case OleDbType.I8:				return System.Data.OleDb.OleDbType.BigInt;
				case OleDbType.NUMERIC:			return System.Data.OleDb.OleDbType.Numeric;
				case OleDbType.R4:				return System.Data.OleDb.OleDbType.Single;
				case OleDbType.R8:				return System.Data.OleDb.OleDbType.Double;
				case OleDbType.WSTR:
					if (m_bLong)					return System.Data.OleDb.OleDbType.LongVarWChar;
					else if (m_bFixed)				return System.Data.OleDb.OleDbType.WChar;
					else							return System.Data.OleDb.OleDbType.VarWChar;
				// DATE, DBDATE, DBTIME, DECIMAL and I1 map here but not in the other conversions,
				// so a type built from them can fail in Type, SqlDbType or DbType.
				default: throw new System.InvalidOperationException( "Failed to map type: " + m_type );
			}
		} // GetStdOleDbType
		
		/// <summary>
		/// Returns true if the type is "Long" (e.g. ntext or image).
		/// </summary>
		public bool IsLong
		{
			get { return m_bLong; }
		} // IsLong
		
		/// <summary>
		/// Returns true if the type is "fixed" (e.g. nchar or binary).
		/// </summary>
		public bool IsFixed
		{
			get { return m_bFixed; }
		} // IsFixed
		
		/// <summary>
		/// Returns the number of arguments the type has.  For example, DbType.Decimal has two 
		/// (precision and scale).
		/// </summary>
		public int NumArgs
		{
			get { return m_nArgs; }
		} // Args
		
		/// <summary>
		/// Converts to the equivalent .NET type.
		/// </summary>
		public System.Type Type
		{
			get
			{
				// CY and NUMERIC both give decimal, so the .NET type alone cannot tell money from
				// numeric.
				switch ( m_type )
				{
					case OleDbType.BOOL:		return typeof( bool );
					case OleDbType.BYTES:		return typeof( byte[] );
					case OleDbType.CY:			return typeof( decimal );
					case OleDbType.DBTIMESTAMP:	return typeof( DateTime );
					case OleDbType.GUID:		return typeof( Guid );
					case OleDbType.I2:			return typeof( Int16 );
					case OleDbType.I4:			return typeof( Int32 );
					case OleDbType.I8:			return typeof( Int64 );
					case OleDbType.R4:			return typeof( Single );
					case OleDbType.R8:			return typeof( Double );
					case OleDbType.UI1:			return typeof( byte );
					case OleDbType.WSTR:		return typeof( string );
					case OleDbType.NUMERIC:		return typeof( decimal );
					default: throw new System.InvalidOperationException( "Cannot convert to .NET type: " + m_type );
				}
			}
		} // Type
		
		/// <summary>
		/// Gets/sets the value as a valid SQL Server type.
		/// </summary>
		public SqlDbType SqlDbType
		{
			get
			{
				switch ( m_type )
				{
					case OleDbType.BOOL:			return SqlDbType.Bit;
					case OleDbType.BYTES:
						if ( m_bLong )				return SqlDbType.Image;
						else if ( m_bFixed )			return SqlDbType.Binary;
						else							return SqlDbType.VarBinary;
					case OleDbType.CY:				return SqlDbType.Money;
					case OleDbType.NUMERIC:			return SqlDbType.Decimal;
					case OleDbType.DBTIMESTAMP:		return SqlDbType.DateTime;
					case OleDbType.GUID:			return SqlDbType.UniqueIdentifier;
					case OleDbType.I2:				return SqlDbType.SmallInt;
					case OleDbType.I4:				return SqlDbType.Int;
					case OleDbType.I8:				return SqlDbType.BigInt;
					case OleDbType.R4:				return SqlDbType.Real;
					case OleDbType.R8:				return SqlDbType.Float;
					case OleDbType.UI1:				return SqlDbType.TinyInt;
					case OleDbType.WSTR:
						if ( m_bLong )					return SqlDbType.NText;
						else if ( m_bFixed )			return SqlDbType.NChar;
						else							return SqlDbType.NVarChar;
					default: throw new System.InvalidOperationException( "Cannot convert to SqlDbType: " + m_type );
				}
			}
			// The setter resets to a fixed, non-long type with no arguments, so only the flags
			// each case sets survive from the chosen SqlDbType.
			set
			{
				m_bLong  = false;
				m_bFixed = true;
				m_nArgs    = 0;
				
				switch ( value )
				{
					case SqlDbType.BigInt:			m_type = OleDbType.I8;			break;
					case SqlDbType.Binary:			m_type = OleDbType.BYTES;		m_nArgs = 1; break;
					case SqlDbType.Bit:				m_type = OleDbType.BOOL;		break;
					case SqlDbType.DateTime:		m_type = OleDbType.DBTIMESTAMP;	break;
					case SqlDbType.Decimal:			m_type = OleDbType.NUMERIC;		m_nArgs = 2; break;
					case SqlDbType.Float:			m_type = OleDbType.R8;			break;
					case SqlDbType.Image:			m_type = OleDbType.BYTES;		m_bLong = true; break;
					case SqlDbType.Int:				m_type = OleDbType.I4;			break;
					case SqlDbType.Money:			m_type = OleDbType.CY;			break;
					case SqlDbType.NChar:			m_type = OleDbType.WSTR;		m_nArgs = 1; break;
					case SqlDbType.NText:			m_type = OleDbType.WSTR;		m_bFixed = false; m_bLong = true; break;
					case SqlDbType.NVarChar:		m_type = OleDbType.WSTR;		m_bFixed = false; m_bLong = false; m_nArgs = 1; break;
					case SqlDbType.Real:			m_type = OleDbType.R4;			break;
					case SqlDbType.SmallInt:		m_type = OleDbType.I2;			break;
					case SqlDbType.TinyInt:			m_type = OleDbType.UI1;			break;
					case SqlDbType.UniqueIdentifier:m_type = OleDbType.GUID;		break;
					case SqlDbType.VarBinary:		m_type = OleDbType.BYTES;		m_bFixed = false; m_nArgs = 1; break;
					default: throw new System.ArgumentOutOfRangeException( "Invalid SqlDbType value: " + value );
				}
			}
		} // SqlDbType
		
		/// <summary>
		/// Converts to the equivalent DbType OLE value.
		/// </summary>
		public DbType DbType
		{
			get
			{
				switch ( m_type )
				{
					case OleDbType.BOOL:			return DbType.Boolean; 
					case OleDbType.BYTES:
						// Long binary maps to Object and fixed binary to Binary. Long strings
						// ignore the long flag and map to String.
						if ( m_bLong )					return DbType.Object; 
						else							return DbType.Binary; 
					case OleDbType.CY:				return DbType.Currency; 
					case OleDbType.NUMERIC:			return DbType.Decimal; 
					case OleDbType.DBTIMESTAMP:		return DbType.DateTime; 
					case OleDbType.GUID:			return DbType.Guid; 
					case OleDbType.I2:				return DbType.Int16 ; 
					case OleDbType.I4:				return DbType.Int32 ; 
					case OleDbType.I8:				return DbType.Int64 ; 
					case OleDbType.R4:				return DbType.Single ; 
					case OleDbType.R8:				return DbType.Double ; 
					case OleDbType.UI1:				return DbType.Byte; 
					case OleDbType.WSTR:
						if ( m_bFixed )					return DbType.StringFixedLength; 
						else							return DbType.String;
					default: throw new System.InvalidOperationException( "Cannot convert to DbType: " + m_type );
				}
			}
			// The DbType setter resets the same way. It never sets the long flag, so no DbType
			// produces ntext or image.
			set
			{
				m_bLong  = false;
				m_bFixed = true;
				m_nArgs    = 0;

				switch ( value )
				{
					case DbType.Binary:			m_type = OleDbType.BYTES; m_bFixed = false; m_nArgs = 1; break;
					case DbType.Boolean:		m_type = OleDbType.BOOL;  break;
					case DbType.Byte:			m_type = OleDbType.UI1;   break;
					case DbType.Currency:		m_type = OleDbType.CY;    break;
					case DbType.DateTime:		m_type = OleDbType.DBTIMESTAMP; break;
					case DbType.Double:			m_type = OleDbType.R8;    break;
					case DbType.Decimal:		m_type = OleDbType.NUMERIC; m_nArgs = 2; break;
					case DbType.Guid:			m_type = OleDbType.GUID;  break;
					case DbType.Int16:			m_type = OleDbType.I2;    break;
					case DbType.Int32:			m_type = OleDbType.I4;    break;
					case DbType.Int64:			m_type = OleDbType.I8;    break;
					case DbType.Single:			m_type = OleDbType.R4;    break;
					case DbType.String:			m_type = OleDbType.WSTR;  m_bFixed = false; m_nArgs = 1; break;
					case DbType.StringFixedLength:		m_type = OleDbType.WSTR;  m_bFixed = true; m_nArgs = 1; break;
					default: throw new System.ArgumentOutOfRangeException( "Invalid DbType value: " + value );
				}
			}
		} // DbType
		
		/// <summary>
		/// Converts to the equivalent SQL type string.
		/// </summary>
		public string SqlTypeName
		{
			get
			{
				switch ( m_type )
				{
					case OleDbType.BOOL:		return "bit";
					case OleDbType.BYTES:
						if ( m_bLong )				return "image";
						else if ( m_bFixed )		return "binary";
						else						return "varbinary";
					case OleDbType.CY:			return "money";
					case OleDbType.DATE:		return "datetime";
					case OleDbType.DBTIMESTAMP:	return "datetime";
					case OleDbType.GUID:		return "uniqueidentifier";
					case OleDbType.I2:			return "smallint";
					case OleDbType.I4:			return "int";
					case OleDbType.I8:			return "bigint";
					case OleDbType.NUMERIC:		return "numeric";
					case OleDbType.R4:			return "real";
					case OleDbType.R8:			return "float";
					case OleDbType.UI1:			return "tinyint";
					// STR is accepted here as a Unicode name, although no setter ever produces it.
					case OleDbType.STR:
					case OleDbType.WSTR:
						if ( m_bLong )				return "ntext";
						else if ( m_bFixed )			return "nchar";
						else							return "nvarchar";
					default: throw new System.InvalidOperationException( "Cannot convert to SQL type name: " + m_type );
				}
			}
			// The value must be non-null, because ToLowerInvariant is called on it; the match is
			// case-insensitive in any culture. The setter resets the same way as the other two.
			set
			{
				string strTypeName = value.ToLowerInvariant();
					
				m_bLong  = false;
				m_bFixed = true;
				m_nArgs = 0;

				switch ( strTypeName )
				{
					case "bigint":				m_type = OleDbType.I8;		break;
					case "binary":				m_type = OleDbType.BYTES;	m_nArgs = 1; break;
					case "bit":					m_type = OleDbType.BOOL;	break;
					case "datetime":			m_type = OleDbType.DBTIMESTAMP;	break;
					case "real":				m_type = OleDbType.R4;		break;
					case "float":				m_type = OleDbType.R8;		break;
					case "image":				m_type = OleDbType.BYTES;	m_bLong = true; m_bFixed = false; break;
					case "int":					m_type = OleDbType.I4;		break;
					case "tinyint":				m_type = OleDbType.UI1;		break;
					case "money":				m_type = OleDbType.CY;		break;
					case "nchar":				m_type = OleDbType.WSTR;	m_nArgs = 1; break;
					case "ntext":				m_type = OleDbType.WSTR;	m_bLong = true; m_bFixed = false; break;
					case "numeric":				m_type = OleDbType.NUMERIC;	m_nArgs = 2; break;
					case "nvarchar":			m_type = OleDbType.WSTR;	m_bFixed = false; m_nArgs = 1; break;
					case "smallint":			m_type = OleDbType.I2;		break;
					case "varbinary":			m_type = OleDbType.BYTES;	m_bFixed = false; m_nArgs = 1; break;
					case "uniqueidentifier":	m_type = OleDbType.GUID;	break;
					default: throw new System.ArgumentOutOfRangeException( "Invalid SQL type name: " + value );
				}
			}
		} // SqlTypeName
		
		#endregion
		
		// Standard overrides .......................................................................
		
		/// <summary>
		/// Convert to string.
		/// </summary>
		/// <remarks>
		/// Name of the underlying OLE DB type.
		/// </remarks>
		public override string ToString()
		{
			return m_type.ToString();
		} // ToString
	
	
	} // DbColumnType

	/// <summary>
	/// The OLE DB DBTYPE numbers of the device's column types.
	/// </summary>
	public enum OleDbType
	{
		I2 = 2, I4 = 3, R4 = 4, R8 = 5, CY = 6, DATE = 7, BSTR = 8, IDISPATCH = 9, ERROR = 10,
		BOOL = 11, DECIMAL = 14, I1 = 16, UI1 = 17, UI2 = 18, UI4 = 19, I8 = 20, GUID = 72,
		BYTES = 128, STR = 129, WSTR = 130, NUMERIC = 131, DBDATE = 133, DBTIME = 134, DBTIMESTAMP = 135
	}
} // Dallerex.Data
