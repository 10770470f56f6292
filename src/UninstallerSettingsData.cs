using Newtonsoft.Json;

namespace RenraRen
{
    class UninstallerSettingsData
    {
        [JsonProperty("active_version_path")]
        [JsonIgnore]
        public string ActiveVersionPath { get; set; }
    }
}
