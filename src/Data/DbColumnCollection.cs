/*
 * Keeps an ordered list of DbColumn objects and gives typed access by position and by name, plus a
 * search for the identity column. Name searches walk the list in order using a case-insensitive
 * current-culture comparison. When names repeat or differ only by case, the first match wins. The
 * non-generic IList and ICollection members check that each value is a DbColumn and then forward
 * to the same list, so callers of either interface see one shared order.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Dallerex.Data
{
    /// <summary>
    /// Collection of DbColumn objects
    /// </summary>
    public class DbColumnCollection: IList
    {
        /// <summary>
        /// Holds the columns in insertion order. Positions returned by Add, IndexOf and
        /// FindIdentity are indexes into this list, and subclasses may change it directly.
        /// </summary>
        protected List<DbColumn> m_columns = new List<DbColumn>();

        /// <summary>
        /// Create a collection
        /// </summary>
        public DbColumnCollection()
        {
        }

        /// <summary>
        /// Add a column, returns its position
        /// </summary>
        public int Add(DbColumn column)
        {
            // The count before adding is the new column's position: with three columns, the fourth
            // gets 3.
            int iIndex = m_columns.Count;
            m_columns.Add(column);
            return iIndex;
        }

        /// <summary>
        /// Remove a column
        /// </summary>
        public void Remove(DbColumn column)
        {
            // A column not in the list is ignored, since List.Remove then just returns false.
            m_columns.Remove(column);
        }

        /// <summary>
        /// Contains column
        /// </summary>
        public bool Contains(DbColumn column)
        {
            return m_columns.Contains(column);
        }

        /// <summary>
        /// Position of a column
        /// </summary>
        public int IndexOf(DbColumn column)
        {
            return m_columns.IndexOf(column);
        }

        /// <summary>
        /// Position of a column by name, -1 if not found
        /// </summary>
        public int IndexOf(string strColumnName)
        {
            int iIndex;
            StringComparer comparer = StringComparer.CurrentCultureIgnoreCase;

            // Linear scan: "NAME", "name" and "Name" all match a column called Name, and the first
            // such column is returned.
            for (iIndex = 0; iIndex < m_columns.Count; iIndex++)
            {
                if (comparer.Compare(strColumnName, m_columns[iIndex].Name) == 0)
                    return iIndex;
            }

            return -1;
        }

        /// <summary>
        /// Position of the identity column, -1 if none
        /// </summary>
        public int FindIdentity()
        {
            // Returns the first column flagged Identity; later flagged columns are never reported.
            for (int iIndex = 0; iIndex < m_columns.Count; iIndex++)
            {
                if (m_columns[iIndex].Identity)
                    return iIndex;
            }

            return -1;
        }

        /// <summary>
        /// Find a column by name
        /// </summary>
        public int Find(string strColumnName)
        {
            return IndexOf(strColumnName);
        }

        /// <summary>
        /// Contains column by name
        /// </summary>
        public bool Contains(string strColumnName)
        {
            // Uses the same case-insensitive name search, so it agrees with Find and the string
            // indexer.
            return (IndexOf(strColumnName) != -1);
        }

        /// <summary>
        /// Get column by index
        /// </summary>
        public DbColumn this[int index]
        {
            get
            {
                return m_columns[index];
            }
        }

        /// <summary>
        /// Get column by name
        /// </summary>
        public DbColumn this[string strColumnName]
        {
            get
            {
                // An unknown name throws instead of returning null, so call Contains first when a
                // name may be absent.
                int iIndex = IndexOf(strColumnName);

                if (iIndex != -1)
                    return m_columns[iIndex];
                else
                    throw new ArgumentOutOfRangeException("Column name not found: " + strColumnName);
            }
        }

        /// <summary>
        /// Insert a column
        /// </summary>
        public void Insert(int index, DbColumn column)
        {
            m_columns.Insert(index, column);
        }

        /// <summary>
        /// Clear the items
        /// </summary>
        public void Clear()
        {
            m_columns.Clear();
        }

        /// <summary>
        /// Remove a column by position
        /// </summary>
        public void RemoveAt(int index)
        {
            m_columns.RemoveAt(index);
        }

        #region IList explicit implementations

        int IList.Add(object value)
        {
            // Null fails the is test too, so null and values of any other type throw
            // ArgumentException.
            if (value is DbColumn)
                return Add(value as DbColumn);
            else
                throw new ArgumentException("Value is not a DbColumn.");
        }

        bool IList.Contains(object value)
        {
            // Unlike the typed Contains, a null argument throws here rather than returning false.
            if (value is DbColumn)
                return m_columns.Contains(value as DbColumn);
            else
                throw new ArgumentException("Value is not a DbColumn.");
        }

        int IList.IndexOf(object value)
        {
            if (value is DbColumn)
                return m_columns.IndexOf(value as DbColumn);
            else
                throw new ArgumentException("Value is not a DbColumn.");
        }

        void IList.Insert(int index, object value)
        {
            if (value is DbColumn)
                m_columns.Insert(index, value as DbColumn);
            else
                throw new ArgumentException("Value is not a DbColumn.");
        }

        void IList.Remove(object value)
        {
            if (value is DbColumn)
                m_columns.Remove(value as DbColumn);
            else
                throw new ArgumentException("Value is not a DbColumn.");
        }

        /// <summary>
        /// Only this non-generic indexer can replace a column in place; the typed indexer is
        /// read-only.
        /// </summary>
        object IList.this[int index]
        {
            get
            {
                return m_columns[index];
            }

            set
            {
                if (value is DbColumn)
                    m_columns[index] = value as DbColumn;
                else
                    throw new ArgumentException("Value is not a DbColumn.");
            }
        }

        /// <summary>
        /// The list can grow and shrink, so neither fixed size nor read-only is reported.
        /// </summary>
        public bool IsFixedSize
        {
            get
            {
                return false;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        #endregion

        #region ICollection Derived

        /// <summary>
        /// Copies through the list's own ICollection.CopyTo, so array type and bounds are checked
        /// there.
        /// </summary>
        void ICollection.CopyTo(Array array, int index)
        {
            ((ICollection)m_columns).CopyTo(array, index);
        }

        public int Count
        {
            get
            {
                return m_columns.Count;
            }
        }

        public bool IsSynchronized
        {
            get
            {
                return false;
            }
        }

        public object SyncRoot
        {
            get
            {
                return ((ICollection)m_columns).SyncRoot;
            }
        }

        /// <summary>
        /// Hands out the list's enumerator. Adding or removing columns while enumerating makes it
        /// throw on the next step.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return m_columns.GetEnumerator();
        }

        #endregion
    }
}
