using Dallerex.Data;
using System.Runtime.InteropServices;

namespace Dallerex.DesktopSqlCe
{
	/// <summary>
	/// How SqlCeCmd asks the device to build a command.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
	internal struct SQLCOMMAND
	{
		public bool bImmediate;
		public bool bRowset;
		public bool bPrepare;
		public int iIndex;
		public bool bHasText;
	}
}
