namespace Dallerex.DesktopSqlCe
{
	using System;

	/// <summary>
	/// A license created from a user name and key.
	/// </summary>
	public class License : ProductLicense
	{
		public License(string strUser, string strKey)
		{
			// Create the license.
			m_pLicense = ProductLicense.LicenseNew(strUser, strKey);

			// A zero handle from LicenseNew is treated as an allocation failure.
			if (m_pLicense == IntPtr.Zero)
				throw new OutOfMemoryException("Failed to allocated memory for License object.");

		}

		/// <summary>
		/// Destructor.
		/// </summary>
		~License()
		{
			// The base finalizer runs after this one as well. m_bIsDisposed, already set by this
			// call, makes that second Dispose(false) do nothing.
			base.Dispose(false);
		}
	}
}
