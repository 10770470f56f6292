/*
 * Declares two integer command codes for an updater: 128 and 129.
 */
using IxneVia.BL;

namespace TelviZa
{
    enum IxneviaUpdaterServiceCommands
    {
        StartMSIInstallation = 128,
        LaunchSelfUpdate = 129,
    }
}
