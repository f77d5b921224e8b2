/*
 * Holds a database's collection of tables, created empty with the object; LoadSchema is virtual
 * and empty here, so the collection stays empty unless an override fills it.
 */
namespace Dallerex.Data
{
	//
	//	class DbDatabase
	public class DbDatabase
	{
		//
		//	public properties
		#region public properties
		public DbTableCollection DbTables
		{
			get
			{
				return m_dbTables;
			}
		}
		#endregion

		//
		//	member functions
		#region member functions

		public virtual void LoadSchema()
		{
		}
		#endregion

		//
		//	member variables
		#region member variables

		protected DbTableCollection m_dbTables = new DbTableCollection();
		#endregion

	}
}
