/*
 * Declares the calls offered to the uninstaller page: uninstalling, window control, store and
 * browser launching, event tracking, and queries about apps, games, the client and extensions.
 */
using IxneVia.BL.Interfaces.ODKv2;
using System.Collections.Generic;
using Uri = System.Uri;

namespace RenraRen
{
    [InjectedName("ixneviaUninstaller")]
    public interface IUninstallerAPI
    {
        void uninstall(string url = null);

        void uninstall(string[] applist);

        void closeWindow();

        void minimizeWindow();

        void dragWindow();

        void openStore(string appid);

        void trackRSEvent(string eventName, int value, Dictionary<string, string> extraValues);

        /// <summary>
        /// Query methods return void and deliver their results through the given script callback
        /// descriptor instead.
        /// </summary>
        void getInstalledApps(ODKv2API.JSFunctionDescriptor callback);

        void getDownloadedApps(ODKv2API.JSFunctionDescriptor callback);

        void getGameInfo(int gameId, ODKv2API.JSFunctionDescriptor callback);

        void getClientInfo(ODKv2API.JSFunctionDescriptor callback);

        void getExtensionsWithActiveSubscriptions(ODKv2API.JSFunctionDescriptor callback);

        void openUrlInDefaultBrowser(string url, ODKv2API.JSFunctionDescriptor callback);
    }
}
