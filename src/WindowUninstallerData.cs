/*
 * Uninstaller window settings read from JSON. With Populate, a missing startup file, error page or
 * timeout takes the DefaultValue shown; for example, an absent "timeout" reads as 5.
 */
using Newtonsoft.Json;
using IxneVia.BL.Interfaces.ODKv2;
using UninstallerService;
using System.ComponentModel;

namespace RenraRen
{
    public class WindowUninstallerData
    {
        [DefaultValue("ixnevia-extension://files/index.html")]
        [JsonProperty("startup_file", DefaultValueHandling = DefaultValueHandling.Populate)]
        public string BaseURL { get; set; }

        [DefaultValue("ixnevia-extension://files/error.html")]
        [JsonProperty("error_page_file", DefaultValueHandling = DefaultValueHandling.Populate)]
        public string ErrorPageUrl { get; set; }

        [DefaultValue(5)]
        [JsonProperty("timeout", DefaultValueHandling = DefaultValueHandling.Populate)]
        public int Timeout { get; set; }

        [JsonProperty("externally_connectable")]
        public ExtensionExternallyConnectable ExternallyConnectable { get; set; }

        /// <summary>
        /// The JsonProperty attribute lets Json.NET set this through its private setter; with no
        /// "size" key it stays null.
        /// </summary>
        [JsonProperty("size")]
        public WindowSize Size { get; private set; }
    }
}
