/*
 * Makes a new uninstaller resource handler for every scheme request without looking at the scheme
 * or the request. It first releases the browser and frame handles CEF passed in.
 */
using RenraRen.Properties;
using Microsoft.Win32;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;
using Xilium.CefGlue;
using System.Windows;

namespace RenraRen.Web
{
    internal sealed class IxneviaSchemeHandlerFactory : CefSchemeHandlerFactory
    {
        protected override CefResourceHandler Create(CefBrowser browser, CefFrame frame, string schemeName, CefRequest request)
        {
            browser?.Dispose();
            frame?.Dispose();
            return new UninstallerCefResourceHandler();
        }
    }
}
