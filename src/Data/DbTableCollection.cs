using System.Collections;
using System.Collections.Generic;

namespace Dallerex.Data
{
	/// <summary>
	/// Represents a collection of DbTable objects.
	/// </summary>
	public class DbTableCollection : IList
	{
        protected List<DbTable> m_dbTables = new List<DbTable>();

		/// <summary>
		/// Create a DbTableCollection object.
		/// </summary>
		public DbTableCollection()
		{
		}

		/// <summary>
		/// Add a table to the collection.
		/// </summary>
		/// <param name="table">Table object to add.</param>
		/// <returns>Element index.</returns>
        public int Add(DbTable table)
		{
			int	i = m_dbTables.Count;

			m_dbTables.Add(table);
			return i;
		}

		/// <summary>
		/// Check for the existence of a DbTable in the collection.
		/// </summary>
		/// <param name="table">Table to add.</param>
		/// <returns>TRUE if the table is found, FALSE otherwise.</returns>
#pragma warning disable CA1725 // Parameter names should match base declaration
        public bool Contains(DbTable table)
        
        
            
#pragma warning restore CA1725 // Parameter names should match base declaration
        {
			return m_dbTables.Contains(table);
		}

		/// <summary>
		/// Check for the existence of a DbTable in the collection.
		/// </summary>
		/// <param name="strTableName">Name of table.</param>
		/// <returns>TRUE if the table is found, FALSE otherwise.</returns>
		public bool Contains(string strTableName)
		{
			return IndexOf(strTableName) != -1;
		}

		/// <summary>
		/// Get the collection index of a DbTable.
		/// </summary>
		/// <param name="table">Table to add.</param>
		/// <returns>Index of element, -1 if not found.</returns>
        public int IndexOf(DbTable table)
		{
			return m_dbTables.IndexOf(table);
		}

		/// <summary>
		/// Get the collection index of a DbTable.
		/// </summary>
		/// <param name="strTableName">Name of table.</param>
		/// <returns>Index of element, -1 if not found.</returns>
		public int IndexOf(string strTableName)
		{
			// Name lookup ignores case under the current culture, unlike the case-sensitive lookup
			// in SqlCeParameterCollection.
			System.StringComparer	comparer = System.StringComparer.CurrentCultureIgnoreCase;

			for (int i = 0; i < m_dbTables.Count; i++)
			{
				// Returns the first match, so tables whose names differ only in case cannot be
				// told apart here.
				if (comparer.Compare(strTableName, m_dbTables[i].Name) == 0)
					return i;
			}

			return -1;
		}

		/// <summary>
		/// Insert a table in the collection.
		/// </summary>
		/// <param name="index">Index at which to insert.</param>
		/// <param name="table">Table to add.</param>
#pragma warning disable CA1725 // Parameter names should match base declaration
        public void Insert(int index, DbTable table)
        
        
            
#pragma warning restore CA1725 // Parameter names should match base declaration
        {
			m_dbTables.Insert(index, table);
		}

		/// <summary>
		/// Remove a table from the collection.
		/// </summary>
		/// <param name="table">Table to remove.</param>
		public void Remove(DbTable table)
		{
			m_dbTables.Remove(table);
		}

		/// <summary>
		/// Get/set a DbTable element.
		/// </summary>
		/// <value>Gets/sets the indexed DbTable from the collection.</value>
		public DbTable this[int index]
		{
			get { return m_dbTables[index]; }
			set { m_dbTables[index] = value; }
		}

		/// <summary>
		/// Get/set a DbTable element.
		/// </summary>
		/// <value>Gets/sets the named DbTable from the collection.</value>
		public DbTable this[string strTableName]
		{
			get 
			{ 
				int	i = IndexOf(strTableName);
				if (-1 != i)
					return m_dbTables[i]; 
				else
					throw new System.ArgumentException("Table not found: " + strTableName);
			}
		}

		#region Implementation of IList

		int IList.Add(object value)
		{
            if (value is DbTable)
                return Add(value as DbTable);
            else
                throw new System.ArgumentException("Value is not a DbTable.");
        }

		/// <summary>
		/// Clear the collection.
		/// </summary>
#pragma warning disable CA1725 // Parameter names should match base declaration
        public void Clear()
        
            
#pragma warning restore CA1725 // Parameter names should match base declaration
        {
			m_dbTables.Clear();
		}

		
		bool IList.Contains(object value)
		{
            // Unlike most IList collections, these object members throw for values of the wrong
            // type rather than returning false or -1.
            if (value is DbTable)
                return Contains(value as DbTable);
            else
                throw new System.ArgumentException("Value is not a DbTable.");
        }

		int IList.IndexOf(object value)
		{
            if (value is DbTable)
                return IndexOf(value as DbTable);
            else
                throw new System.ArgumentException("Value is not a DbTable.");
        }

		void IList.Insert(int index, object value)
		{
            if (value is DbTable)
                Insert(index, value as DbTable);
            else
                throw new System.ArgumentException("Value is not a DbTable.");
        }

		/// <summary>
		/// IsFixedSize property is always false.
		/// </summary>
#pragma warning disable CA1725 // Parameter names should match base declaration
        public bool IsFixedSize
#pragma warning restore CA1725 // Parameter names should match base declaration
        {
			get { return false; }
		}

		/// <summary>
		/// IsReadOnly property is always false.
		/// </summary>
#pragma warning disable CA1725 // Parameter names should match base declaration
        public bool IsReadOnly
#pragma warning restore CA1725 // Parameter names should match base declaration
        {
			get { return false; }
		}

		void IList.Remove(object value)
		{
            if (value is DbTable)
                Remove(value as DbTable);
            else
                throw new System.ArgumentException("Value is not a DbTable.");
        }

		/// <summary>
		/// Remove a table by its index.
		/// </summary>
		/// <param name="index">Index into collection.</param>
#pragma warning disable CA1725 // Parameter names should match base declaration
        public void RemoveAt(int index)
        
            
#pragma warning restore CA1725 // Parameter names should match base declaration
        {
            m_dbTables.RemoveAt(index);
		}

		object IList.this[int index]
		{
			get { return m_dbTables[index]; }
            set
            {
                if (value is DbTable)
                    m_dbTables[index] = value as DbTable;
                else
                    throw new System.ArgumentException("Value is not a DbTable.");
            }
        }
		#endregion Implementation of IList

		#region Implementation of ICollection

		/// <summary>
		/// Always throws, so code that copies through ICollection fails on this collection.
		/// </summary>
		void ICollection.CopyTo(System.Array array, int index)
		{
			throw new System.Exception("The method or operation is not implemented.");
		}


		/// <summary>
		/// Count property.
		/// </summary>
		/// <value>Gets the Count property.</value>
#pragma warning disable CA1725 // Parameter names should match base declaration
        public int Count
        
		#pragma warning restore CA1725 // Parameter names should match base declaration
        {
			get { return m_dbTables.Count; }
		}

		/// <summary>
		/// IsSynchronized property is always false.
		/// </summary>
#pragma warning disable CA1725 // Parameter names should match base declaration
        public bool IsSynchronized
        
            
#pragma warning restore CA1725 // Parameter names should match base declaration
        {
			get { return false; }
		}

		/// <summary>
		/// SyncRoot property.
		/// </summary>
		/// <value>Gets the SyncRoot property.</value>
#pragma warning disable CA1725 // Parameter names should match base declaration
        public object SyncRoot
        
		#pragma warning restore CA1725 // Parameter names should match base declaration
        {
			get 
			{
				// Always throws; any caller that locks on SyncRoot fails.
				throw new System.Exception("The method or operation is not implemented.");
			}
		}

		#endregion Implementation of ICollection

		#region Implementation of IEnumerable

		/// <summary>
		/// Get an IEnumerator for this collection.
		/// </summary>
		/// <returns>IEnumerator object.</returns>
		public System.Collections.IEnumerator GetEnumerator()
		{
			return m_dbTables.GetEnumerator();
		}
		#endregion Implementation of IEnumerable
	}
}
