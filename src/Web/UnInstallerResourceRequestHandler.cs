/*
 * Keeps top-level navigation inside the uninstaller's own origin, handing any other main-frame URL
 * to the external launcher and cancelling it in the browser.
 */
using IxneVia.Client;
using Xilium.CefGlue;
using System;
using System.Windows;

namespace RenraRen.Web
{
    public class UnInstallerResourceRequestHandler : Ixnevia.Cef.Browser.Handlers.IxneviaBasicResourceRequestHandler
    {
        private static Uri sUri;
        private static string sbaseUrl;

        /// <summary>
        /// Reduces the base URL to its scheme, "://" and authority (host plus any non-default
        /// port), so every page on that origin passes the prefix check; an exception here is
        /// swallowed and leaves both fields unset.
        /// </summary>
        static UnInstallerResourceRequestHandler()
        {
            try
            {
                sUri = new Uri(UninstallerManager.Instance.BaseURL);
                sbaseUrl = sUri.Scheme + "://" + sUri.Authority;
            }
            catch
            {
            }
        }

        public UnInstallerResourceRequestHandler(Ixnevia.Cef.Browser.IxneviaBasicCefClient client)
            : base(client)
        {
        }

        protected override CefReturnValue OnBeforeResourceLoad(CefBrowser browser, CefFrame frame, CefRequest request, CefCallback callback)
        {
            // Subresources, the uninstaller origin, devtools pages and extension-scheme pages load
            // normally; only other top-level navigations are diverted.
            if (request.ResourceType != CefResourceType.MainFrame || request.Url.StartsWith(sbaseUrl, StringComparison.OrdinalIgnoreCase) || request.Url.StartsWith("chrome-devtools://") || request.Url.StartsWith("ixnevia-extension", StringComparison.OrdinalIgnoreCase))
            {
                return base.OnBeforeResourceLoad(browser, frame, request, callback);
            }

            IxneviaCefResourceHandler.HandleUrlOnDock(request.Url);
            return CefReturnValue.Cancel;
        }
    }
}
