using Dallerex.Data;

namespace Dallerex.DesktopSqlCe
{
	/// <summary>
	/// How a SqlCeDataReader fetches its rows.
	/// </summary>
	public enum SqlCeDataReaderMode
	{
		Row,
		Bulk,
		Buffered
	}
}
