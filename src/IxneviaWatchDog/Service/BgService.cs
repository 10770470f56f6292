using System.ServiceProcess;
using Microsoft.Win32;
using IxneVia.Utils;
using IxneVia.BL;
using IxneVia.Installation.BL.Utils;
using IxneVia.BL.Utils;
using IxneVia.BL.Interfaces.Enums;
using System.Windows;

namespace TelviZa
{
    public enum eUserActivityState
    {
        Zombie,
        Interested,
        WeeklyActive,
        MonthlyActive,
        ZombiePastActive
    }
}
