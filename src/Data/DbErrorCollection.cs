/*
 * Keeps DbError objects in a list, in the order they are added, and exposes them by index, count
 * and enumeration through the non-generic ICollection interface. It reports itself as not
 * synchronized and its SyncRoot is null, so callers cannot lock on SyncRoot.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Dallerex.Data
{
	public class DbErrorCollection : ICollection
	{
		#region ICollection Members

		public void Add(DbError error)
		{
			m_errors.Add(error);
		}

		public DbError this[Int32 iIndex]
		{
			get
			{
				// An index outside 0..Count-1 throws from the underlying list.
				return m_errors[iIndex];
			}
		}

		public void CopyTo(Array array, Int32 index)
		{
			// Any other array type takes the errors as objects, or throws if it cannot hold them.
			if(array is DbError[])
			{
				DbError[] dbErrors = array as DbError[];
				m_errors.CopyTo(dbErrors, index);
			}
			else
				((ICollection) m_errors).CopyTo(array, index);
		}

		public Int32 Count
		{
			get
			{
				return m_errors.Count;
			}
		}

		public Boolean IsSynchronized
		{
			get
			{
				return false;
			}
		}

		public Object SyncRoot
		{
			get
			{
				return null;
			}
		}
		#endregion

		#region IEnumerable Members

		public IEnumerator GetEnumerator()
		{
			return m_errors.GetEnumerator();
		}
		#endregion

		/// <summary>
		/// The capacity of 16 only sizes the first buffer; the list grows past it as errors are
		/// added.
		/// </summary>
		private List<DbError> m_errors = new List<DbError>(16);
	}
}
