/*
 * Presents a shared DbColumnCollection as a list of one DbColumn subtype T. Typed members pass
 * straight through to the wrapped collection. The explicit IList members check that each value is
 * a T before forwarding and throw ArgumentException otherwise. The typed indexers cast each column
 * with `as`, so a column of another type comes back as null instead of throwing.
 */
using System;
using System.Collections;

namespace Dallerex.Data
{
	public class TypedColumnCollection<T> : IList where T : DbColumn
	{
		//
		//	constructors
		#region constructors

		public TypedColumnCollection(DbColumnCollection columns)
		{
			// The collection is kept by reference, not copied, so adds, inserts and removes
			// through this wrapper change the caller's collection and every other view of it.
			m_columns = columns;
		}
		#endregion

		//
		//	methods
		#region methods

		public Int32 Add(T column)
		{
			// Returns whatever index the wrapped collection reports for the new column.
			return m_columns.Add(column);
		}

		public Boolean Contains(T column)
		{
			return m_columns.Contains(column);
		}

		public Boolean Contains(string strColumnName)
		{
			return m_columns.Contains(strColumnName);
		}

		public Int32 IndexOf(T column)
		{
			return m_columns.IndexOf(column);
		}

		public Int32 IndexOf(string strColumnName)
		{
			return m_columns.IndexOf(strColumnName);
		}

		public void Insert(Int32 index, T column)
		{
			m_columns.Insert(index, column);
		}

		public Int32 FindIdentity()
		{
			return m_columns.FindIdentity();
		}

		public void Remove(T column)
		{
			m_columns.Remove(column);
		}

		Int32 IList.Add(Object value)
		{
			// `value is T` is false for null, so a null value throws here instead of reaching the
			// wrapped collection.
			if(value is T)
				return this.Add(value as T);
			else
				throw new ArgumentException("Value is not a DbColumn-derived type.");
		}

		public void Clear()
		{
			m_columns.Clear();
		}

		Boolean IList.Contains(Object value)
		{
			// A value of any other type throws rather than returning false, which differs from the
			// usual IList.Contains contract.
			if(value is T)
				return this.Contains(value as T);
			else
				throw new ArgumentException("Value is not a DbColumn-derived type.");
		}

		Int32 IList.IndexOf(Object value)
		{
			if(value is T)
				return this.IndexOf(value as T);
			else
				throw new ArgumentException("Value is not a DbColumn-derived type.");
		}

		void IList.Insert(Int32 index, object value)
		{
			if(value is T)
				this.Insert(index, value as T);
			else
				throw new ArgumentException("Value is not a DbColumn-derived type.");

		}

		public Boolean IsFixedSize
		{
			get
			{
				return m_columns.IsFixedSize;
			}
		}

		public Boolean IsReadOnly
		{
			get
			{
				return m_columns.IsReadOnly;
			}
		}

		void IList.Remove(object value)
		{
			if(value is T)
				this.Remove(value as T);
			else
				throw new ArgumentException("Value is not a DbColumn-derived type.");
		}

		public void RemoveAt(Int32 index)
		{
			m_columns.RemoveAt(index);
		}

		Object IList.this[int index]
		{
			get
			{
				// The untyped getter returns the column as stored, without the T cast that the
				// typed indexer applies.
				return m_columns[index];
			}
			set
			{
				throw new Exception("The method or operation is not implemented.");
			}
		}
		#endregion
		
		//
		//	interface ICollection
		#region ICollection

		void ICollection.CopyTo(Array array, Int32 index)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public Int32 Count
		{
			get
			{
				return m_columns.Count;
			}
		}

		public Boolean IsSynchronized
		{
			get
			{
				return m_columns.IsSynchronized;
			}
		}

		public Object SyncRoot
		{
			get
			{
				throw new Exception("The method or operation is not implemented.");
			}
		}
		#endregion

		//
		//	interface IEnumerable
		#region IEnumerable

		public IEnumerator GetEnumerator()
		{
			// The enumerator comes from the wrapped collection, so its items are not cast to T.
			return m_columns.GetEnumerator();
		}
		#endregion

		//
		//	public properties
		#region public properties

		public T this[int index]
		{
			get
			{
				// `as T` yields null when the column at this position is a DbColumn of another
				// type; an index out of range still throws from the wrapped collection.
				return m_columns[index] as T;
			}
		}

		public T this[string strColumnName]
		{
			get
			{
				// Gives null both when the named column is not a T and when the wrapped collection
				// returns null for the name.
				return m_columns[strColumnName] as T;
			}
		}
		#endregion

		//
		//	member variables
		private DbColumnCollection m_columns;
	}
}
