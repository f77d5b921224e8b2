/*
 * Holds SqlCeIndex objects in insertion order and finds them by position or by name. An ArrayList
 * keeps the order, and a Hashtable maps each lower-cased name to its list position, so name
 * lookups ignore case under the current culture. Add and Clear change both stores together.
 */
using System;
using System.Collections;

namespace Dallerex.DesktopSqlCe
{
    /// <summary>
    /// Collection of SqlCeIndex
    /// </summary>
    public class SqlCeIndexCollection: System.Collections.ICollection
    {
        private Hashtable m_mapIndex;
        private ArrayList m_arrIndex;

        /// <summary>
        /// Create a collection
        /// </summary>
        public SqlCeIndexCollection()
		{
            m_mapIndex = new Hashtable(127);
            m_arrIndex = new ArrayList(256);
        }
        
        /// <summary>
        /// Clear the items
        /// </summary>
        public void Clear()
        {
            m_mapIndex.Clear();
            m_arrIndex.Clear();
        }

        /// <summary>
        /// Return the primary key, if any otherwise null
        /// </summary>
        public SqlCeIndex GetPrimaryKey()
        {
            for (int i=0; i<m_arrIndex.Count; i++)
            {
                SqlCeIndex index = m_arrIndex[i] as SqlCeIndex;
            
                // Returns the first index marked Primary, or null when none is.
                if (index.Primary == true)
                    return index;
            }

            return null;

        }

        /// <summary>
        /// Add an index
        /// </summary>
        public void Add(SqlCeIndex index)
        {
            // Count is read before the list grows, so it is the new item's position. Adding a name
            // again points the map at the newer entry, while the older one stays in the list.
            m_mapIndex[index.Name.ToLower()] = Count;
            m_arrIndex.Add(index);
        }

        /// <summary>
        /// Get item by index
        /// </summary>
        public SqlCeIndex this[int iIndex]
        {
            get
            {
                return (SqlCeIndex)(m_arrIndex[iIndex]);
            }

            set
            {
                // Only the list slot changes; the name map keeps the names it already had.
                m_arrIndex[iIndex] = value;
            }
        }

        /// <summary>
        /// Get item by narme
        /// </summary>
        public SqlCeIndex this[string strIndexName]
        {
            get
            {
                object o;
                int iIndex;

                // A name not in the map yields null, and the unboxing cast then throws, so test
                // with Contains first.
                o = m_mapIndex[strIndexName.ToLower()];
                iIndex = (int)o;
                return (SqlCeIndex)(m_arrIndex[iIndex]);
            }

            set
            {
                object o;
                int iIndex;

                o = m_mapIndex[strIndexName.ToLower()];
                iIndex = (int)o;
                m_arrIndex[iIndex] = value;
            }
        }

        /// <summary>
        /// Contains item
        /// </summary>
        public bool Contains(string strIndexName)
        {
            // Lower-cased the same way as in Add, so "PK_Orders" and "pk_orders" find the same
            // entry.
            return m_mapIndex.Contains(strIndexName.ToLower());
        }

        #region ICollection Derived

        public bool IsSynchronized
        {
            get
            {
                return m_arrIndex.IsSynchronized;
            }
        }

        public int Count
        {
            get
            {
                return m_arrIndex.Count;
            }
        }

        public void CopyTo(System.Array array, int index)
        {
            m_arrIndex.CopyTo(array, index);
        }

        public object SyncRoot
        {
            get
            {
                return m_arrIndex.SyncRoot;
            }
        }

        public System.Collections.IEnumerator GetEnumerator()
        {
            // Enumerates the list, so items come in insertion order.
            return m_arrIndex.GetEnumerator();
        }

        #endregion
    }
}
