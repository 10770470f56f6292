/*
 * Collects constants and static helpers: it locates the install folder through the registry with a
 * Program Files default, builds a setup folder path under ProgramData, maps an average download
 * rate to a range label, and reads a user activity state string from the current user's registry
 * key. The install folder is looked up once per process and then served from a static cache; the
 * other members read their sources on every call.
 */
using Microsoft.Win32;
using System;

namespace TelviZa
{
    public static class CommonUpdaterMethods
    {
        public const string k_IxneviaCurrentUserRegistrySubKey = @"Software\Ixnevia\Ixnevia\";
        public const string k_IxneviaUserActivityState = "UserActivityState";
        public const string k_TelviZaName = "IxneviaUpdaterService";
        public const string k_TelviZaFileName = "IxneviaUpdater.exe";
        public const string k_IxneviaExeFileName = "Ixnevia.exe";
        public const string k_SetupFileName = "IxneviaSetup.exe";
        public const string k_7zSetupFileName = "IxneviaSetup.7z";

        /// <summary>
        /// Null or empty means not looked up yet; set once by GetIxneviaInstallDirectory and never
        /// cleared.
        /// </summary>
        private static string m_ixneviaInstallDirectory;
        public static string GetIxneviaInstallDirectory()
        {
            // Check if we already cached it
            if (string.IsNullOrEmpty(m_ixneviaInstallDirectory))
            {
                // The default path is in Program Files
                string directory = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Ixnevia");
                // The Wow6432Node key is tried only when this key is missing, not when it exists
                // without InstallFolder; in that case the Program Files default is kept.
                RegistryKey registry = Registry.LocalMachine.OpenSubKey(@"Software\Ixnevia\", false);
                if (registry != null)
                {
                    object value = registry.GetValue("InstallFolder");
                    registry.Close();
                    if (value != null)
                    {
                        directory = value.ToString();
                    }
                }
                else
                {
                    registry = Registry.LocalMachine.OpenSubKey(@"Software\Wow6432Node\Ixnevia\", false);
                    if (registry != null)
                    {
                        object value = registry.GetValue("InstallFolder");
                        registry.Close();
                        if (value != null)
                        {
                            directory = value.ToString();
                        }
                    }
                }

                // The default is cached too, so a registry value written later is not seen until
                // the process restarts.
                m_ixneviaInstallDirectory = directory;
            }

            return m_ixneviaInstallDirectory;
        }

        // The setup files are stored under ProgramData rather than in the installation folder.
        public static string IxneviaMSIFolder
        {
            get {
                string commonAppDataDirectory = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                string ixneviaDataFolder = System.IO.Path.Combine(commonAppDataDirectory, "Ixnevia");
                return System.IO.Path.Combine(ixneviaDataFolder, "Setup");
            }
        }

        /// <summary>
        /// Each range includes its lower bound and excludes its upper one, so 50.0 gives
        /// "50-100KBps" and 49.9 gives "10-50KBps"; NaN passes no test and returns the empty
        /// string.
        /// </summary>
        public static string ConvertAverageDownloadRateToBulkRate(double i_AverageDownloadRate)
        {
            string result = string.Empty;
            if (i_AverageDownloadRate < 10.0)
            {
                result = "<10KBps";
            }
            else if (i_AverageDownloadRate >= 10 && i_AverageDownloadRate < 50)
            {
                result = "10-50KBps";
            }
            else if (i_AverageDownloadRate >= 50 && i_AverageDownloadRate < 100)
            {
                result = "50-100KBps";
            }
            else if (i_AverageDownloadRate >= 100 && i_AverageDownloadRate < 200)
            {
                result = "100-200KBps";
            }
            else if (i_AverageDownloadRate >= 200 && i_AverageDownloadRate < 500)
            {
                result = "200-500KBps";
            }
            else if (i_AverageDownloadRate >= 500 && i_AverageDownloadRate < 1000)
            {
                result = "500-1000KBps";
            }
            else if (i_AverageDownloadRate >= 1000)
            {
                result = ">1000KBps";
            }

            return result;
        }

        public static string GetUserActivityStateFromRegistry()
        {
            string result = eUserActivityState.Zombie.ToString();
            // If the subkey is missing, registry is null and the GetValue call throws; the empty
            // catch swallows it and the Zombie default stands. Callers get the stored text as is,
            // not a parsed eUserActivityState.
            using (RegistryKey registry = Registry.CurrentUser.OpenSubKey(k_IxneviaCurrentUserRegistrySubKey, false))
            {
                object value = null;

                try
                {
                    value = registry.GetValue(k_IxneviaUserActivityState);
                }
                catch (Exception)
                {
                }

                if (value != null)
                {
                    result = value.ToString();
                }
            }

            return result;
        }
    }
}
