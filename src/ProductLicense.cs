namespace Dallerex
{
	using System;
	using System.Runtime.InteropServices;

	/// <summary>
	/// Provides a license for use of a product. To send this license to the device so that it may
	/// check its credentials, use the LicensePack class.
	/// </summary>
	public class ProductLicense : IDisposable
	{
		/// <summary>
		/// All entry points live in dssce, and strings are marshalled as UTF-16.
		/// </summary>
		[DllImport("dssce", EntryPoint="LicenseNew", CharSet=CharSet.Unicode)]
		protected static extern IntPtr LicenseNew(string strUser, string strKey);

		[DllImport("dssce", EntryPoint="ProdLicenseNew", CharSet=CharSet.Unicode)]
		protected static extern IntPtr ProdLicenseNew(string strProdID, string strProdName);
	
		[DllImport("dssce", EntryPoint="ProdLicenseCheck", CharSet=CharSet.Unicode)]
		protected static extern int ProdLicenseCheck(IntPtr pLicense, string strUser, string strKey);

		[DllImport("dssce", EntryPoint="LicenseDelete", CharSet=CharSet.Unicode)]
		protected static extern void LicenseDelete(IntPtr pLicense);

		/// <summary>
		/// Without MarshalAs, the bool return is read as a 4-byte Win32 BOOL.
		/// </summary>
		[DllImport("dssce", EntryPoint="LicenseIsValid", CharSet=CharSet.Unicode)]
		protected static extern bool LicenseIsValid(IntPtr pLicense);

		[DllImport("dssce", EntryPoint="LicenseUseDays", CharSet=CharSet.Unicode)]
		protected static extern int LicenseUseDays(IntPtr pLicense);

		[DllImport("dssce", EntryPoint="LicenseTrialDays", CharSet=CharSet.Unicode)]
		protected static extern int LicenseTrialDays(IntPtr pLicense);
		

		// Fields.
		private bool				m_bIsDisposed = false;
		/// <summary>
		/// Protected so that License can store the handle it creates itself.
		/// </summary>
		protected IntPtr				m_pLicense = IntPtr.Zero;

		
		/// <summary>
		/// Default constructor
		/// </summary>
		internal ProductLicense() {}

		
		/// <summary>
		/// Constructor. Creates a license for the specified product.
		/// </summary>
		/// <param name="strProdID">The external, public ID of the product.</param>
		/// <param name="strProdName">The internal, public name of the product.</param>
		public ProductLicense(string strProdID, string strProdName)
		{
			// Create the license.
			m_pLicense = ProdLicenseNew(strProdID, strProdName);

			// A zero handle from the native constructor is treated as an allocation failure.
			if (m_pLicense == IntPtr.Zero)
				throw new OutOfMemoryException("Failed to allocated memory for ProductLicense object.");
		}
	
		
		/// <summary>
		/// Gets the number of days that this license has left for use.
		/// </summary>
		public int UseDays
		{
			get
			{
				int x = LicenseUseDays(m_pLicense);
				return x;
			}
		}


		/// <summary>
		/// Gets the number of days this user may use trial versions of the product.
		/// </summary>
		public int TrialDays
		{
			get
			{
				return LicenseTrialDays(m_pLicense);
			}
		}


		/// <summary>
		/// Checks the validity of a users credentials (user and key).
		/// </summary>
		public bool CheckCredentials(string strUser, string strKey)
		{
			// Zero from the native check means the user and key were rejected.
			if (0 == ProdLicenseCheck(m_pLicense, strUser, strKey))
				return false;									// Invalid user and key.

			return true;										// Valid user and key.
		}


		/// <summary>
		/// Destructor.
		/// </summary>
		~ProductLicense()
		{
			Dispose(false);
		}


		/// <summary>
		/// Frees unmanaged and managed memory and resources.
		/// </summary>
		protected virtual void Dispose(bool bDisposing)
		{
			if (!m_bIsDisposed)
			{
				if (bDisposing)
				{
					LicenseDelete(m_pLicense);
					// Once the handle is zeroed, Ptr returns IntPtr.Zero, so a Pipe that opens
					// later passes no license.
					m_pLicense = IntPtr.Zero;
				}
			}

			m_bIsDisposed = true;
		}


		/// <summary>
		/// Determines whether or not the license designated by the key has been validated.
		/// </summary>
		public bool IsValid
		{
			get
			{
				return LicenseIsValid(m_pLicense);
			}
		}


		/// <summary>
		/// Gets the ProductLicense pointer.
		/// </summary>
		public IntPtr Ptr
		{
			get
			{
				// Pipe open calls receive this handle. The license object still owns it and
				// releases it on Dispose.
				return m_pLicense;
			}
		}

		/////////////////////////////////////////////////////////////////////////
		// Implement IDisposable.
		/// <summary>
		/// Disposes the Product license.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
