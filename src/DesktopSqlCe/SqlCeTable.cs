using Dallerex.Data;


namespace Dallerex.DesktopSqlCe
{
	public delegate void SqlCeTableDroppedEventHandler(object sender, System.EventArgs e);
}
