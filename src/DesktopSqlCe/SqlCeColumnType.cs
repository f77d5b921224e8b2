using System;
using System.Text;
using System.Data.SqlTypes;

using Dallerex.Data;

namespace Dallerex.DesktopSqlCe
{
	/// <summary>
	/// SQL Server CE DbColumnType.
	/// </summary>
	public class SqlCeColumnType : DbColumnType
	{
		// Constructors .............................................................................
		
		/// <summary>
		/// Default constructor creates an int field.
		/// </summary>
		public SqlCeColumnType()
		{
		} // SqlCeColumnType
		
		/// <summary>
		/// Constructor to create informative column types.
		/// </summary>
		/// <param name="oleDbType">Underlying OleDbType value</param>
		/// <param name="bFixed">Set for fixed length types (unicode)</param>
		/// <param name="bLong">Set for long types over 4000 (ntext)</param>
		public SqlCeColumnType( OleDbType oleDbType, bool bFixed, bool bLong )
			: base( oleDbType, bFixed, bLong )
		{
		} // SqlCeColumnType
		
		// Public Static Methods ........................................................
		
		/// <summary>
		/// Determines if the string is a valid type for SqlCe (e.g. bigint, nchar(10), numeric(3,2)).
		/// </summary>
		/// <param name="strTypeName">SQL Type Name</param>
		/// <returns>True if valid</returns>
		public static bool IsValidSqlTypeName( string strTypeName )
		{	
			// strTypeName must be non-null. Spaces are dropped and any character outside the
			// allowed set is discarded, so "nchar (10)" validates as "nchar(10)".
			string			strWork = strTypeName.ToLowerInvariant();
			string			strType;
			StringBuilder	sb	= new StringBuilder();
			char			ch;
			string			strValidChars = "abcdefghijklmnopqrstuvwxyz0123456789,()";
			
			// Even though switch handles this, we still don't
			// want other characters eg whitespace etc. to pass
			for ( int i=0 ; i<strWork.Length; i++ )
			{
				if (strWork[i] == ' ')
					continue;
				
				ch = strWork[i];
				
				if ( strValidChars.IndexOf(ch) != -1 )
					sb.Append( ch );
			}
			
			strType = sb.ToString();
			
			// Plain names are valid only with nothing after them, so "int(4)" falls through and
			// fails.
			switch ( strType )
			{
				case "bigint":
				case "bit":
				case "datetime":
				case "real":
				case "float":
				case "image":
				case "int":
				case "tinyint":
				case "money":
				case "ntext":
				case "smallint":
				case "uniqueidentifier":
					return true;
			}
			
			// Check types with length (n from 1 to 4000)
			if (	strType.StartsWith( "nchar")	||
					strType.StartsWith("nvarchar")	||
					strType.StartsWith("binary")	||
					strType.StartsWith("varbinary")	)
			{
				// Only the first brackets are checked; any text after ")" is ignored, so
				// "nchar(10)x" passes.
				int		nLeft = strType.IndexOf("(");
				int		nRight = strType.IndexOf(")");
				string	strNum;
				int		nLength;
				
				if ( nLeft == -1 || nRight == -1 )
					return false;
					
				if ( nLeft > nRight )
					return false;
				
				strNum = strType.Substring(nLeft+1, nRight-nLeft-1);
				
				if ( Int32.TryParse(strNum, out nLength) )
				{
					// The length must be between 1 and 4000 inclusive; "nchar(0)" and
					// "nchar(4001)" fail.
					if ( nLength<=4000 && nLength>0 )
						return true;
				}
			}
			else
			if ( strType.StartsWith("numeric") )
			{
				// numeric needs both precision and scale; "numeric(10)" fails for lack of a comma.
				int		nLeft  = strType.IndexOf("(");
				int		nRight = strType.IndexOf(")");
				int		nComma = strType.IndexOf(",");
				string	strP1;
				string	strP2;
				int		nP1;
				int		nP2;
				
				if ( nLeft==-1 || nRight==-1 || nComma==-1 )
					return false;
				
				if ( nLeft>=nComma || nComma>=nRight )
					return false;
			
				strP1 = strType.Substring(nLeft+1, nComma-nLeft-1);
				strP2 = strType.Substring(nComma+1, nRight-nComma-1);
				
				if ( Int32.TryParse(strP1, out nP1) )
				{
					// Precision must be 1 to 38, and scale 0 up to the precision. For example,
					// "numeric(10,2)" passes and "numeric(3,5)" fails.
					if (nP1<=38 && nP1>0)
					{
						if ( Int32.TryParse(strP2, out nP2) )
						{
							if (nP2>=0 && nP2<=nP1)
								return true;
						}
					}
				}	
			}
			
			// The length rule applies to names that only start with a known prefix, so "ncharx(5)"
			// also passes.
			return false;
		} // IsValidSqlType
	} // SqlCeColumnType
} // Dallerex.DesktopSqlCe
