// Stand-in for the maker's client library IxneVia.Client.CommonUtils: logging to the file given to InitLogger, the
// app-data folder under the user's local application data, MUIDs from the registry, zips, version folders, package ids.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace IxneVia.Client.CommonUtils
{
    public static class HelperCommonConfiguration
    {
        public static string IxneviaAppDataFolder =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Ixnevia");
    }

    public static class MuidHelper
    {
        private const string k_IxneviaLocalMachineRegistrySubKey = @"Software\Ixnevia\";

        public static string MUID => ReadLocalMachineValue("MUID");

        public static string MUIDV2 => ReadLocalMachineValue("MUIDV2");

        private static string ReadLocalMachineValue(string name)
        {
            try
            {
                using (var key = Registry.LocalMachine.OpenSubKey(k_IxneviaLocalMachineRegistrySubKey, false))
                {
                    return key?.GetValue(name)?.ToString();
                }
            }
            catch
            {
                return null;
            }
        }
    }

    public class Pair<TA, TB>
    {
        public TA A { get; set; }

        public TB B { get; set; }
    }

    /// <summary>The "data" section of a web app's manifest.</summary>
    public class WebAppSettings
    {
        [JsonProperty("uninstall_window")]
        public UninstallWindowSettings UninstallWindow { get; set; }

        [JsonProperty("url_protocol")]
        public UrlProtocolSettings UrlProtocol { get; set; }

        public class UninstallWindowSettings
        {
            /// <summary>Milliseconds the app needs to run its uninstall.</summary>
            [JsonProperty("required_runtime")]
            public int RequiredRuntime { get; set; }

            /// <summary>The app uninstalls itself: the client is not waited for.</summary>
            [JsonProperty("self_uninstall_only")]
            public bool SelfUninstallOnly { get; set; }
        }

        public class UrlProtocolSettings
        {
            [JsonProperty("scheme")]
            public string Scheme { get; set; }

            public string[] GetAll()
            {
                return string.IsNullOrEmpty(Scheme) ? new string[0] : new[] { Scheme };
            }
        }
    }
}

namespace IxneVia.Client.CommonUtils.Logging
{
    public interface ILogger
    {
        bool LogVerboseEnabled { get; }

        void LogVerbose(string message, params object[] args);

        void LogInfo(string message, params object[] args);

        void LogWarning(string message, params object[] args);

        void LogError(string message, params object[] args);

        void LogErrorEx(string message, Exception exception);
    }

    public static class LogHelper
    {
        private static readonly object s_Lock = new object();
        private static string s_LogFile;

        public static bool LogVerboseEnabled => false;

        public static void InitLogger(string i_Folder, string i_Name)
        {
            Directory.CreateDirectory(i_Folder);
            s_LogFile = Path.Combine(i_Folder, i_Name + ".log");
        }

        /// <param name="i_WithClassName">prefix each line with the name of the class that asked for the logger</param>
        public static ILogger GetLogger(bool i_WithClassName = true)
        {
            return new FileLogger(i_WithClassName ? new StackFrame(1).GetMethod()?.DeclaringType?.Name : null);
        }

        internal static void Write(string level, string source, string message, object[] args)
        {
            if (s_LogFile == null)
                return;

            if (args != null && args.Length > 0)
            {
                try
                {
                    message = string.Format(message, args);
                }
                catch (FormatException)
                {
                    message += " " + string.Join(" ", args);
                }
            }

            var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level,-7} {(source == null ? string.Empty : "[" + source + "] ")}{message}{Environment.NewLine}";
            lock (s_Lock)
            {
                try
                {
                    File.AppendAllText(s_LogFile, line);
                }
                catch (IOException)
                {
                }
            }
        }

        private class FileLogger : ILogger
        {
            private readonly string m_Source;

            public FileLogger(string i_Source)
            {
                m_Source = i_Source;
            }

            public bool LogVerboseEnabled => LogHelper.LogVerboseEnabled;

            public void LogVerbose(string message, params object[] args)
            {
                if (LogVerboseEnabled)
                    Write("VERBOSE", m_Source, message, args);
            }

            public void LogInfo(string message, params object[] args) => Write("INFO", m_Source, message, args);

            public void LogWarning(string message, params object[] args) => Write("WARNING", m_Source, message, args);

            public void LogError(string message, params object[] args) => Write("ERROR", m_Source, message, args);

            public void LogErrorEx(string message, Exception exception) => Write("ERROR", m_Source, message + Environment.NewLine + exception, null);
        }
    }

    public static class CrashExceptionsHandler
    {
        /// <summary>Saves the exception to a crash file in the app-data folder's Crashes folder; returns its path, or null.</summary>
        public static string SaveException(Exception i_Exception, string i_SubSystem, string i_Version, string i_AppName,
            Dictionary<string, string> i_ExtraData, string i_Comment, string i_ExceptionHash = null)
        {
            try
            {
                var folder = Path.Combine(HelperCommonConfiguration.IxneviaAppDataFolder, "Crashes");
                Directory.CreateDirectory(folder);
                var path = Path.Combine(folder, $"{i_AppName}_{DateTime.Now:yyyyMMdd_HHmmss_fff}.txt");

                var text = new StringBuilder();
                text.AppendLine($"Application: {i_AppName} {i_Version}");
                text.AppendLine($"Subsystem: {i_SubSystem}");
                if (!string.IsNullOrEmpty(i_ExceptionHash))
                    text.AppendLine($"Hash: {i_ExceptionHash}");
                if (!string.IsNullOrEmpty(i_Comment))
                    text.AppendLine($"Comment: {i_Comment}");
                foreach (var extra in i_ExtraData ?? new Dictionary<string, string>())
                    text.AppendLine($"{extra.Key}: {extra.Value}");
                text.AppendLine(i_Exception?.ToString());

                File.WriteAllText(path, text.ToString());
                return path;
            }
            catch (IOException)
            {
                return null;
            }
        }
    }
}

namespace IxneVia.Client.CommonUtils.Utils
{
    public static class CultureHelper
    {
        public static CultureInfo OriginalCulture { get; set; }
    }

    /// <summary>Reads and writes a <see cref="Version"/> as its string.</summary>
    public class MyVersionJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(Version);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var text = reader.Value as string;
            return string.IsNullOrEmpty(text) ? null : new Version(text);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(value?.ToString());
        }
    }
}

namespace IxneVia.Client.CommonUtils.SharedFramework
{
    public static class FilesHelper
    {
        public static void UnpackZip(string i_ZipPath, string i_TargetFolder, bool i_DeleteZipAfterUnpack)
        {
            using (var zip = ZipFile.OpenRead(i_ZipPath))
            {
                foreach (var entry in zip.Entries)
                {
                    var path = Path.Combine(i_TargetFolder, entry.FullName);
                    if (entry.FullName.EndsWith("/"))
                    {
                        Directory.CreateDirectory(path);
                        continue;
                    }

                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    entry.ExtractToFile(path, true);
                }
            }

            if (i_DeleteZipAfterUnpack)
                File.Delete(i_ZipPath);
        }
    }

    public static class VersionUtil
    {
        /// <summary>The sub-folders of <paramref name="i_Folder"/> named as versions, in version order.</summary>
        public static string[] GetOrderedVersionsFolders(string i_Folder, bool i_NewestFirst)
        {
            var folders = Directory.GetDirectories(i_Folder)
                .Select(path => new { Path = path, Version = Version.TryParse(Path.GetFileName(path), out var version) ? version : null })
                .Where(folder => folder.Version != null);
            var ordered = i_NewestFirst ? folders.OrderByDescending(f => f.Version) : folders.OrderBy(f => f.Version);
            return ordered.Select(f => f.Path).ToArray();
        }
    }

    public static class Utils
    {
        /// <summary>A package's id: 40 letters a-p made from the SHA-256 of its author and name.</summary>
        public static string CalculatePackageId(string i_Author, string i_Name)
        {
            using (var sha = SHA256.Create())
            {
                var hash = sha.ComputeHash(Encoding.UTF8.GetBytes((i_Author ?? string.Empty) + (i_Name ?? string.Empty)));
                return new string(hash.Take(20).SelectMany(b => new[] { (char)('a' + (b >> 4)), (char)('a' + (b & 15)) }).ToArray());
            }
        }
    }
}

namespace IxneVia.Client.CommonUtils.Features
{
    public static class CommonFeatures
    {
        public static readonly bool kEnableDevtools = false;
    }
}

namespace IxneVia.Client.CommonUtils.AppDescriptions.Models
{
    public class LocalAppData
    {
        public LocalAppData(string uid)
        {
            UID = uid;
        }

        public string UID { get; }
    }

    public static class OwDefaultSkinAppData
    {
        public static readonly LocalAppData DefaultSkinApp =
            new LocalAppData(SharedFramework.Utils.CalculatePackageId("Ixnevia", "Default Skin"));
    }
}

namespace IxneVia.Client.CommonUtils.IxneviaAPI.Enums
{
    public enum eIxneviaTracking
    {
    }
}

namespace IxneVia.Common.Entities
{
    public static class HelperConstants
    {
        public const string IXNEVIA_VERSION = "0.300.0.11";

        public static string DllDirectory { get; set; }
    }
}
