/*
 * Maps the JSON key active_version_path onto ActiveVersionPath.
 */
using Newtonsoft.Json;

namespace RenraRen
{
    class UninstallerSettingsData
    {
        [JsonProperty("active_version_path")]
        public string ActiveVersionPath { get; set; }
    }
}
