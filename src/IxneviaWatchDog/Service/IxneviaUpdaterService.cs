using IxneVia.BL.Common;
using IxneVia.BL.Utils;
using IxneVia.Installation.BL.Utils;
using IxneVia.BL;
using IxneVia.Installation.BL;

namespace TelviZa
{
    enum IxneviaUpdaterServiceCommands
    {
        StartMSIInstallation = 128,
        LaunchSelfUpdate = 129,
    }
}
