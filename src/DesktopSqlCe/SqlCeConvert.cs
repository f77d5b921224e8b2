using System;
using System.Collections.Generic;
using System.Text;
using Dallerex.Data;
using System.Data.SqlTypes;

namespace Dallerex.DesktopSqlCe
{
    /// <summary>
    /// Helper class to convert from DateTime to byte array
    /// </summary>
    public class SqlCeConvert
    {
	    /// <summary>
        /// Turn a DateTime to a SqlCe DBTIMESTAMP data
        /// </summary>
        /// <returns>byte[]</returns>
        public static byte[] GetBytes(DateTime dt)
        {
            // Layout: year, month, day, hour, minute and second as 2-byte values at offsets 0 to
            // 10, then a 4-byte fraction at 12. BitConverter uses machine byte order, so month 12
            // becomes 0C 00 on little-endian.
            byte[] data = new byte[16];
            byte[] year = BitConverter.GetBytes((short)dt.Year);
            byte[] month = BitConverter.GetBytes((short)dt.Month);
            byte[] day = BitConverter.GetBytes((short)dt.Day);
            byte[] hour = BitConverter.GetBytes((short)dt.Hour);
            byte[] minute = BitConverter.GetBytes((short)dt.Minute);
            byte[] second = BitConverter.GetBytes((short)dt.Second);
            // GetBytes(0) takes an int, giving the 4 bytes for offsets 12 to 15. Sub-second time
            // is always written as zero.
            byte[] fsecond = BitConverter.GetBytes(0);

            year.CopyTo(data, 0);
            month.CopyTo(data, 2);
            day.CopyTo(data, 4);
            hour.CopyTo(data, 6);
            minute.CopyTo(data, 8);
            second.CopyTo(data, 10);
            fsecond.CopyTo(data, 12);

            return data;
        }

        /// <summary>
        /// Turn a Guid to a byte[] type
        /// </summary>
        /// <returns>byte[]</returns>
        public static byte[] GetBytes(Guid guid)
        {
            return guid.ToByteArray();
        }

        /// <summary>
        /// Turn a decimal to bytes
        /// </summary>
        /// <param name="d">decimal</param>
        public static byte[] GetBytes(decimal d)
        {
            // The DECIMAL layout that SqlCeRowset.GetDecimal reads: scale in byte 2, sign in byte
            // 3 (0x80 for negative), the high 32 bits at offset 4, and the low and middle 32 bits
            // at offsets 8 and 12. These are the four words of decimal.GetBits, flags first.
            int[] bits = decimal.GetBits(d);
            byte[] data = new byte[16];
            BitConverter.GetBytes(bits[3]).CopyTo(data, 0);
            BitConverter.GetBytes(bits[2]).CopyTo(data, 4);
            BitConverter.GetBytes(bits[0]).CopyTo(data, 8);
            BitConverter.GetBytes(bits[1]).CopyTo(data, 12);
            return data;
        }

        /// <summary>
        /// Convert a decimal value to DBNumeric type
        /// First two bytes are precision and scale
        /// Third byte is sign
        /// Next 16 bytes are number
        /// </summary>
        /// <param name="d">decimal</param>
        /// <returns>DBNumeric byte sequence</returns>
        public static byte[] GetDbNumeric(decimal d)
        {
            SqlDecimal sql = new SqlDecimal(d);
            // 19 bytes = precision + scale + sign + 16-byte magnitude. Sign is 1 for zero or
            // positive, 0 for negative. For -12.5: precision 3, scale 1, sign 0, magnitude 125.
            byte[] data = new byte[19];
            data[0] = sql.Precision;
            data[1] = sql.Scale;
            data[2] = sql.IsPositive ? (byte)1 : (byte)0;
            sql.BinData.CopyTo(data, 3);
            return data;
        }

        /// <summary>
        /// Convert a decimal value to DBNumeric type
        /// First two bytes are precision and scale
        /// Third byte is sign
        /// Next 16 bytes are number
        /// </summary>
        /// <param name="d">decimal</param>
        /// <returns>DBNumeric byte sequence</returns>
        public static byte[] GetDbNumeric(double d)
        {
            SqlDecimal sql = new SqlDecimal(d);
            byte[] data = new byte[19];
            data[0] = sql.Precision;
            data[1] = sql.Scale;
            data[2] = sql.IsPositive ? (byte)1 : (byte)0;
            sql.BinData.CopyTo(data, 3);
            return data;
        }

        /// <summary>
        /// Gets a string field from a byte[] array
        /// </summary>
        public static string GetString(byte[] data, int iIndex, int nCount)
        {
            // nCount is in bytes, not characters. A 256-byte field holds up to 128 UTF-16
            // characters, and trailing NUL padding is removed.
            string str = Encoding.Unicode.GetString(data, iIndex, nCount);
            return str.TrimEnd(new char[]{'\0'});
        }

        /// <summary>
        /// Takes a parameter value and turns it into a byte[]
        /// </summary>
        public static byte[] GetBytes(object objVal, OleDbType type)
        {
            // Each case unboxes to its exact type, so a boxed int passed for I2 throws
            // InvalidCastException. For BYTES, anything that is not a byte[] yields null.
            byte[] results;

            switch (type)
            {
                case OleDbType.UI1:
                    results = new byte[1];
                    results[0] = (byte)objVal;
                    break;

                case OleDbType.I2:
                    results = BitConverter.GetBytes((short)objVal);
                    break;

                case OleDbType.I4:
                    results = BitConverter.GetBytes((int)objVal);
                    break;

                case OleDbType.I8:
                    results = BitConverter.GetBytes((long)objVal);
                    break;

                case OleDbType.R4:
                    results = BitConverter.GetBytes((float)objVal);
                    break;

                case OleDbType.R8:
                    results = BitConverter.GetBytes((double)objVal);
                    break;

                case OleDbType.WSTR:
                    results = Encoding.Unicode.GetBytes((string)objVal);
                    break;

                case OleDbType.CY:
                    if (objVal is Decimal)
                        results = BitConverter.GetBytes((long)((decimal)objVal * 10000));
                    else
                        results = BitConverter.GetBytes((long)((double)objVal * 10000));
                    break;

                case OleDbType.GUID:
                    results = GetBytes((Guid)objVal);
                    break;

                case OleDbType.DBTIMESTAMP:
                    results = GetBytes((DateTime)objVal);
                    break;

                case OleDbType.BYTES:
                    results = objVal as byte[];
                    break;

                case OleDbType.NUMERIC:
                    if (objVal is Decimal)
                        results = GetDbNumeric((decimal)objVal);
                    else
                        results = GetDbNumeric((double)objVal);
                    break;
                case OleDbType.DECIMAL:
                    results = GetBytes((decimal)objVal);
                    break;

                case OleDbType.BOOL:
                    // A boolean is sent as a 2-byte value, FF FF for true and 00 00 for false.
                    if ((bool)objVal)
                        results = BitConverter.GetBytes((short)-1);
                    else
                        results = BitConverter.GetBytes((short)0);
                    break;

                default:
                    throw new InvalidCastException("Cannot convert type " + type.ToString());
            }
            return results;
        }

        /// <summary>
        /// Add app alignment offset, required for Windows CE data alignment
        /// </summary>
        public static int AddOffset(int nCurrent, int nAdd)
        {
            // Rounds the next index up to a multiple of 4: 5 + 2 = 7 gives 8, while 6 + 2 = 8
            // stays 8.
            int nAlignment = 4;
            int nNextIndex = (nCurrent + nAdd);
            int nMod = nNextIndex % nAlignment;

            if (nMod != 0)
                nNextIndex += nAlignment - nMod;

            return (nNextIndex);
        }

    }
}
