/*
 * Carries one database error: an HRESULT, a native error code, a message and a source, all
 * read-only, plus an array of extra parameters that can be replaced. Nothing here assigns the four
 * read-only values, so they stay 0 or null unless a derived class sets the protected fields.
 */
namespace Dallerex.Data
{
    //
    //	class DbError
	public class DbError
	{
		//
		//	public properties
		public int HResult
		{
			get
			{
				return m_hResult;
			}
		}

	    public int NativeError
		{
			get
			{
				return m_nNative;
			}
		}

	    public string Message
		{
			get
			{
				return m_strMessage;
			}
		}

	    public string Source
		{
			get
			{
				return m_strSource;
			}
		}

	    public object[] Parameters
		{
			get
			{
				return m_parameters;
			}
			set
			{
				m_parameters = value;
			}
		}

		//
		//	overrides
		public override string ToString()
		{
			// ToString gives the message alone, so it returns null when no message was set.
			return m_strMessage;
		}

		#region member variables
	
		//	results
	    protected int m_hResult;
	    protected int m_nNative;
	    protected string m_strMessage;
	    protected string m_strSource;

		//	additional parameters
	    protected object[] m_parameters;
		#endregion
	}
}
