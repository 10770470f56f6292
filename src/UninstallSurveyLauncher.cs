/*
 * Opens the uninstall survey page in the default browser, with partner, user and machine ids
 * appended as query parameters. Nothing opens when a self-uninstall extension is installed. Any
 * error is logged and swallowed.
 */
using IxneVia.Common.Entities;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;
using System;
using System.Diagnostics;

namespace RenraRen
{
    /// <summary>
    /// Attempts to launch the uninstall survey using partner id from registry. 
    /// </summary>
    public class UninstallSurveyLauncher
    {
        private const string kUninstallSurveyUrl = "https://www.ixnevia.com/pages/uninstall-success/";

        /// <summary>
        /// A non-null url replaces the built-in survey page.
        /// </summary>
        public static void Launch(string url = null)
        {
            try
            {
                if (AppsManager.Instance.IsSelfUninstallExtensionInstalled())
                {
                    return;
                }

                string surveyUrl = url ?? kUninstallSurveyUrl;

                // Picks the separator, so "…/page/" becomes "…/page/?partnerId=…" and "…/page?a=1"
                // becomes "…/page?a=1&partnerId=…".
                if (surveyUrl.IndexOf("?") == -1)
                {
                    surveyUrl += "?";
                }
                else
                {
                    surveyUrl += "&";
                }
                surveyUrl += "partnerId=" + PartnerIdFetcher.FetchPartnerIdFromRegistry();
                surveyUrl += "&userId=" + PartnerIdFetcher.FetchUserIdFromRegistry();
                surveyUrl += "&muid=" + MuidHelper.MUID;
                surveyUrl += "&muidV2=" + MuidHelper.MUIDV2;
                LaunchUrl(surveyUrl);
            }
            catch (Exception e)
            {
                LogHelper.GetLogger().LogErrorEx("Unable to open uninstall survey", e);
            }
        }

        public static bool LaunchUrl(string url)
        {
            bool launched = false;
            try
            {
                LogHelper.GetLogger().LogInfo("Launch url: " + url);
                var proc = new Process();
                // rundll32 with url.dll's FileProtocolHandler passes the URL to the default
                // protocol handler. True only means rundll32 started; any failure gives false.
                proc.StartInfo.Arguments = "url.dll,FileProtocolHandler " + url;
                proc.StartInfo.FileName = "rundll32";
                proc.StartInfo.UseShellExecute = false;
                proc.Start();
                launched = true;
            }
            catch (Exception)
            {
                //eat it
            }
            return launched;
        }
    }
}
