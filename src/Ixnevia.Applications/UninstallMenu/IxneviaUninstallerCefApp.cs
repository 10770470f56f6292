/*
 * Supplies the uninstaller's browser app, which reuses the base browser setup but plugs in an
 * uninstaller-specific browser process handler.
 */
using Ixnevia.Cef.Browser;
using Xilium.CefGlue;

namespace RenraRen
{
    public class IxneviaUninstallerCefApp : IxneviaBrowserCefApp
    {
        public IxneviaUninstallerCefApp(string[] extraParameters = null)
            : base(extraParameters)
        {
        }

        protected override CefBrowserProcessHandler GetBrowserProcessHandler()
        {
            // The handler is created on first request and cached, so later calls get the same
            // instance.
            return m_BrowserProcessHandler ?? (m_BrowserProcessHandler = new IxneviaUninstallerHandler());
        }
    }
}
