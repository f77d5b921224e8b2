namespace Dallerex.DesktopSqlCe
{
	using System;
	using System.Collections;
	using System.Collections.Generic;

	/// <summary>
	/// A collection of SqlCeForeignKey objects.
	/// </summary>
	public class SqlCeForeignKeyCollection : IList
	{	
		/// <summary>
		/// Add does not check names or duplicates, so two keys may share a name. Name lookups then
		/// return the first match.
		/// </summary>
		private List<SqlCeForeignKey> m_list = new List<SqlCeForeignKey>();
		

		public SqlCeForeignKeyCollection()
		{
		}

		
		public void Clear()
		{
			m_list.Clear();
		}


		/// <summary>
		/// Check if the collection contains a particular constraint.
		/// </summary>
		/// <param name="strForKeyName">The name of the foreign key constraint.</param>
		public bool Contains(string strForKeyName)
		{
			// The match is case-insensitive through current-culture lowering. A null name throws
			// NullReferenceException here.
			strForKeyName = strForKeyName.ToLower();
		
			for (int i=0; i<m_list.Count; i++)
			{
				if (m_list[i].Name.ToLower() == strForKeyName)
				{
					return true;
				}
			}

			return false;
		}


		/// <summary>
		/// Finds the index of a foreign key in the collection.
		/// </summary>
		/// <param name="fk">The foreign key whose index should be found.</param>
		public int IndexOf(SqlCeForeignKey fk)
		{
			for (int i = 0; i < m_list.Count; ++i)
			{
				// Matches only the same instance, not an equal-looking key.
				if (object.ReferenceEquals(m_list[i], fk))
				{
					return i;
				}
			}
	
			return -1;
		}
		

		/// <summary>
		/// Finds the index of a foreign key in the collection.
		/// </summary>
		/// <param name="strName">Name of the foreign key whose index should be returnd.</param>
		public int IndexOf(string strName)
		{
			// Current-culture, case-insensitive match. A null strName does not throw; it simply
			// matches no named key. Returns -1 when nothing matches.
			StringComparer x = StringComparer.CurrentCultureIgnoreCase;

			for (int i=0; i<m_list.Count; i++)
			{
				if (x.Compare(strName, m_list[i].Name) == 0)
					return i;
			}

			return -1;
		}


		/// <summary>
		/// Adds a new SqlCeForeignKey object to the collection.
		/// </summary>
		/// <param name="forKey">The SqlCeForeignKey to add.</param>
		public int Add(SqlCeForeignKey forKey)
		{
			// The count before appending is the index the new key will occupy. For example, a
			// collection of 3 returns 3.
			int nIdx = m_list.Count;
			m_list.Add(forKey);
			return nIdx;
		}
		

		/// <summary>
		/// Inserts a SqlCeForeignKey in the specified index.
		/// </summary>
		/// <param name="index">The index at which the foreign key should be inserted.</param>
		/// <param name="fk">The foreign key that should be inserted.</param>
		public void Insert(int index, SqlCeForeignKey fk)
		{
			m_list.Insert(index, fk);
		}


		/// <summary>
		/// Removes a SqlCeForeignKey from the collection.
		/// </summary>
		/// <param name="forKey">The SqlCeForeignKey to remove.</param>
		public void Remove(SqlCeForeignKey forKey)
		{
			m_list.Remove(forKey);
		}
		

		/// <summary>
		/// Returns the SqlCeForeignKey at the specified index.
		/// </summary>
		public SqlCeForeignKey this[int iIndex]
		{
			get
			{
				return m_list[iIndex];
			}
			
			set
			{
				m_list[iIndex] = value;
			}
		}


		/// <summary>
		/// Returns the SqlCeForeignKey with the specified name.
		/// </summary>
		public SqlCeForeignKey this[string strForKeyName]
		{
			get
			{
				// An unknown name gives -1, and m_list[-1] throws ArgumentOutOfRangeException. The
				// setter therefore never adds a key; it only replaces an existing one.
				int i = IndexOf(strForKeyName);
				return m_list[i];
			}
	
			set
			{
				int i = IndexOf(strForKeyName);
				m_list[i] = value;
			}
		}


		/// <summary>
		/// Checks if a given SqlCeForeignKey object already exists in the collection.
		/// </summary>
		/// <param name="fk">The SqlCeForeignKey for which to check.</param>
		/// <returns>
		/// If the given SqlCeForeignKey object exists in the collection, true, otherwise
		/// false.
		/// </returns>
		public bool Contains(SqlCeForeignKey fk)
		{
			return m_list.Contains(fk);
		}
		
		
		#region IList Interface

		/// <summary>
		/// Adds a new SqlCeForeignKey object to the collection.
		/// </summary>
		/// <param name="value">The SqlCeForeignKey to add.</param>
		int IList.Add(object value)
		{
			// Any value that is not a SqlCeForeignKey, including null, throws, because "is" is
			// false for null.
			if (value is SqlCeForeignKey)
				return Add(value as SqlCeForeignKey);
			else
				throw new Exception("Parameter is not a SqlCeForeignKey.");
		}

		
		/// <summary>
		/// Check if the collection contains the specified SqlCeForeignKey object.
		/// </summary>
		/// <param name="value">The SqlCeForeignKey to check for.</param>
		public bool Contains(object value)
		{
			// Unlike the other IList members, a value of the wrong type returns false instead of
			// throwing.
			if (value is SqlCeForeignKey)
				return m_list.Contains(value as SqlCeForeignKey);
			else
				return false;
		}


		/// <summary>
		/// Finds the index of a SqlCeForeignKey object in the collection.
		/// </summary>
		/// <param name="value">The SqlCeForeignKey object to find.</param>
		int IList.IndexOf(object value)
		{
			if (value is SqlCeForeignKey)
				return IndexOf(value as SqlCeForeignKey);
			else
				throw new Exception("Parameter is not a SqlCeForeignKey.");
		}
		
		
		/// <summary>
		/// Inserts a SqlCeForeignKey object in the specified index.
		/// </summary>
		/// <param name="index">The index at which the SqlCeForeignKey object should be inserted.</param>
		/// <param name="value">The SqlCeForeignKey object that should be inserted.</param>
		void IList.Insert(int index, object value)
		{
			if (value is SqlCeForeignKey)
				Insert(index, value as SqlCeForeignKey);
			else
				throw new Exception("Parameter is not a SqlCeForeignKey.");
		}


		/// <summary>
		/// Gets a value indicating if the collection has a fixed size.
		/// </summary>
		public bool IsFixedSize
		{
			get
			{
				return false;
			}
		}


		/// <summary>
		/// Gets a value indicating if the collection is read-only.
		/// </summary>
		public bool IsReadOnly
		{
			get
			{
				return false;
			}
		}


		/// <summary>
		/// Removes a SqlCeForeignKey object from the collection.
		/// </summary>
		/// <param name="value">The SqlCeForeignKey object to remove.</param>
		void IList.Remove(object value)
		{
			if (value is SqlCeForeignKey)
				m_list.Remove(value as SqlCeForeignKey);
			else
				throw new Exception("Parameter is not a SqlCeForeignKey.");
		}
		
		
		/// <summary>
		/// Removes a SqlCeForeignKey object at a given index.
		/// </summary>
		/// <param name="index">The index from where a SqlCeForeignKey object should be removed.</param>
		public void RemoveAt(int index)
		{
			m_list.RemoveAt(index);
		}


		/// <summary>
		/// Gets or sets a SqlCeForeignKey at the specified index.
		/// </summary>
		object IList.this[int index]
		{
			get
			{
				return m_list[index];
			}
			set
			{
				// Values of the wrong type, and null, are ignored without error and leave the slot
				// unchanged.
				if (value is SqlCeForeignKey)
					m_list[index] = value as SqlCeForeignKey;
			}
		}

		#endregion

		#region ICollection Interface

		/// <summary>
		/// Not implemented
		/// </summary>
		/// <param name="array"></param>
		/// <param name="index"></param>
		void ICollection.CopyTo(Array array, int index)
		{
			// Always throws, so callers that copy through ICollection cannot use this collection.
			throw new Exception("The method or operation is not implemented.");
		}


		/// <summary>
		/// Gets the number of SqlCeForeignKey objects in the collection.
		/// </summary>
		public int Count
		{
			get
			{
				return m_list.Count;
			}
		}


		/// <summary>
		/// Gets a value indicating that access to the collection is not synchronized.
		/// </summary>
		public bool IsSynchronized
		{
			get
			{
				return false;
			}
		}


		/// <summary>
		/// Not implemented
		/// </summary>
		public object SyncRoot
		{
			get
			{
				// Always throws, so callers cannot lock on this collection through SyncRoot.
				throw new Exception("The method or operation is not implemented.");
			}
		}

		#endregion
		#region IEnumerable Interface
		
		/// <summary>
		/// Gets an enumerator for the collection.
		/// </summary>
		public System.Collections.IEnumerator GetEnumerator()
		{
			// This is the list's own enumerator. Adding or removing keys during enumeration makes
			// the next MoveNext throw InvalidOperationException.
			return m_list.GetEnumerator();
		}

		#endregion
	}
}
