/*
 * Handles browser-level CEF events for the uninstaller. A terminated renderer is logged, its
 * browser is disposed and the uninstaller window is closed with no uninstall. Every resource
 * request is given the same UnInstallerResourceRequestHandler instance.
 */
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;
using Xilium.CefGlue;
using System;

namespace RenraRen.Web
{
    internal class UninstallerCefRequestHandler : CefRequestHandler
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger(false);
        /// <summary>
        /// Created once with a null argument and returned for every request.
        /// </summary>
        private UnInstallerResourceRequestHandler _resourceRequestHandler = new UnInstallerResourceRequestHandler(null);

        protected override void OnRenderProcessTerminated(CefBrowser browser, CefTerminationStatus status, int errorCode, string errorString)
        {
            s_Logger.LogWarning("Renderer terminated. reason: " + status);
            browser.Dispose();
            handleRenderProcessClosed();
        }

        protected override void OnRenderViewReady(CefBrowser browser)
        {
            browser.Dispose();
        }

        /// <summary>
        /// Close(false, null) records the declined choice, then the form's closing shuts down CEF
        /// and the application.
        /// </summary>
        private void handleRenderProcessClosed()
        {
            ((App)System.Windows.Application.Current).UninstallerWindow.Close(false, null);
        }

        protected override CefResourceRequestHandler GetResourceRequestHandler(CefBrowser browser, CefFrame frame, CefRequest request, bool isNavigation, bool isDownload, string requestInitiator, ref bool disableDefaultHandling)
        {
            return _resourceRequestHandler;
        }
    }
}
