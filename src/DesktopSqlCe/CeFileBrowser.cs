/*
 * Lists files on a device over a Pipe. Browse passes the pipe's native handle, a file pattern and
 * an attribute filter to the native browse call, which returns a count. It then fetches each entry
 * by position and converts it into a CeFileInfo. The indexer and FileCount read the result of the
 * most recent Browse.
 */
using System;
using System.Runtime.InteropServices;

namespace Dallerex.DesktopSqlCe
{
	//
	//	class CeFileBrowser
	//
	public class CeFileBrowser
	{
		//
		//	constructors
		#region constructors
		public CeFileBrowser(Pipe pipe)
		{
			m_pipe = pipe;
		}

		public CeFileBrowser(Pipe pipe, string strFileSpec, uint dwAttr) : this(pipe)
		{
			Browse(strFileSpec, dwAttr);
		}
		#endregion

		//
		//	methods
		#region methods
		public int Browse(string strFileSpec, uint dwAttr)
		{
			// FileCount reports this raw result even when it is zero or less; in that case the
			// array is not rebuilt and still holds the entries from an earlier Browse, or is null.
			m_nFiles = SqlCeApi.BrowseFiles(m_pipe.PipePtr, strFileSpec, dwAttr);

			if(m_nFiles > 0)
			{
				//	create file info
				m_arrFileInfo = new CeFileInfo[m_nFiles];
		
				for(int i = 0 ; i < m_nFiles ; i++)
                {
                    FILE_REC fileRec;

					// An entry whose fetch fails stays a default CeFileInfo, with a null name and
					// zero values.
					if(SqlCeApi.GetBrowseList(i, out fileRec))
					{
						// CeFileInfo is a struct, so the fields are set in place on the array
						// element; assigning them through a copy would leave the array unchanged.
						m_arrFileInfo[i].m_strFileName = fileRec.strFileName;
						m_arrFileInfo[i].m_dwAttr = fileRec.dwAttr;
						// FromFileTime reads a count of 100-nanosecond ticks since 1601 UTC and
						// returns local time.
						m_arrFileInfo[i].m_dtLastWrite = DateTime.FromFileTime(fileRec.ftLastWrite);
						// The high 32 bits are shifted into place before the low word is added;
						// for example, hi = 1 and lo = 5 gives 4294967301.
						m_arrFileInfo[i].m_ulFileSize = ((ulong)fileRec.dwFileSizeHi << 32) + fileRec.dwFileSizeLo;
					}
				}
			}
			return m_nFiles;
		}
		#endregion

		//
		//	public properties
		#region public properties
		public CeFileInfo this[int idx]
		{
			get
			{
				return m_arrFileInfo[idx];
			}
		}

		public int FileCount
		{
			get
			{
				return m_nFiles;
			}
		}
		#endregion
		//
		//	member variables
		#region member variables

        //	file collection
        private CeFileInfo[] m_arrFileInfo;

        //	no of files
		private int m_nFiles;

        //	pipe instance
		private Pipe m_pipe;
		#endregion

	}

	/// <summary>
	/// A file found on the device.
	/// </summary>
	public struct CeFileInfo
	{
		public string m_strFileName;
		public uint m_dwAttr;
		public DateTime m_dtLastWrite;
		public ulong m_ulFileSize;
	}

	[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
	internal struct FILE_REC
	{
		public uint dwAttr;
		public long ftLastWrite;
		public uint dwFileSizeHi;
		public uint dwFileSizeLo;
		/// <summary>
		/// The name is marshaled from an inline, fixed buffer of 260 Unicode characters in the
		/// native record, not through a pointer.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=260)]
		public string strFileName;
	}
}
