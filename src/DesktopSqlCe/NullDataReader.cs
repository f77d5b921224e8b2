/*
 * Implements IDataReader as a reader that is always empty and carries only a record count. Read
 * and NextResult return false and FieldCount is zero. Every field accessor returns a default value
 * (0, null, false, Guid.Empty or DateTime.MinValue) without looking at the index. The only state
 * is the count given to the constructor and an open flag that Close clears.
 */
using System;
using System.Data;

namespace Dallerex.DesktopSqlCe
{
	/// <summary>
	/// This is a dummy DataReader object. Primarily meant to return the same
	/// interface as SqlCeRowset when a SqlCeCommand.ExecuteNonQuery is 
	/// called.
	/// </summary>
	internal class NullDataReader : IDataReader
	{
		/// <summary>
		/// Reported unchanged by RecordsAffected; nothing changes it after construction.
		/// </summary>
		int m_nRecords = 0;
		/// <summary>
		/// Starts as open, so IsClosed is false until Close is called, and nothing reopens it.
		/// </summary>
		bool m_bOpen = true;
		public NullDataReader(int nRecords)
		{
			m_nRecords = nRecords;
		}

		public int RecordsAffected
		{
			get
			{
				return m_nRecords;
			}
		}

		public bool IsClosed
		{
			get
			{
				return ! m_bOpen;
			}
		}

		public bool NextResult()
		{
			return false;
		}

		public void Close()
		{
			m_bOpen = false;
		}

		public bool Read()
		{
			return false;
		}

		public int Depth
		{
			get
			{
				return 0;
			}
		}

		public DataTable GetSchemaTable()
		{
			return null;
		}

		/// <summary>
		/// Does nothing, so IsClosed stays false after Dispose unless Close was called first.
		/// </summary>
		public void Dispose()
		{
		}

		public int GetInt32(int i)
		{
			return 0;
		}

		public object this[string name]
		{
			get
			{
				return null;
			}
		}

		object IDataRecord.this[int i]
		{
			get
			{
				return null;
			}
		}

		public object GetValue(int i)
		{
			return null;
		}

		public bool IsDBNull(int i)
		{
			return false;
		}

		public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length)
		{
			return 0;
		}

		public byte GetByte(int i)
		{
			return 0;
		}

		public Type GetFieldType(int i)
		{
			return null;
		}

		public decimal GetDecimal(int i)
		{
			return 0;
		}

		public int GetValues(object[] values)
		{
			return 0;
		}

		public string GetName(int i)
		{
			return null;
		}

		public int FieldCount
		{
			get
			{
				return 0;
			}
		}

		public long GetInt64(int i)
		{
			return 0;
		}


		public double GetDouble(int i)
		{
			return 0;
		}

		public bool GetBoolean(int i)
		{
			return false;
		}

		public Guid GetGuid(int i)
		{
			return Guid.Empty;
		}

		public DateTime GetDateTime(int i)
		{
			return DateTime.MinValue;
		}

		public int GetOrdinal(string name)
		{
			return 0;
		}

		public string GetDataTypeName(int i)
		{
			return null;
		}

		public float GetFloat(int i)
		{
			return 0;
		}

		public IDataReader GetData(int i)
		{
			return null;
		}

		public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length)
		{
			return 0;
		}

		public string GetString(int i)
		{
			return null;
		}

		public char GetChar(int i)
		{
			return '\0';
		}

		public Int16 GetInt16(int i)
		{
			return 0;
		}

	}
}
