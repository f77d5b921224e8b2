/*
 * Checks the column-type mappings in both directions, and the value checks and byte encodings that
 * parameters and SqlCeConvert apply. The theory pairs each SqlDbType with its SQL name and
 * argument count and reads them back through both setters. The other facts cover the DbType
 * mapping and the conversions that throw, the OLE DB type chosen by the fixed and long flags, name
 * validation, parameter size limits and truncation, and the exact byte layouts of timestamp,
 * numeric, decimal, currency and boolean values.
 */
using System;
using System.Data;
using System.Text;
using Dallerex.Data;
using Dallerex.DesktopSqlCe;
using Xunit;

namespace Dallerex.DesktopSqlCe.Tests
{
	/// <summary>
	/// Column types, parameter values and the byte layouts sent to the device.
	/// </summary>
	public class ColumnTypeTests
	{
		/// <summary>
		/// NumArgs counts the bracketed arguments of the type name: 1 for a size as in nvarchar(n),
		/// 2 for numeric(precision,scale), 0 otherwise. Decimal maps to the name numeric.
		/// </summary>
		[Theory]
		[InlineData(SqlDbType.BigInt, "bigint", 0)]
		[InlineData(SqlDbType.Binary, "binary", 1)]
		[InlineData(SqlDbType.Bit, "bit", 0)]
		[InlineData(SqlDbType.DateTime, "datetime", 0)]
		[InlineData(SqlDbType.Decimal, "numeric", 2)]
		[InlineData(SqlDbType.Float, "float", 0)]
		[InlineData(SqlDbType.Image, "image", 0)]
		[InlineData(SqlDbType.Int, "int", 0)]
		[InlineData(SqlDbType.Money, "money", 0)]
		[InlineData(SqlDbType.NChar, "nchar", 1)]
		[InlineData(SqlDbType.NText, "ntext", 0)]
		[InlineData(SqlDbType.NVarChar, "nvarchar", 1)]
		[InlineData(SqlDbType.Real, "real", 0)]
		[InlineData(SqlDbType.SmallInt, "smallint", 0)]
		[InlineData(SqlDbType.TinyInt, "tinyint", 0)]
		[InlineData(SqlDbType.UniqueIdentifier, "uniqueidentifier", 0)]
		[InlineData(SqlDbType.VarBinary, "varbinary", 1)]
		public void SqlDbTypeAndSqlTypeNameReadBackWhatWasSet(SqlDbType sqlDbType, string strName, int nArgs)
		{
			DbColumnType type = new DbColumnType();
			type.SqlDbType = sqlDbType;
			Assert.Equal(sqlDbType, type.SqlDbType);
			Assert.Equal(strName, type.SqlTypeName);
			Assert.Equal(nArgs, type.NumArgs);

			DbColumnType named = new DbColumnType();
			// Setting ntext first makes the second assignment overwrite an earlier type, and the
			// upper-case name shows that the name setter ignores case.
			named.SqlTypeName = "ntext";
			named.SqlTypeName = strName.ToUpper();
			Assert.Equal(sqlDbType, named.SqlDbType);
			Assert.Equal(nArgs, named.NumArgs);
		}

		[Fact]
		public void DbTypeSetterAndTheConversionsThatFail()
		{
			DbColumnType type = new DbColumnType();
			type.DbType = DbType.StringFixedLength;
			Assert.Equal("nchar", type.SqlTypeName);
			// DbType.Binary maps to VarBinary, not to SqlDbType.Binary.
			type.DbType = DbType.Binary;
			Assert.Equal(SqlDbType.VarBinary, type.SqlDbType);
			type.DbType = DbType.Decimal;
			Assert.Equal(2, type.NumArgs);
			Assert.Equal(typeof(decimal), type.Type);

			// Unmapped types throw ArgumentOutOfRangeException from all three setters. A
			// DbColumnType built from OleDbType.UI2 throws InvalidOperationException only when
			// asked for its SqlDbType.
			Assert.Throws<ArgumentOutOfRangeException>(() => type.DbType = DbType.Date);
			Assert.Throws<ArgumentOutOfRangeException>(() => type.SqlDbType = SqlDbType.Xml);
			Assert.Throws<ArgumentOutOfRangeException>(() => type.SqlTypeName = "xml");
			Assert.Throws<InvalidOperationException>(() => new DbColumnType(OleDbType.UI2, true, false).SqlDbType);
		}

		[Fact]
		public void StdOleDbTypeFollowsTheFixedAndLongFlags()
		{
			// The second and third constructor arguments act as fixed and long flags. BYTES gives
			// Binary when fixed, VarBinary when neither is set and LongVarBinary when long. For
			// WSTR with both set, long wins and gives LongVarWChar.
			Assert.Equal(System.Data.OleDb.OleDbType.Binary, new DbColumnType(OleDbType.BYTES, true, false).GetStdOleDbType());
			Assert.Equal(System.Data.OleDb.OleDbType.VarBinary, new DbColumnType(OleDbType.BYTES, false, false).GetStdOleDbType());
			Assert.Equal(System.Data.OleDb.OleDbType.LongVarBinary, new DbColumnType(OleDbType.BYTES, false, true).GetStdOleDbType());
			Assert.Equal(System.Data.OleDb.OleDbType.WChar, new DbColumnType(OleDbType.WSTR, true, false).GetStdOleDbType());
			Assert.Equal(System.Data.OleDb.OleDbType.LongVarWChar, new DbColumnType(OleDbType.WSTR, true, true).GetStdOleDbType());
			Assert.Throws<InvalidOperationException>(() => new DbColumnType(OleDbType.UI2, true, false).GetStdOleDbType());
		}

		/// <summary>
		/// A sized name needs its bracketed arguments, with spaces and any case allowed. A size of
		/// 0 or 4001 fails, numeric precision 39 fails, and a scale larger than the precision (3,5)
		/// fails.
		/// </summary>
		[Theory]
		[InlineData("int", true)]
		[InlineData("NChar (10)", true)]
		[InlineData("varbinary(4000)", true)]
		[InlineData("numeric(10,2)", true)]
		[InlineData("int(4)", false)]
		[InlineData("nchar", false)]
		[InlineData("nchar(0)", false)]
		[InlineData("nvarchar(4001)", false)]
		[InlineData("numeric(10)", false)]
		[InlineData("numeric(39,2)", false)]
		[InlineData("numeric(3,5)", false)]
		[InlineData("xml", false)]
		public void ValidSqlTypeNames(string strName, bool bValid)
		{
			Assert.Equal(bValid, SqlCeColumnType.IsValidSqlTypeName(strName));
		}

		[Fact]
		public void ParameterValueMustFitTheTypeAndSize()
		{
			SqlCeParameter number = new SqlCeParameter("@n", SqlDbType.Int);
			number.Value = 5;
			// A short is refused even for an Int parameter, with InvalidOperationException, and
			// the earlier value 5 is kept.
			Assert.Throws<InvalidOperationException>(() => number.Value = (short)5);
			Assert.Equal(5, number.Value);
			number.Value = DBNull.Value;

			// Size counts characters for text and bytes for binary: three characters fit Size 3,
			// four do not, and three bytes exceed Size 2.
			SqlCeParameter text = new SqlCeParameter("@t", SqlDbType.NVarChar, 3);
			text.Value = "abc";
			Assert.Throws<InvalidOperationException>(() => text.Value = "abcd");

			SqlCeParameter bytes = new SqlCeParameter("@b", SqlDbType.VarBinary, 2);
			Assert.Throws<InvalidOperationException>(() => bytes.Value = new byte[3]);

			// Size 0 on NText sets no limit on the value.
			SqlCeParameter longText = new SqlCeParameter("@l", SqlDbType.NText, 0);
			longText.Value = "no limit";
		}

		[Fact]
		public void ParameterBytesAreCutToTheSizeOfLongTypes()
		{
			// For long types the Value setter does not enforce Size; GetBytes cuts instead. Ten
			// characters with Size 4 give the 8 UTF-16 bytes of ABCD.
			SqlCeParameter text = new SqlCeParameter("@t", SqlDbType.NText, 4);
			text.Value = "ABCDEFGHIJ";
			Assert.Equal(Encoding.Unicode.GetBytes("ABCD"), text.GetBytes());

			SqlCeParameter image = new SqlCeParameter("@i", SqlDbType.Image, 2);
			image.Value = new byte[] { 1, 2, 3 };
			Assert.Equal(new byte[] { 1, 2 }, image.GetBytes());
			// Size 0 removes the cut, so all three bytes come back.
			image.Size = 0;
			Assert.Equal(new byte[] { 1, 2, 3 }, image.GetBytes());

			// Null and DBNull both give an empty array, whatever the size.
			text.Value = null;
			Assert.Empty(text.GetBytes());
			image.Size = 2;
			image.Value = DBNull.Value;
			Assert.Empty(image.GetBytes());
		}

		[Fact]
		public void DeviceByteLayouts()
		{
			// The timestamp is 16 bytes: six shorts for year, month, day, hour, minute and second,
			// then an int at offset 12. That int is 0 here even though the time has 500
			// milliseconds.
			byte[] stamp = SqlCeConvert.GetBytes(new DateTime(2024, 12, 31, 23, 58, 59, 500), OleDbType.DBTIMESTAMP);
			Assert.Equal(16, stamp.Length);
			Assert.Equal(new short[] { 2024, 12, 31, 23, 58, 59 },
				new short[] { BitConverter.ToInt16(stamp, 0), BitConverter.ToInt16(stamp, 2), BitConverter.ToInt16(stamp, 4),
					BitConverter.ToInt16(stamp, 6), BitConverter.ToInt16(stamp, 8), BitConverter.ToInt16(stamp, 10) });
			Assert.Equal(0, BitConverter.ToInt32(stamp, 12));

			// -12.5m is 125 with scale 1. The 19-byte numeric starts with precision 3, scale 1,
			// sign byte 0 for negative, then 125 in the lowest value byte.
			byte[] numeric = SqlCeConvert.GetBytes(-12.5m, OleDbType.NUMERIC);
			Assert.Equal(19, numeric.Length);
			Assert.Equal(new byte[] { 3, 1, 0, 125, 0 }, new byte[] { numeric[0], numeric[1], numeric[2], numeric[3], numeric[4] });

			// The 16-byte decimal puts scale 1 in byte 2, the sign bit 0x80 in byte 3, and 125 as
			// a 64-bit value from offset 8.
			byte[] dec = SqlCeConvert.GetBytes(-12.5m, OleDbType.DECIMAL);
			Assert.Equal(16, dec.Length);
			Assert.Equal(new byte[] { 0, 0, 1, 0x80 }, new byte[] { dec[0], dec[1], dec[2], dec[3] });
			Assert.Equal(125L, BitConverter.ToInt64(dec, 8));

			// Currency is the value times 10,000 as a long, so 12.345 gives 123450 from a decimal
			// or a double alike.
			Assert.Equal(123450L, BitConverter.ToInt64(SqlCeConvert.GetBytes(12.345m, OleDbType.CY), 0));
			Assert.Equal(123450L, BitConverter.ToInt64(SqlCeConvert.GetBytes(12.345, OleDbType.CY), 0));
			// Booleans are two bytes: all bits set for true, zero for false.
			Assert.Equal(new byte[] { 0xFF, 0xFF }, SqlCeConvert.GetBytes(true, OleDbType.BOOL));
			Assert.Equal(new byte[] { 0, 0 }, SqlCeConvert.GetBytes(false, OleDbType.BOOL));
			// A ushort given for UI2 is refused with InvalidCastException.
			Assert.Throws<InvalidCastException>(() => SqlCeConvert.GetBytes((ushort)1, OleDbType.UI2));

			// Both 5 and 6 with 2 give 8, so the result is not a plain sum.
			Assert.Equal(8, SqlCeConvert.AddOffset(5, 2));
			Assert.Equal(8, SqlCeConvert.AddOffset(6, 2));
		}
	}
}
