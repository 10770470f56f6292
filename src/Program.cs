/*
 * Runs the uninstaller process. It saves the user's culture and makes the invariant culture the
 * default for new threads. It quits at once unless "-FromSetup" is among the arguments. A CEF
 * crash-handler launch shows the survey and returns 1. Otherwise it hooks two assembly resolvers,
 * one for an embedded resource and one for a folder named after the exe's version, starts logging
 * and runs the WPF App. If the app throws, the error is logged, the survey is shown and 1 is
 * returned; otherwise the result is Environment.ExitCode.
 */
using CommandLine;
using Ixnevia.Cef;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.Utils;
using IxneVia.Common.Entities;
using IxneVia.Kernel32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using RenraRen.Properties;



namespace RenraRen
{
    internal class Program
    {
        static string RunningDirectory = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
        /// <summary>
        /// Maps simple assembly name to AssemblyName; null means the version folder has not been
        /// scanned yet.
        /// </summary>
        static Dictionary<string, AssemblyName> m_VersionFolderAssemblies;
        private static Process _processUtils = new Process();

        static ILogger s_Logger = null;

        [STAThread]
        public static int Main(string[] args)
        {
            // The user's culture must be captured here, before the invariant culture becomes the
            // thread default.
            CultureHelper.OriginalCulture = CultureInfo.CurrentCulture;
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;

            // The match is exact and case-sensitive; without the flag nothing is set up and the
            // current exit code is returned.
            if (!args.Contains("-FromSetup"))
            {
                return Environment.ExitCode;
            }

            if (CefInit.IsCefCrashHandler(args))
            {
                UninstallSurveyLauncher.Launch();
                return 1;
            }

            // Both resolvers are registered before logging or App touch types from other
            // assemblies, so those loads can already be redirected.
            RegisterResourceDlls();
            AppDomain.CurrentDomain.AssemblyResolve += AssemblyResolveByVersion;
            initLogging();
            s_Logger = LogHelper.GetLogger(false);
            s_Logger.LogInfo(string.Format("---------- Ixnevia {0} Uninstaller Starting ----------", HelperConstants.IXNEVIA_VERSION));
            s_Logger.LogInfo(string.Format("Command line: {0} {1}", Assembly.GetEntryAssembly().Location, string.Join(" ", args)));

            HelperConstants.DllDirectory = RunningDirectory;
            try
            {
                // Run blocks until the WPF application shuts down; the exit code comes from
                // Environment.ExitCode, which the app can set.
                App app = new App();
                app.Run();
            }
            catch (Exception ex)
            {
                s_Logger.LogErrorEx("Uninstaller failed", ex);
                UninstallSurveyLauncher.Launch();
                return 1;
            }

            return System.Environment.ExitCode;
        }

        private static void initLogging()
        {
            var logPath = Path.Combine(HelperCommonConfiguration.IxneviaAppDataFolder, "Log");
            LogHelper.InitLogger(logPath, "UnintallerTrace");
        }

        /// <summary>
        /// Serves assembly loads from the version subfolder, matching only the simple name, so any
        /// requested version is answered with whatever file is there.
        /// </summary>
        private static Assembly AssemblyResolveByVersion(object sender, ResolveEventArgs args)
        {
            if (m_VersionFolderAssemblies == null)
            {
                m_VersionFolderAssemblies = new Dictionary<string, AssemblyName>();
                DirectoryInfo versionDirInfo = new DirectoryInfo(RunningDirectory = Utils.GetVersionPath());
                // If the folder is missing, the cache stays an empty dictionary, so later calls
                // skip the scan and return null.
                if (!versionDirInfo.Exists)
                    return null;
                List<FileInfo> allDlls = new List<FileInfo>();
                allDlls.AddRange(versionDirInfo.GetFiles("*.dll", SearchOption.TopDirectoryOnly));
                allDlls.AddRange(versionDirInfo.GetFiles("*.exe", SearchOption.TopDirectoryOnly));
                foreach (var dll in allDlls)
                {
                    try
                    {
                        var asm = AssemblyName.GetAssemblyName(dll.FullName);
                        // Native DLLs and other non-assemblies throw and are skipped. When a name
                        // repeats, the later file wins, and exes are scanned after DLLs.
                        m_VersionFolderAssemblies[asm.Name] = asm;
                    }
                    catch
                    {
                    }
                }
            }

            string[] dllValues = args.Name.Split(',');
            if (m_VersionFolderAssemblies.ContainsKey(dllValues[0]))
            {
                return AppDomain.CurrentDomain.Load(m_VersionFolderAssemblies[dllValues[0]]);
            }
            return null;
        }
        
        private static void RegisterResourceDlls()
        {
            AppDomain.CurrentDomain.AssemblyResolve += (i_sender, i_arg) =>
            {
                try
                {
                    // This is a prefix match: any requested name starting with "RestSharp" is
                    // served from the embedded bytes.
                    if (i_arg.Name.StartsWith("RestSharp"))
                    {
                        return Assembly.Load(Properties.Resources.RestSharp);
                    }

                    return null;
                }
                catch
                {
                    return null;
                }
            };
        }
    }

    static class Utils
    {
        internal static string GetVersionPath()
        {
            var appVersionString = Assembly.GetEntryAssembly().GetName().Version.ToString();
            var dirInfo = new FileInfo(Assembly.GetEntryAssembly().Location);
            return Path.Combine(dirInfo.DirectoryName, appVersionString);
        }
    }
}
