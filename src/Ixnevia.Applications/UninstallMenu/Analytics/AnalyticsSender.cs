/*
 * Sends usage events from the uninstaller to two web services through RestSharp. SendAnalytics
 * issues a GET counter request with query parameters, and TrySendTracking posts a JSON tracking
 * record. Both read identity data from one IxneviaInfo created in the constructor; if that
 * creation throws, the field stays null and both send methods return at once. Requests run
 * asynchronously, and handleRestResponse receives every response and only logs failures.
 */
using System;
using System.Net;
using System.Reflection;
using Newtonsoft.Json;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.IxneviaAPI.Enums;
using RestSharp;
using System.Web;
using RestSharp.Deserializers;
using System.Collections.Generic;

namespace RenraRen
{
    public class AnalyticsSender
    {
        private const string kTrackingBaseUrl = "https://tracking.vendor.example/";
        private const string k_IxneviaAnalyticsNewURL = "https://analyticsnew.vendor.example/";

        /// <summary>
        /// Created on the first Instance read and reused after that.
        /// </summary>
        private static AnalyticsSender s_Instance;

        public static AnalyticsSender Instance
        {
            get
            {
                if (s_Instance == null)
                    s_Instance = new AnalyticsSender();

                return s_Instance;
            }
        }

        private static readonly ILogger s_Logger = LogHelper.GetLogger();

        /// <summary>
        /// Null when its construction failed; the send methods test it so they do nothing in that
        /// case.
        /// </summary>
        private IxneviaUpdater.IxneviaInfo m_IxneviaInfo;

        public AnalyticsSender()
        {
            try
            {
                m_IxneviaInfo = new IxneviaUpdater.IxneviaInfo();
            }
            catch (Exception ex)
            {
                s_Logger.LogErrorEx("Failed initializing AnalyticsSender", ex);
            }
        }

        /// <summary>
        /// Builds a new client and request on each call; exceptions raised while building it are
        /// not caught here and reach the caller.
        /// </summary>
        public void SendAnalytics(string eventName, int value, Dictionary<string, string> i_Extra = null)
        {
            if (m_IxneviaInfo == null)
                return;

            RestClient client = new RestClient(k_IxneviaAnalyticsNewURL);
            RestRequest request = new RestRequest("analytics/Counter", Method.GET);
            request.AddParameter("CurrentVersion", Assembly.GetEntryAssembly().GetName().Version.ToString(3));
            request.AddParameter("PartnerID", m_IxneviaInfo.PartnerId);
            request.AddParameter("Name", eventName);

            // The last known username is preferred and the UID is the fallback; the parameter is
            // left out when both are null.
            if (m_IxneviaInfo.LastKnownUsername != null)
                request.AddParameter("UserName", m_IxneviaInfo.LastKnownUsername);
            else if (m_IxneviaInfo.UID != null)
                request.AddParameter("UserName", m_IxneviaInfo.UID);

            request.AddParameter("Value", value);

            string muid = IxneVia.Client.CommonUtils.MuidHelper.MUID;
            if (!string.IsNullOrEmpty(muid))
                request.AddParameter("MUID", muid);

            string muidV2 = IxneVia.Client.CommonUtils.MuidHelper.MUIDV2;
            if (!string.IsNullOrEmpty(muidV2))
                request.AddParameter("MUIDV2", muidV2);

            if (i_Extra != null && i_Extra.Count > 0)
            {
                // The dictionary is sent as a URL-encoded JSON string, so {"a":"b"} becomes
                // %7b%22a%22%3a%22b%22%7d; a null or empty dictionary adds no Extra parameter.
                string extra = JsonConvert.SerializeObject(i_Extra);
                request.AddParameter("Extra", HttpUtility.UrlEncode(extra));
            }

            // ExecuteAsync returns right away; the outcome is only seen in handleRestResponse.
            client.ExecuteAsync(request, handleRestResponse);
        }


        /// <summary>
        /// Catches only what is thrown while the request is built and started; failures of the
        /// request itself are logged by handleRestResponse.
        /// </summary>
        public void TrySendTracking(eIxneviaTracking trackEvent, string extra = null, int? value = null)
        {
            if (m_IxneviaInfo == null)
                return;

            try
            {
                SendTracking(trackEvent, extra, value);
            }
            catch (Exception ex)
            {
                s_Logger.LogErrorEx("Couldn't send tracking", ex);
            }
        }

        private void SendTracking(eIxneviaTracking trackEvent, string extra, int? value)
        {
            s_Logger.LogInfo("Sending tracking: {0}", trackEvent);

            RestClient client = new RestClient(kTrackingBaseUrl);

            RestRequest request = new RestRequest("tracking/InsertStats?Stats=true", Method.POST);
            request.RequestFormat = DataFormat.Json;

            // Null inputs get defaults: a missing UID or extra becomes an empty string and a
            // missing value becomes 1, so TrySendTracking(evt) posts Value 1.
            request.AddBody(new { User = m_IxneviaInfo.UID != null ? m_IxneviaInfo.UID : "", LogType = (int)trackEvent, Extra = extra != null ? extra : "", Value = value == null ? 1 : value.Value });

            client.ExecuteAsync(request, handleRestResponse);
        }


        private void handleRestResponse(IRestResponse result, RestRequestAsyncHandle handle)
        {
            // Any status other than 200 counts as a failure, including other 2xx codes.
            if (result.StatusCode != HttpStatusCode.OK)
            {
                s_Logger.LogErrorEx(string.Format("Error sending analytics: {0}", result.ErrorException), result.ErrorException);
            }
        }
    }
}
