using System;
using System.Data;
using System.Data.Common;
using System.Collections;

namespace Dallerex.DesktopSqlCe
{
	/// <summary>
	/// SqlCeParameterCollection class.
	/// </summary>
	public class SqlCeParameterCollection :  DbParameterCollection
	{
		#region Member variables

		/// <summary>
		/// The list holds only SqlCeParameter objects when added through Add, but Insert and the
		/// indexer setters store whatever they are given.
		/// </summary>
		ArrayList				m_arrPar = new ArrayList();

		#endregion Member variables

		#region Constructors

		/// <summary>
		/// SqlCeParameterCollection constructor.
		/// </summary>
		public SqlCeParameterCollection()
		{
		}

		#endregion Constructors

		#region Methods

		/// <summary>
		/// Adds an SqlCeParameter to the collection.
		/// </summary>
		/// <param name="value">SqlCeParameter value to add.</param>
		/// <returns>Index of element added.</returns>
		public override int Add(object value)
		{
			// The object overload rejects anything but an SqlCeParameter, so AddRange with a mixed
			// array throws partway, keeping the items added before it.
			if (value is SqlCeParameter)
				return m_arrPar.Add(value);
			else
				throw new ArgumentException("Value is not an SqlCeParameter object");
		}

		/// <summary>
		/// Adds an SqlCeParameter to the collection.
		/// </summary>
		/// <param name="param">SqlCeParameter to add.</param>
		/// <returns>Index of element added.</returns>
		public int Add(SqlCeParameter param)
		{
			// Duplicate names are not checked; name lookups then find only the first match.
			return m_arrPar.Add(param);
		}

		/// <summary>
		/// Adds an SqlCeParameter to the collection.
		/// </summary>
		/// <param name="strParameterName">Name of parameter to add.</param>
		/// <param name="sqlDbType">SQL database type.</param>
		/// <param name="nSize">Parameter size.</param>
		/// <returns>Index of element added.</returns>
        public int Add(string strParameterName, SqlDbType sqlDbType, int nSize)
		{
			SqlCeParameter p = new SqlCeParameter(strParameterName, sqlDbType, nSize);
			return Add(p);
		}

		/// <summary>
		/// Adds an SqlCeParameter to the collection.
		/// </summary>
		/// <param name="strParameterName">Name of parameter to add.</param>
		/// <param name="sqlDbType">SQL database type.</param>
		/// <param name="nSize">Parameter size.</param>
		/// <param name="strColumn">Source column.</param>
		/// <returns>Index of element added.</returns>
        public int Add(string strParameterName, SqlDbType sqlDbType, int nSize, string strColumn)
		{
			SqlCeParameter p = new SqlCeParameter(strParameterName, sqlDbType, nSize, strColumn);
			return Add(p);
		}


		#endregion Methods

		#region Properties

		/// <summary>
		/// Value of a parameter.
		/// </summary>
		/// <value>Gets or sets the given parameter.</value>
		public SqlCeParameter this[string strParameterName]
		{
			get 
			{
				// Name lookup is an exact, case-sensitive comparison.
				int	n = IndexOf(strParameterName);
				if (n == -1)
					throw new ArgumentOutOfRangeException("strParameterName", strParameterName, "Parameter name not found.");
				return m_arrPar[n] as SqlCeParameter; 
			}
			set
			{
				int	n = IndexOf(strParameterName);
				if (n == -1)
					throw new ArgumentOutOfRangeException("strParameterName", strParameterName, "Parameter name not found.");
				// The replacement can carry a different name, so a later lookup by the old name
				// may fail.
				m_arrPar[n] = value; 
			}
		}
		

		/// <summary>
		/// Value of a parameter.
		/// </summary>
		/// <value>Gets or sets the given parameter.</value>
		public SqlCeParameter this[int iIndex]
		{
			get { return m_arrPar[iIndex] as SqlCeParameter; }
			set { m_arrPar[iIndex] = value; }
		}

		#endregion Properties


		#region Implementation of DbParameterCollection class
		/// <summary>
		/// Removes a parameter by its name.
		/// </summary>
		/// <param name="strParameterName">Name of paramter to remove.</param>
		public override void RemoveAt(string strParameterName)
		{
			// An unknown name is ignored, while RemoveAt(int) throws on a bad index.
			int	n = IndexOf(strParameterName);
			if (n != -1)
				m_arrPar.RemoveAt(n);
		}

		/// <summary>
		/// Removes a parameter by its index.
		/// </summary>
		/// <param name="index">Index of paramter to remove.</param>
		public override void RemoveAt(int index)
		{
			m_arrPar.RemoveAt(index);
		}
				
		/// <summary>
		/// Returns TRUE if this collection contains a parameter with the given name.
		/// </summary>
		/// <param name="strParameterName">Parameter name.</param>
		/// <returns>TRUE if the collection contains the parameter.</returns>
		public override bool Contains(string strParameterName)
		{
			return IndexOf(strParameterName) != -1;
		}

		/// <summary>
		/// Gets index of parameter in collection.
		/// </summary>
		/// <param name="strParameterName">Name of parameter.</param>
		/// <returns>Index of parameter.</returns>
		public override int IndexOf(string strParameterName)
		{
			for (int i = 0; i < m_arrPar.Count; i++)
			{
				// Assumes every element is an SqlCeParameter; a non-parameter stored through
				// Insert gives null here and throws on the next line.
				SqlCeParameter p = m_arrPar[i] as SqlCeParameter;
				if (p.ParameterName == strParameterName) 
					return i;
			}
			return -1;
		}

		/// <summary>
		/// IsReadOnly property is always false.
		/// </summary>
		public override bool IsReadOnly
		{
			get { return false; }
		}	

		/// <summary>
		/// Inserts a value into the collection.
		/// </summary>
		/// <param name="index">Index to insert at.</param>
		/// <param name="value">Value to insert.</param>
		public override void Insert(int index, object value)
		{
			// No type check, unlike Add(object).
			m_arrPar.Insert(index, value);
		}

		/// <summary>
		/// Removes value from the collection.
		/// </summary>
		/// <param name="value">Value to remove.</param>
		public override void Remove(object value)
		{
			m_arrPar.Remove(value);
		}
		
		/// <summary>
		/// Clears the collection.
		/// </summary>
		public override void Clear()
		{
			m_arrPar.Clear();
		}

		/// <summary>
		/// IndFixedSize property is always false.
		/// </summary>
		public override bool IsFixedSize
		{
			get { return false; }
		}

		/// <summary>
		/// IsSynchronized property.
		/// </summary>
		/// <value>Gets IsSynchronized property.</value>
		public override bool IsSynchronized
		{
			get { return m_arrPar.IsSynchronized; }
		}

		/// <summary>
		/// Gets number of items in array.
		/// </summary>
		public override int Count 
		{
			get { return m_arrPar.Count; }
		}	

		/// <summary>
		/// Copies collection data.
		/// </summary>
		/// <param name="array">Array that receives data.</param>
		/// <param name="index">Index into first array.</param>
		public override void CopyTo(Array array, int index)
		{
			m_arrPar.CopyTo(array, index);
		}

		/// <summary>
		/// SyncRoot property.
		/// </summary>
		/// <value>Gets the SyncRoot property.</value>
		public override object SyncRoot
		{
			get { return m_arrPar.SyncRoot; }
		}

		/// <summary>
		/// Gets an enumerator for this collection.
		/// </summary>
		/// <returns>Enumerator object.</returns>
		public override IEnumerator GetEnumerator()
		{
			return m_arrPar.GetEnumerator();
		}

		/// <summary>
		/// Adds a range of parameters to the collection.
		/// </summary>
		/// <param name="values">Values to add.</param>
		public override void AddRange(Array values)
		{
			foreach (object value in values)
				Add(value);
		}

		/// <summary>
		/// Returns TRUE if the parameter collection contaisn the given value.
		/// </summary>
		/// <param name="value">Value to check.</param>
		/// <returns>TRUE if found.</returns>
		public override bool Contains(object value)
		{
			SqlCeParameter p = value as SqlCeParameter;
			// Matches by name, not by reference, so another parameter object with the same name
			// counts as contained; IndexOf(object) and Remove(object) use reference equality.
			return (p != null) ? Contains(p.ParameterName) : false;
		}

		/// <summary>
		/// GetParameter method.
		/// </summary>
		/// <param name="parameterName">Name of parameter.</param>
		/// <returns>Parameter object.</returns>
		protected override DbParameter GetParameter(string parameterName)
		{
			throw new Exception("The method GetParameter is not implemented.");
		}

		/// <summary>
		/// GetParameter method.
		/// </summary>
		/// <param name="index">Index of parameter.</param>
		/// <returns>Parameter object.</returns>
		protected override DbParameter GetParameter(int index)
		{
			return m_arrPar[index] as SqlCeParameter;
		}

		/// <summary>
		/// Gets index of an item in the collection.
		/// </summary>
		/// <param name="value">Value to index.</param>
		/// <returns>Index of item.</returns>
		public override int IndexOf(object value)
		{
			return m_arrPar.IndexOf(value);
		}

		/// <summary>
		/// SetParameter method.
		/// </summary>
		/// <param name="parameterName">Name of parameter.</param>
		/// <param name="value">Parameter object.</param>
		protected override void SetParameter(string parameterName, DbParameter value)
		{
			throw new Exception("The method SetParameter is not implemented.");
		}

		/// <summary>
		/// SetParameter method.
		/// </summary>
		/// <param name="index">Index of paramter.</param>
		/// <param name="value">Parameter object.</param>
		protected override void SetParameter(int index, DbParameter value)
		{
			throw new Exception("The method SetParameter is not implemented.");
		}

		#endregion Implementation of DbParameterCollection class
	}
}
