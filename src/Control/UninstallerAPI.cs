/*
 * Answers calls from the uninstaller web page by forwarding them to the app helpers, the analytics
 * sender and the parent UninstallerWindowForm. Window actions go through onWindow, and the async
 * uninstall goes through RunOnGUI; both carry on only when that call returns true. Each query
 * first registers its JavaScript callback with AddCallback and then sends one reply to that id
 * through InvokeCallback, as an anonymous object with a status field. The app lists come from
 * AppsManager extensions, filtered in getApps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Ixnevia.Cef.Browser.Views;
using IxneVia.BL.Interfaces.ODKv2;
using IxneVia.BL.Interfaces.Service.Store;
using IxneVia.Client.CommonUtils;
using IxneVia.Common.Entities;
using RenraRen.Control.Forms;

namespace RenraRen.Control
{
    /// <summary>
    /// The API injected into the uninstaller web app as ixneviaUninstaller.
    /// </summary>
    public class UninstallerAPI : ODKv2APILocalHelper, IUninstallerAPI
    {
        public UninstallerAPI(IWebBrowser i_BrowserView)
            : base(i_BrowserView)
        {
        }

        /// <summary>
        /// The caller gets control back at the await and cannot observe the result, because the
        /// method is async void; the parent window is closed with true and url only after the
        /// pre-uninstall step finishes.
        /// </summary>
        public async void uninstall(string url = null)
        {
            // When RunOnGUI returns false, the method returns here after handing itself and url to
            // RunOnGUI, so nothing below runs for this call.
            if (!RunOnGUI<string>(uninstall, url))
                return;

            // apps with an uninstall window get their time before the client goes
            await UninstallAppHelper.DoUninstallAppsBeforeClientUninstall();
            ParentWindow.Close(true, url);
        }

        /// <summary>
        /// Unlike the url overload, this one runs at once on the calling thread, with no RunOnGUI
        /// step and no window close.
        /// </summary>
        public void uninstall(string[] applist)
        {
            UninstallAppHelper.DoUninstallApps(applist);
        }

        public void closeWindow()
        {
            // Passes false and null, where uninstall passes true and the url.
            onWindow(window => window.Close(false, null));
        }

        public void minimizeWindow()
        {
            onWindow(window => window.WindowState = FormWindowState.Minimized);
        }

        public void dragWindow()
        {
            onWindow(window => window.DragWindow());
        }

        public void openStore(string appid)
        {
            UninstallAppHelper.DoOpenStore(appid);
        }

        public void trackRSEvent(string eventName, int value, Dictionary<string, string> extraValues)
        {
            AnalyticsSender.Instance.SendAnalytics(eventName, value, extraValues);
        }

        public void getInstalledApps(ODKv2API.JSFunctionDescriptor callback)
        {
            InvokeCallback(AddCallback(callback), new { status = "success", apps = getApps(true) });
        }

        public void getDownloadedApps(ODKv2API.JSFunctionDescriptor callback)
        {
            InvokeCallback(AddCallback(callback), new { status = "success", apps = getApps(false) });
        }

        public void getGameInfo(int gameId, ODKv2API.JSFunctionDescriptor callback)
        {
            // The callback is registered before the lookup, so the error reply and the success
            // reply both go to the same id.
            var callbackId = AddCallback(callback);
            var gameInfo = AppsManager.Instance.GetGameInfo(gameId);
            if (gameInfo == null)
            {
                InvokeCallback(callbackId, new { status = "error", reason = "game not found" });
                return;
            }

            InvokeCallback(callbackId, new { status = "success", gameInfo = new { id = gameInfo.NativeID, title = gameInfo.GameTitle } });
        }

        public void getClientInfo(ODKv2API.JSFunctionDescriptor callback)
        {
            InvokeCallback(AddCallback(callback), new
            {
                status = "success",
                version = HelperConstants.IXNEVIA_VERSION,
                partnerId = PartnerIdFetcher.FetchPartnerIdFromRegistry(),
                userId = PartnerIdFetcher.FetchUserIdFromRegistry(),
                muid = MuidHelper.MUID
            });
        }

        public void getExtensionsWithActiveSubscriptions(ODKv2API.JSFunctionDescriptor callback)
        {
            // An extension is listed only when it is installed and has an active subscription. The
            // reply holds just the UIDs, under the key extensions, taken from the variable name.
            var extensions = AppsManager.Instance.GetExtensions()
                .Where(ext => ext.IsInstalled && SubscriptionsService.HasActiveSubscription(ext.UID))
                .Select(ext => ext.UID)
                .ToArray();

            InvokeCallback(AddCallback(callback), new { status = "success", extensions });
        }

        public void openUrlInDefaultBrowser(string url, ODKv2API.JSFunctionDescriptor callback)
        {
            var callbackId = AddCallback(callback);
            // A true result gives {status: "success"}, and a false one gives {status: "error"}.
            bool launched = UninstallSurveyLauncher.LaunchUrl(url);
            InvokeCallback(callbackId, new { status = launched ? "success" : "error" });
        }

        private void onWindow(Action<UninstallerWindowForm> i_Call)
        {
            // Uses the same RunOnGUI gate as uninstall, so i_Call reaches ParentWindow only on a
            // call where RunOnGUI returned true.
            if (!RunOnGUI(onWindow, i_Call))
                return;

            i_Call(ParentWindow);
        }

        /// <summary>
        /// With i_InstalledOnly false, an extension that is not installed is still listed, as long
        /// as DisableAddToUninstaller is false. A missing Metadata or Version gives null for
        /// version and author, and does not throw.
        /// </summary>
        private static object[] getApps(bool i_InstalledOnly)
        {
            // an app that asks not to be added to the uninstaller is not offered
            return AppsManager.Instance.GetExtensions()
                .Where(ext => !ext.DisableAddToUninstaller && (!i_InstalledOnly || ext.IsInstalled))
                .Select(ext => (object)new
                {
                    id = ext.UID,
                    name = ext.DisplayName,
                    version = ext.Metadata?.Version?.ToString(),
                    author = ext.Metadata?.Author
                })
                .ToArray();
        }
    }
}
