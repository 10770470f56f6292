// Stand-in for the maker's library Ixnevia.Extensions: extension types, self-uninstalling extensions, URL protocols.
using System.Collections.Generic;
using Microsoft.Win32;

namespace Ixnevia.Extensions
{
    public enum ExtensionType
    {
        WebApp,
        GameApp
    }

    public static class Extensions
    {
        private static readonly HashSet<string> s_SelfUninstallOnly = new HashSet<string>();

        /// <summary>The extension runs its own uninstall (its manifest says so): the client is not waited for.</summary>
        public static bool IsSelfUninstallOnly(string uid)
        {
            lock (s_SelfUninstallOnly)
            {
                return uid != null && s_SelfUninstallOnly.Contains(uid);
            }
        }

        internal static void SetSelfUninstallOnly(string uid, bool selfUninstallOnly)
        {
            lock (s_SelfUninstallOnly)
            {
                if (selfUninstallOnly)
                    s_SelfUninstallOnly.Add(uid);
                else
                    s_SelfUninstallOnly.Remove(uid);
            }
        }
    }

    /// <summary>An extension's URL schemes, registered for the user under Software\Classes.</summary>
    public static class URLProtocolRegistration
    {
        private const string k_ClassesSubKey = @"Software\Classes\";

        public class ProtocolInfo
        {
            public string UID { get; set; }

            public string Name { get; set; }

            public string[] Schemes { get; set; }
        }

        /// <param name="estimateExistance">a scheme that is not registered is passed over instead of failing</param>
        public static void UnRegisterExtension(ProtocolInfo info, bool estimateExistance = false)
        {
            foreach (var scheme in info.Schemes ?? new string[0])
            {
                Registry.CurrentUser.DeleteSubKeyTree(k_ClassesSubKey + scheme, !estimateExistance);
            }
        }
    }
}
