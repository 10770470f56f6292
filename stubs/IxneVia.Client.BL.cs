// Stand-in for the maker's client library IxneVia.Client.BL: built-in app base, the games list, extension manifests.
using System;
using System.Collections.Generic;
using System.IO;
using IxneVia.BL.Interfaces.DataStructures;
using IxneVia.BL.Interfaces.Games;
using IxneVia.BL.Interfaces.SharedClasses;
using IxneVia.Client.BL.ODKv2.AppSettings;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Utils;
using Ixnevia.Extensions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IxneVia.Client.BL
{
    public static class LoginSession
    {
        public static string CurrentVersion { get; set; }
    }
}

namespace IxneVia.Client.BL.Managers
{
    public class GamesManager
    {
        private const string k_GamesListFileName = "GamesList.json";

        /// <summary>The games list the client keeps in its app-data folder; empty when there is none.</summary>
        public BOCDictionary<GameInfo> GetMangedGamesList()
        {
            var games = new BOCDictionary<GameInfo>();
            var path = Path.Combine(HelperCommonConfiguration.IxneviaAppDataFolder, k_GamesListFileName);
            if (File.Exists(path))
            {
                foreach (var game in JsonConvert.DeserializeObject<List<GameInfo>>(File.ReadAllText(path)))
                    games.Add(game);
            }
            return games;
        }
    }
}

namespace IxneVia.Client.BL.Utils
{
    /// <summary>Reads an <see cref="ExtensionType"/> from its name, in any case.</summary>
    public class ExtensionTypeJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(ExtensionType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            return Enum.TryParse(reader.Value as string, true, out ExtensionType type) ? type : ExtensionType.WebApp;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(value.ToString());
        }
    }
}

namespace IxneVia.Client.BL.ODKv2.AppSettings
{
    public class GameTargetingData
    {
        public enum eGameTargetingType
        {
            AllGames
        }

        public eGameTargetingType Type { get; set; }
    }
}

namespace IxneVia.Client.BL.ODKv2.BuiltInApps
{
    public interface IBuiltInAppData
    {
        string Author { get; }
        string Name { get; }
        string Title { get; }
        Version MinimumIxneviaVersion { get; }
        Version MinimumGepVersion { get; }
        Version Version { get; }
        string Description { get; }
        string Icon { get; }
        string StoreIconPath { get; }
        string AccessName { get; }
        Pair<string, string> LauncherIcon { get; }
        string WindowIcon { get; }
        bool HideFromStore { get; }
        bool DisableAddToUninstaller { get; }
    }

    /// <summary>An app that ships inside the client, made by the client's maker.</summary>
    public abstract class BuiltInAppBaseBL : IBuiltInAppData
    {
        protected string m_Name;
        protected string m_ExtensionId;
        protected Pair<string, string> m_LauncherIcon;

        public string Author => "Ixnevia";

        public string Name => m_Name;

        public string Title { get; protected set; }

        public Version Version { get; protected set; }

        public string Description { get; protected set; }

        public GameTargetingData GameTargeting { get; protected set; }

        public string LauncherIconName { get; protected set; }

        public bool DisableAddToUninstaller { get; protected set; }

        public Version MinimumIxneviaVersion { get; }

        public Version MinimumGepVersion { get; }

        public string Icon { get; }

        public string StoreIconPath { get; }

        public string AccessName { get; }

        public string WindowIcon { get; }

        public bool HideFromStore { get; }

        public Pair<string, string> LauncherIcon
        {
            get
            {
                RefreshLauncherIcon();
                return m_LauncherIcon;
            }
        }

        protected abstract void RefreshLauncherIcon();

        protected abstract void DoLaunch(object parameter);
    }
}

namespace IxneVia.Client.BL.ODKv2.Managers.DataManager
{
    public static class ExtensionDataManager
    {
        /// <summary>Reads the manifest.json of an extension's version folder; null when there is none.</summary>
        public static ExtensionData PrepareExtensionDataFromPath(string i_VersionFolder)
        {
            var manifestPath = Path.Combine(i_VersionFolder, "manifest.json");
            if (!File.Exists(manifestPath))
                return null;

            var serializer = JsonSerializer.Create(new JsonSerializerSettings
            {
                Converters = { new MyVersionJsonConverter(), new Utils.ExtensionTypeJsonConverter() }
            });
            var manifest = JObject.Parse(File.ReadAllText(manifestPath));
            var metadata = manifest["meta"]?.ToObject<ExtensionMetadata>(serializer) ?? new ExtensionMetadata();
            var settings = manifest["data"]?.ToObject<WebAppSettings>(serializer) ?? new WebAppSettings();

            var ext = new ExtensionData
            {
                UID = CommonUtils.SharedFramework.Utils.CalculatePackageId(metadata.Author, metadata.Name),
                Type = manifest["type"]?.ToObject<ExtensionType>(serializer) ?? ExtensionType.WebApp,
                Metadata = metadata,
                BasicMetadata = metadata,
                Data = settings
            };
            Ixnevia.Extensions.Extensions.SetSelfUninstallOnly(ext.UID, settings.UninstallWindow?.SelfUninstallOnly ?? false);
            return ext;
        }
    }
}
