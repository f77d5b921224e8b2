#region ***** namespaces & assemblies

using System;
#endregion

namespace Dallerex.Data
{
	/// <summary>
	/// Base for all data-related exceptions.
	/// </summary>
	public class DbException : Exception
	{
		/// <summary>
		/// The collection is created once, so Errors is never null and callers can add to it
		/// without allocating.
		/// </summary>
		protected DbErrorCollection m_errors = new DbErrorCollection();
		
		// Public constructors....................................
		
		/// <summary>
		/// Default constructor.
		/// </summary>
		public DbException()
		{
		} // DbException
		
		/// <summary>
		/// Convenience constructor.
		/// </summary>
		/// <param name="strMessage">Message</param>
		public DbException( string strMessage ) : base( strMessage )
		{
		} // DbException
		
		/// <summary>
		/// Constructor with inner exception.
		/// </summary>
		/// <param name="strMessage">Message</param>
		/// <param name="innerException">Inner exception</param>
		public DbException( string strMessage, Exception innerException ) : base( strMessage, innerException )
		{
		} // DbException
		
		#region Public Properties
		
		/// <summary>
		/// Gets a reference to the collection of errors contained.
		/// </summary>
		public DbErrorCollection Errors
		{
			get { return m_errors; }
		} // Errors
		#endregion
	} // DbException
} // Dallerex.Data
