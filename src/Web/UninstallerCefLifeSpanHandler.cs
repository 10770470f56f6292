/*
 * Ties the browser's lifetime to the uninstaller window and keeps popups out of the browser.
 */
using Ixnevia.Cef.Browser.Handlers;
using Ixnevia.Cef.Browser.Views;
using Xilium.CefGlue;

namespace RenraRen.Web
{
    internal class UninstallerCefLifeSpanHandler : IxneviaBasicCefLifeSpanHandler
    {
        public UninstallerCefLifeSpanHandler(IBrowserViewProvider i_Client)
            : base(i_Client)
        {
        }

        /// <summary>
        /// Closing the browser also closes the app's uninstaller window; returning false lets CEF
        /// continue its normal close.
        /// </summary>
        protected override bool DoClose(CefBrowser browser)
        {
            browser.Dispose();
            ((App)System.Windows.Application.Current).UninstallerWindow.Close(false, null);
            return false;
        }

        /// <summary>
        /// The target URL goes to the external launcher, and returning true tells CEF not to create
        /// the popup.
        /// </summary>
        protected override bool OnBeforePopup(CefBrowser browser, CefFrame frame, int popupId, string targetUrl, string targetFrameName, CefWindowOpenDisposition targetDisposition, bool userGesture, CefPopupFeatures popupFeatures, CefWindowInfo windowInfo, ref CefClient client, CefBrowserSettings settings, ref CefDictionaryValue extraInfo, ref bool noJavascriptAccess)
        {
            IxneviaCefResourceHandler.HandleUrlOnDock(targetUrl);
            return true;
        }
    }
}
