/*
 * Defines a five-value enumeration that classifies a user by activity level, including past
 * activity.
 */
using System.ServiceProcess;
using Microsoft.Win32;
using IxneVia.BL;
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
