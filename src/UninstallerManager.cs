using CommandLine;
using Newtonsoft.Json;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.SharedFramework;
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace RenraRen
{
    public class UninstallerManager
    {
        private static ILogger s_Logger = LogHelper.GetLogger();
        public static readonly string CurrentDirectory = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
        private const string k_UninstallerAppFolder = @"Resources\uninstaller";
        /// <summary>
        /// Holds the --uninstall-app value; it stays null if the option is absent, the parse fails
        /// or the parser throws.
        /// </summary>
        private readonly string DirectUninstallApp;
               
        #region Singleton
        private static UninstallerManager s_Instance;

        /// <summary>
        /// Created on first access, and the constructor parses the command line at that moment.
        /// </summary>
        public static UninstallerManager Instance
        {
            get
            {
                if (s_Instance == null)
                {
                    s_Instance = new UninstallerManager();
                }
                return s_Instance;
            }
        }

        public string UnInstallerVersionPath { get; private set; }

        public WindowUninstallerData Data { get; set; }
        #endregion

        private UninstallerManager()
        {
            var options = new UninstallerOptions();
            try
            {
                // Unknown arguments such as -FromSetup are ignored so they don't fail the parse;
                // on a failed parse the error tags are logged and options keeps a null
                // ExtensionId.
                new Parser(x => x.IgnoreUnknownArguments = true).ParseArguments<UninstallerOptions>(Environment.GetCommandLineArgs())
                .WithParsed(x => options = x)
                .WithNotParsed(x => { s_Logger.LogWarning("Failed to parse uninstaller cmd line args: " + string.Join(", ", x.Select(e => e.Tag))); });

                DirectUninstallApp = options.ExtensionId;

            }
            catch (Exception e)
            {
                s_Logger.LogError("Failed to parse command line arguments", e);
                return;
            }
        }

        IUninstallMenuApp m_UninstallMenuApp;
        /// <summary>
        /// The menu app is stored first because SetShouldUninstallAfterClosed writes to it. The
        /// properties are set only after the manifest parses and its URLs are built.
        /// </summary>
        internal void Init(IUninstallMenuApp i_UninstallMenuApp)
        {
            m_UninstallMenuApp = i_UninstallMenuApp;

            // obtain file locations from settings
            s_Logger.LogInfo("initializing UninstallerManager.");
            var settingsData = obtainFolderLocations();
            if (settingsData == null)
            {
                throw new Exception("missing uninstaller settings file");
            }
            var uninstallerManifestFile = Path.Combine(settingsData.ActiveVersionPath, "manifest.json");
            // This is also where a failed extraction surfaces, since the manifest will not be
            // there.
            if (!File.Exists(uninstallerManifestFile))
            {
                throw new Exception("missing uninstaller manifest file");
            }

            try
            {
                var uninstallerManifest = JsonConvert.DeserializeObject<UninstallerManifestStructure>(File.ReadAllText(uninstallerManifestFile));
                initFromDataStructure(uninstallerManifest);
                UnInstallerVersionPath = settingsData.ActiveVersionPath;
                Data = uninstallerManifest.Data;
            }
            catch (Exception e)
            {
                // Wraps JSON errors and failures while building the URLs, such as a manifest
                // without a data section.
                throw new Exception("Failed loading uninsaller app manifest", e);
            }
        }

        /// <summary>
        /// Uninstall flag and URL override are replaced on each call, but skipSurvey is OR-ed in,
        /// so once the survey is skipped it stays skipped.
        /// </summary>
        public void SetShouldUninstallAfterClosed(bool i_ShouldUninstallAfterClosed, string url = null, bool skipSurvey = false)
        {
            s_Logger.LogInfo(string.Format("set Uninstall options [uninstall:{0}, url:{1}", i_ShouldUninstallAfterClosed, url ?? "null"));
            m_UninstallMenuApp.ShouldUninstallOnShutdown = i_ShouldUninstallAfterClosed;
            m_UninstallMenuApp.UrlOverride = url;
            m_UninstallMenuApp.ShouldSkipSurvey |= skipSurvey;
        }

        private void initFromDataStructure(UninstallerManifestStructure data)
        {
            // A bare path such as "uninstaller/index.html" gets the extension scheme prefixed;
            // values that already contain "://" are kept as they are.
            string baseUrl = data.Data.BaseURL;
            if(!baseUrl.Contains("://")) 
            {
                baseUrl = "ixnevia-extension://" + baseUrl;
            }

            string errorPageUrl = data.Data.ErrorPageUrl;
            if (!errorPageUrl.Contains("://"))
            {
                errorPageUrl = "ixnevia-extension://" + errorPageUrl;
            }

            BaseURL = baseUrl;
        }

        private static UninstallerSettingsData obtainFolderLocations()
        {
            // The returned path is fixed, whether or not extraction works.
            string currentVersionPath = UninstallerAppFolderPath;

            //there is no uninstaller app at current version path, extracting opk
            if (!IsUninstallerAppExists())
            {
                // A failed extraction is only logged here; Init then throws when it finds no
                // manifest.
                ExtractUninstallerApp();
                if (!IsUninstallerAppExists())
                {
                    s_Logger.LogError("Fail to extract uninstaller app");
                }
            }

            return new UninstallerSettingsData {ActiveVersionPath =currentVersionPath };
        }

        private static bool IsUninstallerAppExists()
        {
            var uninstallerAppFolder = UninstallerAppFolderPath;
            // Both the folder and its manifest.json must exist.
            if (!Directory.Exists(uninstallerAppFolder) || !File.Exists(Path.Combine(uninstallerAppFolder, "manifest.json")))
                return false;
            return true;
        }

        private static bool ExtractUninstallerApp()
        {
            s_Logger.LogInfo("Extracting Uninstaller App fall back");
            try
            {
                var uninstallerAppOpk = Path.Combine(CurrentDirectory, @"Resources\default_extensions\uninstaller.opk");
                if (!File.Exists(uninstallerAppOpk))
                {
                    s_Logger.LogError("UnInstaller OPK is missing: " + uninstallerAppOpk);
                    return false;
                }
                // The zip is unpacked into the same folder that IsUninstallerAppExists checks.
                FilesHelper.UnpackZip(uninstallerAppOpk, Path.Combine(CurrentDirectory, k_UninstallerAppFolder), false);
                return true;
            }
            catch (Exception e)
            {
                s_Logger.LogError("Extracting Uninstaller opk error", e);
            }
            return false;
        }

        private static string UninstallerAppFolderPath
        {
            get
            {
                return Path.Combine(CurrentDirectory, k_UninstallerAppFolder);
            }
        }

        public string BaseURL { get; private set; }

        public string GetStartUrl()
        {
            string url = Instance.BaseURL;
            if (!string.IsNullOrEmpty(Instance.DirectUninstallApp))
            {
                url += "?extensionId=" + Instance.DirectUninstallApp;
            }
            return url;
        }
    }

    /// <summary>
    /// Shape of the uninstaller's manifest.json; the JsonProperty names give the keys in the file.
    /// </summary>
    internal class UninstallerManifestStructure
    {
        [JsonProperty("manifest_version")]
        public int ManifestVersion { get; set; }

        [JsonProperty("type")]
        public string ExtensionType { get; set; }

        [JsonProperty("meta")]
        public UninstallerManifestMetadata Metadata { get; set; }

        [JsonProperty("data")]
        public WindowUninstallerData Data { get; set; }
    }

    /// <summary>
    /// Fields of the manifest's "meta" object.
    /// </summary>
    internal class UninstallerManifestMetadata
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("dock_button_title")]
        public string DockButtonTitle { get; set; }

        [JsonProperty("version")]
        public string Version { get; set; }
        
        [JsonProperty("minimum-ixnevia-version")]
        public string MinimumIxneviaVersion { get; set; }

        [JsonProperty("author")]
        public string Author { get; set; }
    }
}
