// Stand-in for the maker's interface library IxneVia.BL.Interfaces: the data the client keeps about extensions and games,
// the ODK JavaScript binding's types (no JavaScript runs here), and the store's billing, a plain stand-in.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.CommonUtils;
using Ixnevia.Extensions;
using Newtonsoft.Json;

namespace IxneVia.BL.Interfaces.ODKv2
{
    [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Class)]
    public class InjectedNameAttribute : Attribute
    {
        public InjectedNameAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public interface IExternallyConnectable
    {
        string[] Matches { get; }
    }

    public static class ODKv2API
    {
        /// <summary>A page's JavaScript function handed to an injected API; the stand-in binding calls a .NET delegate instead.</summary>
        public class JSFunctionDescriptor
        {
            private readonly Action<object[]> m_Function;

            internal JSFunctionDescriptor(Action<object[]> function)
            {
                m_Function = function;
            }

            public bool KeepAlive { get; set; }

            public void Invoke(params object[] args)
            {
                m_Function(args);
            }
        }
    }
}

namespace IxneVia.BL.Interfaces.Web
{
    public class NewLoadingEventArgs : EventArgs
    {
    }

    public class ProcessTerminatedEventArgs : EventArgs
    {
    }
}

namespace IxneVia.BL.Interfaces.Enums
{
    public enum eInstallState
    {
        NotInstalled,
        Installed
    }
}

namespace IxneVia.BL.Interfaces.DataStructures
{
    public class ExtensionMetadata
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("author")]
        public string Author { get; set; }

        [JsonProperty("version")]
        public Version Version { get; set; }

        [JsonProperty("minimum-ixnevia-version")]
        public Version MinimumIxneviaVersion { get; set; }

        [JsonProperty("minimum-gep-version")]
        public Version MinimumGepVersion { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("dock_button_title")]
        public string DockButtonTitle { get; set; }

        [JsonProperty("icon")]
        public string Icon { get; set; }

        [JsonProperty("store_icon")]
        public string StoreIconPath { get; set; }

        [JsonProperty("access_name")]
        public string AccessName { get; set; }

        [JsonProperty("window_icon")]
        public string WindowIconPath { get; set; }

        [JsonIgnore]
        public Pair<string, string> LauncherIcon { get; set; }

        [JsonIgnore]
        public Pair<string, string> IconPath { get; set; }
    }

    public class ExtensionData
    {
        public string UID { get; set; }

        public ExtensionType Type { get; set; }

        public ExtensionMetadata Metadata { get; set; }

        public ExtensionMetadata BasicMetadata { get; set; }

        /// <summary>The app's settings: a built-in app's data, or a web app's <see cref="WebAppSettings"/>.</summary>
        public object Data { get; set; }

        public string PathOnDisk { get; set; }

        public bool HideFromStore { get; set; }

        public bool DisableAddToUninstaller { get; set; }

        public eInstallState InstallState { get; set; }

        /// <summary>The client lists the app among its installed packages.</summary>
        public bool IsEnabled { get; set; }

        public bool IsInstalled => IsEnabled || InstallState == eInstallState.Installed;

        public string DisplayName => Metadata?.Name;
    }
}

namespace IxneVia.BL.Interfaces.Games
{
    public class GameInfo
    {
        [JsonProperty("id")]
        public int NativeID { get; set; }

        [JsonProperty("title")]
        public string GameTitle { get; set; }
    }
}

namespace IxneVia.BL.Interfaces.SharedClasses
{
    public class BOCDictionary<T> : ObservableCollection<T>
    {
    }
}

namespace IxneVia.BL.Interfaces.Service.Store
{
    /// <summary>Stand-in for the store's billing service: no subscription is active unless a test's own call sets one.</summary>
    public static class SubscriptionsService
    {
        private static readonly HashSet<string> s_ActiveSubscriptions = new HashSet<string>();

        public static bool HasActiveSubscription(string extensionId)
        {
            lock (s_ActiveSubscriptions)
            {
                return s_ActiveSubscriptions.Contains(extensionId);
            }
        }

        internal static void SetActiveSubscription(string extensionId, bool active)
        {
            lock (s_ActiveSubscriptions)
            {
                if (active)
                    s_ActiveSubscriptions.Add(extensionId);
                else
                    s_ActiveSubscriptions.Remove(extensionId);
            }
        }
    }
}
