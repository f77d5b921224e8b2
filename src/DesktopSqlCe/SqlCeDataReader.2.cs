using Dallerex.Data;

namespace Dallerex.DesktopSqlCe
{
}
