namespace Dallerex.DesktopSqlCe
{
	/// <summary>
	/// HResult structure.  Represents an HR.
	/// </summary>
	public struct HResult
	{
		HR	m_hr;

		/// <summary>
		/// HResult constructor.
		/// </summary>
		/// <param name="hr">Int value of HR.</param>
		public HResult(int hr)
		{
			m_hr = (HR) hr;
		}

		/// <summary>
		/// HResult constructor.
		/// </summary>
		/// <param name="hr">HR value.</param>
		public HResult(HR hr)
		{
			m_hr = hr;
		}

		/// <summary>
		/// Hr value.
		/// </summary>
		public HR Value
		{
			get { return m_hr; }
		}
		
		/// <summary>
		/// IsError property.
		/// </summary>
		/// <value>TRUE if this HR is an error, FALSE otherwise.</value>
		public bool IsError
		{
			// A negative HR is an error and zero or above is a status, so every value is exactly
			// one of the two.
			get { return ((int) m_hr) < 0; }
		}

		/// <summary>
		/// IsStatus property.
		/// </summary>
		/// <value>TRUE if this HR is a status value, FALSE otherwise.</value>
		public bool IsStatus
		{
			get { return ((int) m_hr) >= 0; }
		}

		/// <summary>
		/// ToString method.
		/// </summary>
		/// <returns>HR formatted as string.</returns>
		public override string ToString()
		{
			return m_hr.ToString();
		}
	}

	/// <summary>
	/// HRESULT values.
	/// </summary>
	public enum HR
	{
	}
}
