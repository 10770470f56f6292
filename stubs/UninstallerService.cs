// Stand-in for the maker's library UninstallerService: the uninstall info the client leaves for the uninstaller.
using System.Collections.Generic;
using System.IO;
using IxneVia.Client.CommonUtils;
using Newtonsoft.Json;

namespace UninstallerService
{
    public class UninstallInfo
    {
        private const string k_UninstallInfoFileName = "UninstallInfo.json";

        /// <summary>The client's installed packages: built-in apps by name, extensions as "Extension_" and their id.</summary>
        public List<string> InstalledPackages { get; set; } = new List<string>();

        /// <summary>The folders of the extensions on disk, each holding one folder per version.</summary>
        public List<string> InstalledExtensionsManifestPaths { get; set; }

        /// <summary>The uninstall info in the client's app-data folder; null when it is missing or unreadable.</summary>
        public static UninstallInfo SafeGet()
        {
            try
            {
                var path = Path.Combine(HelperCommonConfiguration.IxneviaAppDataFolder, k_UninstallInfoFileName);
                return File.Exists(path) ? JsonConvert.DeserializeObject<UninstallInfo>(File.ReadAllText(path)) : null;
            }
            catch
            {
                return null;
            }
        }
    }
}
