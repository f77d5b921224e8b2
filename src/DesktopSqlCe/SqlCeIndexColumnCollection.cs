using System;
using System.Collections;
using Dallerex.Data;

namespace Dallerex.DesktopSqlCe
{
	/// <summary>
	/// Represents a collection of columns that participate in a certain index.
	/// </summary>
	public class SqlCeIndexColumnCollection : ICollection
	{
		/// <summary>
		/// Names are stored lower-cased, so lookups ignore case. The map holds each name's position
		/// in m_arrColumn.
		/// </summary>
		private Hashtable m_mapIndex;
		private ArrayList m_arrColumn;

		/// <summary>
		/// A new collection of index columns.
		/// </summary>
		public SqlCeIndexColumnCollection()
		{
			m_mapIndex = new Hashtable();
			m_arrColumn = new ArrayList();
		}

		/// <summary>
		/// Remove all columns from the collection.
		/// </summary>
		public void Clear()
		{
			m_mapIndex.Clear();
			m_arrColumn.Clear();
		}

		/// <summary>
		/// Add a column to the collection.
		/// </summary>
		/// <param name="colIdx"></param>
		public void Add(SqlCeIndexColumn colIdx)
		{
			string strIdx = colIdx.Name.ToLower();

			int iCol = m_arrColumn.Count;
			// Hashtable.Add throws on a duplicate name, ignoring case, before the list changes, so
			// the map and list stay in step.
			m_mapIndex.Add(strIdx, iCol);
			m_arrColumn.Add(colIdx);
		}

		/// <summary>
		/// Get or set a column by its position in the collection.
		/// </summary>
		public SqlCeIndexColumn this[int iIndex]
		{
			get { return (SqlCeIndexColumn) m_arrColumn[iIndex]; }
			set
			{
				string strIdx = value.Name.ToLower();
				string strOld = this[iIndex].Name.ToLower();
				// The old name leaves the map. Like Add, a name held at another position throws
				// before anything changes.
				if (strIdx != strOld)
				{
					m_mapIndex.Add(strIdx, iIndex);
					m_mapIndex.Remove(strOld);
				}
				m_arrColumn[iIndex] = value;
			}
		}

		/// <summary>
		/// Get or set a column by the name under which it was added.
		/// </summary>
		public SqlCeIndexColumn this[string strColName]
		{
			get
			{
				string strIdx = strColName.ToLower();
				// For an unknown name the Hashtable returns null, and unboxing it throws
				// NullReferenceException.
				int iCol = (int) m_mapIndex[strIdx];
				return (SqlCeIndexColumn) m_arrColumn[iCol];
			}
			set
			{
				string strIdx = strColName.ToLower();
				int iCol = (int) m_mapIndex[strIdx];
				this[iCol] = value;
			}
		}

		public bool Contains(string strColumnName)
		{
			return m_mapIndex.Contains(strColumnName.ToLower());
		}

#region ICollection Members

		public bool IsSynchronized
		{
			get{ return m_arrColumn.IsSynchronized; }
		}

		public int Count
		{
			get { return m_arrColumn.Count; }
		}

		public void CopyTo(System.Array array, int index)
		{
			m_arrColumn.CopyTo(array, index);
		}

		public object SyncRoot
		{
			get { return m_arrColumn.SyncRoot; }
		}
		#endregion
		#region IEnumerable Members

		public IEnumerator GetEnumerator()
		{
			return m_arrColumn.GetEnumerator();
		}

		#endregion
	}
}
