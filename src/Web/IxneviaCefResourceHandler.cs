/*
 * Gives other handlers one shared entry point for URLs that must leave the uninstaller view,
 * passing each one to the survey launcher.
 */
using Microsoft.Win32;
using Ixnevia.Cef.Browser.Handlers;
using Ixnevia.Cef.Browser.Views;
using IxneVia.Client;
using IxneVia.Client.CommonUtils.Logging;
using Xilium.CefGlue;
using System.Windows;

namespace RenraRen.Web
{
    internal class IxneviaCefResourceHandler : CefResourceHandlerBase
    {
        internal static void HandleUrlOnDock(string url)
        {
            UninstallSurveyLauncher.LaunchUrl(url);
        }
    }
}
