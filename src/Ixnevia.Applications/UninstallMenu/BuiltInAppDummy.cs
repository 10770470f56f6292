/*
 * Turns a built-in app folder's manifest.json into a BuiltInAppBaseBL object that AppsManager can
 * read metadata from; launching it does nothing. LoadBuiltInApp reads and parses the manifest and
 * hands the resulting JSON object to the constructor, which copies fields from its "meta" section.
 * Any exception during reading or construction makes LoadBuiltInApp return null, and the caller
 * skips that folder.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using IxneVia.BL.Interfaces.DataStructures;
using IxneVia.BL.Interfaces.Service;
using IxneVia.Client.BL.ODKv2.AppSettings;
using IxneVia.Client.BL.ODKv2.BuiltInApps;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.Utils;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using IxneVia.Client.BL.Utils;
using Ixnevia.Extensions;

namespace RenraRen
{
    public class BuiltInAppDummy : IxneVia.Client.BL.ODKv2.BuiltInApps.BuiltInAppBaseBL
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger();

        readonly JObject _manifestJson;
        public string PathOnDisk { get; private set; }

        public string IconFileName { get; private set; }

        public BuiltInAppDummy(JObject manifestJson, string path, string uid)
        {
            _manifestJson = manifestJson;
            PathOnDisk = path;

            // A manifest without a meta object leaves this null, so the next line throws, and
            // LoadBuiltInApp turns that into a null result.
            var meta = _manifestJson["meta"] as JObject;

            m_Name = (string)meta["name"];
            // The id comes from the caller, which passes the folder name, and not from the
            // manifest.
            m_ExtensionId = uid;

            if (meta["dock_button_title"] != null)
            {
                Title = (string)meta["dock_button_title"];
            }

            var version = (string)meta["version"];
            // Version stays unset when it is missing or empty; a malformed string such as "1.x"
            // makes the Version constructor throw, so the app fails to load.
            if (!string.IsNullOrEmpty(version))
            {
                Version = new Version(version);
            }

            Description = (string)meta["description"];
            GameTargeting = new GameTargetingData()
            {
                Type = GameTargetingData.eGameTargetingType.AllGames
            };

            IconFileName = (string)meta["icon"];

            if (meta["launcher_icon"] != null)
                LauncherIconName = (string)meta["launcher_icon"];
            else
                LauncherIconName = null;

            // The flag is written only when the key exists, and the cast throws if the value
            // cannot be read as a boolean.
            var disableAddToUninstaller = meta["disable_add_to_uninstaller"];
            if (disableAddToUninstaller != null)
            {
                DisableAddToUninstaller = (bool)disableAddToUninstaller;
            }
        }

        protected override void RefreshLauncherIcon()
        {
            // Without a folder or an icon name there is no launcher icon.
            if (string.IsNullOrEmpty(PathOnDisk) || string.IsNullOrEmpty(LauncherIconName))
            {
                m_LauncherIcon = null;
                return;
            }

            try
            {
                string potentialPath = Path.Combine(PathOnDisk, LauncherIconName);
                // For example, folder C:\apps\x and name icon.png check C:\apps\x\icon.png; a
                // missing file clears the icon.
                if (!File.Exists(potentialPath))
                {
                    m_LauncherIcon = null;
                    return;
                }
            }
            catch
            {
                // On an exception the previous icon value is kept.
                return;
            }
            // The icon is stored as a folder and a file name, not as a combined path.
            m_LauncherIcon = new Pair<string, string>() { A = PathOnDisk, B = LauncherIconName };
        }

        protected override void DoLaunch(object parameter)
        {
        }

        internal static BuiltInAppDummy LoadBuiltInApp(string folder, string extensionId)
        {
            var manifestPath = Path.Combine(folder, "manifest.json");

            try
            {
                if (!File.Exists(manifestPath))
                    return null;

                if (s_Logger.LogVerboseEnabled)
                    s_Logger.LogVerbose("Reading manifest json");

                var manifestText = File.ReadAllText(manifestPath);

                var serializationSettings = new JsonSerializerSettings();
                serializationSettings.Converters = new List<JsonConverter>
                         {
                             new IxneVia.Client.CommonUtils.Utils.MyVersionJsonConverter(),
                             new IxneVia.Client.BL.Utils.ExtensionTypeJsonConverter()
                         };

                // The folder is passed as the serializer's streaming context data.
                serializationSettings.Context = new StreamingContext(StreamingContextStates.File, folder);

                // A manifest whose top level is not a JSON object gives null here; the constructor
                // then throws, so null is returned.
                var manifestJson = JsonConvert.DeserializeObject(manifestText, serializationSettings) as JObject;

                return new BuiltInAppDummy(manifestJson, folder, extensionId);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
