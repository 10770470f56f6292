/*
 * Suppresses the page's context menu by emptying the menu model before it is shown, and disposes
 * the browser and frame wrappers CEF passes to each callback.
 */
using Xilium.CefGlue;

namespace RenraRen.Web
{
    internal class UninstallerCefContextMenuHandler : CefContextMenuHandler
    {
        protected override void OnBeforeContextMenu(CefBrowser browser, CefFrame frame, CefContextMenuParams state, CefMenuModel model)
        {
            model.Clear();
            browser.Dispose();
            frame.Dispose();
        }

        protected override bool OnContextMenuCommand(CefBrowser browser, CefFrame frame, CefContextMenuParams state, int commandId, CefEventFlags eventFlags)
        {
            browser.Dispose();
            frame.Dispose();
            return base.OnContextMenuCommand(browser, frame, state, commandId, eventFlags);
        }

        protected override void OnContextMenuDismissed(CefBrowser browser, CefFrame frame)
        {
            // The base runs before the wrappers are disposed, so it still receives live objects.
            base.OnContextMenuDismissed(browser, frame);
            browser.Dispose();
            frame.Dispose();
        }
    }
}
