/*
 * Wraps an untyped DbTableCollection so that callers see its tables as T. Every typed member
 * forwards to the wrapped collection. The object-based IList members first check that the value is
 * a T and then call the typed overloads. No tables are stored here, so this wrapper and any other
 * holder of the same DbTableCollection see the same contents.
 */
using System;
using System.Collections;

namespace Dallerex.Data
{
	public class TypedTableCollection<T> : IList, ICollection, IEnumerable
		where T : DbTable
	{
		/// <summary>
		/// The shared backing store. It is set once by the constructor and never replaced, so every
		/// member reads the same collection.
		/// </summary>
		DbTableCollection m_tables;

		public TypedTableCollection(DbTableCollection tables)
		{
			m_tables = tables;
		}

		public int Add(T table)
		{
			return m_tables.Add(table);
		}

		public bool Contains(T table)
		{
			return m_tables.Contains(table);
		}

		public bool Contains(string strTableName)
		{
			return m_tables.Contains(strTableName);
		}

		public int IndexOf(T table)
		{
			return m_tables.IndexOf(table);
		}

		public int IndexOf(string strTableName)
		{
			return m_tables.IndexOf(strTableName);
		}

		public void Insert(int index, T table)
		{
			m_tables.Insert(index, table);
		}

		public void Remove(T table)
		{
			m_tables.Remove(table);
		}

		public T this[int index]
		{
			get
			{
				// The 'as' cast yields null instead of throwing when the entry is a DbTable that
				// is not a T, for example a table added through the DbTableCollection directly.
				return m_tables[index] as T;
			}
		}

		public T this[string strTableName]
		{
			get
			{
				return m_tables[strTableName] as T;
			}
		}

		int IList.Add(object value)
		{
			// Values that are not T are rejected before forwarding, so this wrapper only passes T
			// on to the backing collection. A null value also fails the 'is' test and throws.
			if (value is T)
				return Add(value as T);
			throw new ArgumentException("Value is not a DbTable-derived type.");
		}

		public void Clear()
		{
			m_tables.Clear();
		}

		bool IList.Contains(object value)
		{
			if (value is T)
				return Contains(value as T);
			throw new ArgumentException("Value is not a DbTable-derived type.");
		}

		int IList.IndexOf(object value)
		{
			if (value is T)
				return IndexOf(value as T);
			throw new ArgumentException("Value is not a DbTable-derived type.");
		}

		void IList.Insert(int index, object value)
		{
			if (value is T)
				Insert(index, value as T);
			else
				throw new ArgumentException("Value is not a DbTable-derived type.");
		}

		public bool IsFixedSize
		{
			get
			{
				return m_tables.IsFixedSize;
			}
		}

		public bool IsReadOnly
		{
			get
			{
				return m_tables.IsReadOnly;
			}
		}

		void IList.Remove(object value)
		{
			if (value is T)
				Remove(value as T);
			else
				throw new ArgumentException("Value is not a DbTable-derived type.");
		}

		public void RemoveAt(int index)
		{
			m_tables.RemoveAt(index);
		}

		object IList.this[int index]
		{
			get
			{
				// Returns the raw entry without the T cast, unlike the typed indexer, while the
				// setter below still accepts only T.
				return m_tables[index];
			}
			set
			{
				if (value is T)
					m_tables[index] = value as T;
				else
					throw new ArgumentException("Value is not a DbTable-derived type.");
			}
		}

		public void CopyTo(Array array, int index)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public int Count
		{
			get
			{
				return m_tables.Count;
			}
		}

		public bool IsSynchronized
		{
			get
			{
				return m_tables.IsSynchronized;
			}
		}

		public object SyncRoot
		{
			get
			{
				throw new Exception("The method or operation is not implemented.");
			}
		}

		public IEnumerator GetEnumerator()
		{
			return m_tables.GetEnumerator();
		}
	}
}
