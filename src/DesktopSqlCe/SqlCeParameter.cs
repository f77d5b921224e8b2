using System;
using System.Data;
using System.Data.Common;
using System.Text;

namespace Dallerex.DesktopSqlCe
{
	/// <summary>
	/// SqlCeParameter class.
	/// </summary>
	public class SqlCeParameter : DbParameter 
	{

		#region Member variables

		string				m_strName = "";		
		string				m_strColumn = "";
		object				m_objVal = null;
		/// <summary>
		/// Each parameter gets its own SqlCeColumnType by default; the constructor taking a colType
		/// stores the caller's object instead, so later type changes reach that object too.
		/// </summary>
		SqlCeColumnType		m_type = new SqlCeColumnType();
		DataRowVersion		m_rowVersion = DataRowVersion.Default;
		int					m_nSize = 0;
		byte				m_nScale = 0;
		byte				m_nPrecision = 0;
		bool				m_bIsNullable = false;


		#endregion Member variables

		#region Constructors

		/// <summary>
		/// Construct an SqlCeParameter.
		/// </summary>
		public SqlCeParameter()
		{
		}

		/// <summary>
		/// Construct an SqlCeParameter with a parameter name and value.
		/// </summary>
		/// <param name="strName">Name of the parameter.</param>
		/// <param name="objValue">Value for the parameter.</param>
		public SqlCeParameter(string strName, object objValue)
		{
			// This constructor sets no type, so Value checks here follow the default
			// SqlCeColumnType, and this value bypasses ValidateParameterValue.
			m_strName = strName;
			m_objVal = objValue;
		}

		/// <summary>
		/// Construct an SqlCeParameter.
		/// </summary>
		/// <param name="strName">Name of the parameter.</param>
		/// <param name="dbType">Database type.</param>
		/// <param name="strColumn">Source column.</param>
		public SqlCeParameter(string strName, System.Data.DbType dbType, string strColumn)
		{
			m_strName = strName;
			m_strColumn = strColumn;

			// Setting DbType or SqlDbType goes through m_type, and OleDbType is read from that
			// same object for validation and conversion.
			m_type.DbType = dbType;
		}

		/// <summary>
		/// Construct an SqlCeParameter.
		/// </summary>
		/// <param name="strName">Name of the parameter.</param>
		/// <param name="sqlDbType">SQL database type.</param>
		public SqlCeParameter(string strName, System.Data.SqlDbType sqlDbType)
		{
			m_strName = strName;
			m_type.SqlDbType = sqlDbType;
		}

		/// <summary>
		/// Construct an SqlCeParameter.
		/// </summary>
		/// <param name="strName">Name of the parameter.</param>
		/// <param name="sqlDbType">SQL database type.</param>
		/// <param name="nSize">Parameter size.</param>
		public SqlCeParameter(string strName, System.Data.SqlDbType sqlDbType, int nSize)
		{
			m_strName = strName;
			m_nSize = nSize;
			m_type.SqlDbType = sqlDbType;
		}

		/// <summary>
		/// Construct an SqlCeParameter.
		/// </summary>
		/// <param name="strName">Name of the parameter.</param>
		/// <param name="sqlDbType">SQL database type.</param>
		/// <param name="nSize">Parameter size.</param>
		/// <param name="strColumn">Source column.</param>
        public SqlCeParameter(string strName, System.Data.SqlDbType sqlDbType, int nSize, string strColumn)
		{
			m_strName = strName;
			m_strColumn = strColumn;
			m_nSize = nSize;
			m_type.SqlDbType = sqlDbType;
		}

		/// <summary>
		/// Construct an SqlCeParameter.
		/// </summary>
		/// <param name="strName">Name of the parameter.</param>
		/// <param name="colType">Column type.</param>
		/// <param name="nSize">Parameter size.</param>
		public SqlCeParameter(string strName, SqlCeColumnType colType, int nSize)
		{
			m_strName = strName;
			m_nSize = nSize;
			m_type = colType;
		}

		#endregion Constructors

		#region Methods

		/// <summary>
		/// Convert parameter value to byte array
		/// </summary>
		/// <returns>Byte array value.</returns>
		public byte[]GetBytes()
		{
			// Null and DBNull.Value pass ValidateParameterValue; they have no bytes to send.
			if (m_objVal == null || m_objVal == DBNull.Value)
				return new byte[0];

			// Only WSTR and BYTES values with a positive size are cut to size here; every other
			// type, and any size of zero or less, goes straight to SqlCeConvert.GetBytes.
			if (m_type.OleDbType == Data.OleDbType.WSTR)
				if (m_nSize > 0)
				{
					// Truncate the string, e.g. WSTR(4) for "ABCDEFGHIJ" becomes "ABCD"
					string str = (string) m_objVal;
					// The cut is in UTF-16 code units, so WSTR(4) on "ABCDEFGHIJ" gives "ABCD",
					// which is 8 bytes.
					if (str.Length > m_nSize)
						str = str.Substring(0, m_nSize);
					return Encoding.Unicode.GetBytes(str);
				}

			if (m_type.OleDbType == Data.OleDbType.BYTES)
				if (m_nSize > 0)
				{
					// Truncate the byte array, e.g. BYTES(4) for {A,B,C,D,E,F,G,H,I,J} becomes {A,B,C,D}
					byte[]b = (byte[]) m_objVal;
					// An array already within the size falls through to SqlCeConvert.GetBytes
					// unchanged; only a longer one is copied into a new array of exactly m_nSize
					// bytes.
					if (b.Length > m_nSize)
					{
						byte[]bT = new byte[m_nSize];
						Buffer.BlockCopy(b, 0, bT, 0, m_nSize);
						return bT;
					}
				}

			return SqlCeConvert.GetBytes(m_objVal, m_type.OleDbType);
		}

		#endregion Methods

		#region Properties

		/// <summary>
		/// SqlCeColumnType property.
		/// </summary>
		/// <value>Gets the SqlCeColumnType property.</value>
		public SqlCeColumnType SqlCeColumnType
		{
			get { return m_type; }
		}

		/// <summary>
		/// SqlDbType property.
		/// </summary>
		/// <value>Gets or sets the SqlDbType property.</value>
		public System.Data.SqlDbType SqlDbType
		{
			get { return m_type.SqlDbType; }
			set { m_type.SqlDbType = value; }
		}

		/// <summary>
		/// Resets parameter's DbType.
		/// </summary>
		public override void ResetDbType()
		{
			throw new Exception("The method or operation is not implemented.");
		}

		/// <summary>
		/// Precision property.
		/// </summary>
		/// <value>Gets or sets the Precision property.</value>
		public byte Precision
		{
			get { return m_nPrecision; }
			set { m_nPrecision = value; }
		}

		/// <summary>
		/// Scale property.
		/// </summary>
		/// <value>Gets or sets the Scale property.</value>
		public byte Scale
		{
			get { return m_nScale; }
			set { m_nScale = value; }
		}

		/// <summary>
		/// Size property.
		/// </summary>
		/// <value>Gets or sets the Size property.</value>
		public override int Size
		{
			get { return m_nSize; }
			set { m_nSize = value; }
		}
	
		/// <summary>
		/// Direction property.
		/// </summary>
		/// <value>Gets or sets the Direction property.  Only input is supported.</value>
		public override System.Data.ParameterDirection Direction
		{
			// The getter always reports Input, whatever was assigned.
			get { return ParameterDirection.Input; }
			set 
            { 
                  // Assigning Input is accepted and changes nothing; any other direction throws.
                  if (value != System.Data.ParameterDirection.Input)
					throw new InvalidOperationException("Invalid ParameterDirection value.");
            }
		}


		/// <summary>
		/// DbType property.
		/// </summary>
		/// <value>Gets or sets the DbType property.</value>
		public override System.Data.DbType DbType
		{
			get { return m_type.DbType; }
			set { m_type.DbType = value; }
		}

		/// <summary>
		/// Value property.
		/// </summary>
		/// <value>Gets or sets the Value property.</value>
		public override object Value
		{
			get { return m_objVal; }
			set 
            {
                  // Validation runs before the store, so a rejected value leaves the old value in
                  // place. It uses the type and size at the time of the call, so set SqlDbType,
                  // DbType and Size before Value.
                  ValidateParameterValue(value);  
				  m_objVal = value;
            }
		}

		/// <summary>
		/// IsNullable property.
		/// </summary>
		/// <value>Gets or sets the IsNullable property.</value>
		public override bool IsNullable
		{
			get { return m_bIsNullable; }
			set { m_bIsNullable = value; }
		}

		/// <summary>
		/// SourceVersion property.
		/// </summary>
		/// <value>Gets or sets the SourceVersion property.</value>
		public override System.Data.DataRowVersion SourceVersion
		{
			get { return m_rowVersion; }
			set { m_rowVersion = value; }
		}

		/// <summary>
		/// ParameterName property.
		/// </summary>
		/// <value>Gets or sets the ParameterName property.</value>
		public override string ParameterName
		{
			get { return m_strName; }
			set { m_strName = value; }
		}

		/// <summary>
		/// SourceColumn property.
		/// </summary>
		/// <value>Gets or sets the SourceColumn property.</value>
		public override string SourceColumn
		{
			get { return m_strColumn; }
			set { m_strColumn = value; }
		}

		/// <summary>
		/// SourceColumnNullMapping property.  Not supported.
		/// </summary>
		public override bool SourceColumnNullMapping
		{
			// Always false; values assigned to this property are discarded.
			get { return false; }
			set { /* Do nothing */ }
		}	
		#endregion Properties
		/// <summary>
		/// Checks the CLR type of a value against the OleDbType of the parameter. Null and
		/// DBNull.Value are always accepted, and OleDbType values without a case below accept any
		/// value.
		/// </summary>
		private void ValidateParameterValue(object val)
           {
               if (val == null)
                   return;
               if (val == System.DBNull.Value)
                   return;

               switch (m_type.OleDbType)
               {
                   case Data.OleDbType.BOOL:
                       // The checks require the exact boxed type with no widening, so an Int32 is
                       // rejected for an I2 or I8 parameter.
                       if (!(val is System.Boolean))
                           throw new InvalidOperationException("Parameter " + m_strName + " requires a Boolean value.");
                       break;

                   case Data.OleDbType.GUID:
                       if (!(val is System.Guid))
                           throw new InvalidOperationException("Parameter " + m_strName + " requires a Guid value.");
                       break;

                   case Data.OleDbType.I2:
                       if (!(val is System.Int16))
                           throw new InvalidOperationException("Parameter " + m_strName + " requires an Int16 value.");
                       break;

                   case Data.OleDbType.I4:
                       if (!(val is System.Int32))
                           throw new InvalidOperationException("Parameter " + m_strName + " requires an Int32 value.");
                       break;

                   case Data.OleDbType.I8:
                       if (!(val is System.Int64))
                           throw new InvalidOperationException("Parameter " + m_strName + " requires an Int64 value.");
                       break;

                   case Data.OleDbType.R4:
                       if (!(val is System.Single))
                           throw new InvalidOperationException("Parameter " + m_strName + " requires a Float value.");
                       break;

                   case Data.OleDbType.R8:
                       if (!(val is System.Double))
                           throw new InvalidOperationException("Parameter " + m_strName + " requires a Double value.");
                       break;

                   case Data.OleDbType.DECIMAL:
                       if (!(val is System.Decimal))
                           throw new InvalidOperationException("Parameter " + m_strName + " requires a Decimal value.");
                       break;

                   case Data.OleDbType.WSTR:
                       if (!(val is System.String))
                           throw new InvalidOperationException("Parameter " + m_strName + " requires a string value.");
                       // Long WSTR columns skip the length check; for others, a Size of 0 rejects
                       // any non-empty string.
                       if (!m_type.IsLong)
                           if (((string)val).Length > m_nSize)
                               throw new InvalidOperationException("Parameter " + m_strName + " allows only a maximum of " 
                                                                   + m_nSize.ToString() + " characters.");
                       break;

                   case Data.OleDbType.BYTES:
                       if (!(val is System.Byte[]))
                           throw new InvalidOperationException("Parameter " + m_strName + " requires a Byte array value.");
                       // Same rule as WSTR, counted in bytes: long columns are not limited, and a
                       // Size of 0 rejects any non-empty array.
                       if (!m_type.IsLong)
                           if (((byte[])val).Length > m_nSize)
                               throw new InvalidOperationException("Parameter " + m_strName + " allows only a maximum of "
                                                                   + m_nSize.ToString() + " Bytes.");
                       break;

                   case Data.OleDbType.DBTIMESTAMP:
                       if (!(val is System.DateTime))
                           throw new InvalidOperationException("Parameter " + m_strName + " requires a DateTime value.");
                       break;
               }
           }
	}
}
