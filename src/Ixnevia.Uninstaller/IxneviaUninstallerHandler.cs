/*
 * Before a CEF renderer process starts, adds an owapi switch carrying the assembly-qualified name
 * of IUninstallerAPI; other process types keep their command line unchanged.
 */
using Ixnevia.Cef.Browser;
using Xilium.CefGlue;

namespace RenraRen
{
    public class IxneviaUninstallerHandler : IxneviaCefBrowserProcessHandler
    {
        protected override void OnBeforeChildProcessLaunch(CefCommandLine commandLine)
        {
            if (commandLine.GetSwitchValue("type") == "renderer")
            {
                commandLine.AppendSwitch("owapi", typeof(IUninstallerAPI).AssemblyQualifiedName);
            }

            base.OnBeforeChildProcessLaunch(commandLine);
        }
    }
}
