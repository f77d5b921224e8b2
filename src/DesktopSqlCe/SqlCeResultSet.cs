/*
 * Presents a SqlCeRowset as a SqlCeDataReader and adds the IEnumerable and IListSource interfaces
 * to it. Only code inside the library can create one, through the internal constructor.
 */
using System;
using System.Collections;
using System.ComponentModel;

namespace Dallerex.DesktopSqlCe
{
	public class SqlCeResultSet : SqlCeDataReader, IEnumerable, IListSource 
	{
		internal SqlCeResultSet(SqlCeRowset rowset) :
			base(rowset)
		{

		}

		public bool ContainsListCollection
		{
			get 
			{
				throw new Exception("The method or operation is not implemented.");
			}
		}

		public System.Collections.IList GetList()
		{
			throw new Exception("The method or operation is not implemented.");
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			throw new Exception("The method or operation is not implemented.");
		}
	}
}
