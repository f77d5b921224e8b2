using System;
using System.Text;

namespace Dallerex.DesktopSqlCe
{
	/// <summary>
	/// Version information about the communications pipe to the device.
	/// </summary>
	public class PipeVersion
	{
		private int m_nMajor;
		private int m_nMinor;
		private int m_nBuild;

		internal PipeVersion(int nMajor, int nMinor, int nBuild)
		{
			m_nMajor = nMajor;
			m_nMinor = nMinor;
			m_nBuild = nBuild;
		}

		/// <summary>
		/// The major version of the communications pipe.
		/// </summary>
		public int Major { get { return m_nMajor; } }

		/// <summary>
		/// The minor version of the pipe. A Minor version increment may 
		/// signal changes in behavior, but backwards compatibility.
		/// </summary>
		public int Minor { get { return m_nMinor; } }

		/// <summary>
		/// The build version. This signals implementation changes, but
		/// no differences in expectations of client behavior.
		/// </summary>
		public int Build { get { return m_nBuild; } }

		public override string ToString()
		{
			StringBuilder s = new StringBuilder();

			// A major version of 0 means no version is known, so "Unknown" is returned instead of
			// "0.x.y". Otherwise the result reads like 2.1.15.
			if (m_nMajor == 0)
				return "Unknown";

			s.Append(m_nMajor).Append('.');
			s.Append(m_nMinor).Append('.');
			s.Append(m_nBuild);

			return s.ToString();
		}
	}
}
