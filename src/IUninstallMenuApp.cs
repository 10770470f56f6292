/*
 * Settable state for the uninstall app: whether to uninstall at shutdown, a replacement URL, and
 * whether the survey is skipped.
 */
using Microsoft.Win32;
using IxneVia.BL.Interfaces.ODKv2;
using IxneVia.Client.CommonUtils;
using UninstallerService;
using System.Windows;

namespace RenraRen
{
    internal interface IUninstallMenuApp
    {
        bool ShouldUninstallOnShutdown { get; set; }

        string UrlOverride { get; set; }

        bool ShouldSkipSurvey { get; set; }
    }
}
