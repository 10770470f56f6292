/*
 * Maps numeric partner IDs to display names and an analytics ID through a fixed in-memory table,
 * reads a partner ID and partner name from the registry, and derives a stable percentage from the
 * machine's identity and a version string. The name lookups fall back to "Ixnevia" for unknown
 * IDs, while GetPartnerData and GetPartnerGoogleAnalyticsID return null. Every registry reader
 * swallows exceptions and returns an empty string or 0, and 0 is also the key of the table's first
 * entry, so an unreadable ID resolves to that entry's data.
 */
using Microsoft.Win32;
using IxneVia.Client.BL.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Permissions;
using System.Text;

namespace IxneVia.Client.BL.Utils
{
    /// <summary>
    /// Read-only after construction: the setters are private and assigned only in the constructor.
    /// </summary>
    public class PartnerData
    {
        public PartnerData(string name, string shortName, string shortNameDefitinized, string longName, string googleAnalyticsId)
        {
            Name = name;
            ShortName = shortName;
            ShortNameDefitinized = shortNameDefitinized;
            LongName = longName;
            GoogleAnalyticsID = googleAnalyticsId;
        }

        /// <summary>
        /// Name often differs from the display columns; for 3304 Name is "CABAL" while the three
        /// display names are "Nevareth Outpost".
        /// </summary>
        public string Name { get; private set; }
        public string ShortName { get; private set; }
        public string ShortNameDefitinized { get; private set; }
        public string LongName { get; private set; }
        /// <summary>
        /// May be null (IDs 1, 3302 and others) or empty (3308), so a caller needing a usable ID
        /// has to check both.
        /// </summary>
        public string GoogleAnalyticsID { get; private set; }
    }

    public static class PartnersHelper
    {
        // IxneVia partner definition.
        public const string k_IxneviaLocalMachineRegistrySubKey = @"Software\Ixnevia\";
        /// <summary>
        /// Holds the same path as the constant of the same name in CommonUpdaterMethods; the two
        /// are separate, so editing one leaves the other unchanged.
        /// </summary>
        public const string k_IxneviaCurrentUserRegistrySubKey = @"Software\Ixnevia\Ixnevia\";
        public const string k_IxneviaPartnerIDRegistryKeyName = "PartnerID";
        public const string k_IxneviaPartnerNameRegistryKeyName = "PartnerName";
        public const string k_IxneviaCultureRegistryKeyName = "Culture";

        /// <summary>
        /// Keyed by partner ID; the keys are not contiguous (2 is absent) and not in order (5000
        /// sits before 3337), which is harmless for a dictionary. A duplicate key would make the
        /// initializer throw when the class is first used, breaking every member. Several IDs share
        /// display names, for example 3310, 3311 and 3317, so a display name cannot be mapped back
        /// to one ID.
        /// </summary>
        private static Dictionary<int, PartnerData> s_PartnerShortName = new Dictionary<int, PartnerData> {
            { 0,    new PartnerData("Ixnevia",                         "Ixnevia",                 "Ixnevia",                 "Ixnevia",                     @"<GOOGLE_ANALYTICS_ID>"  ) },
            { 1,    new PartnerData("IxneviaOld",                      "IxneviaOld",              "Ixnevia",                 "IxneviaOld",                  null              ) },

            { 3301, new PartnerData("RalveTec",                             "RalveTec",                     "RalveTec",                     "RalveTec",                         @"<GOOGLE_ANALYTICS_ID>"  ) },
            { 3302, new PartnerData("Welvovik",                         "Welvovik",                 "the Welvovik",             "The Welvovik",                 null              ) },
            { 3303, new PartnerData("SOLMERO_TV",                           "streamhub.example",        "the streamhub.example",    "The streamhub.example in-game HUB", "<GOOGLE_ANALYTICS_ID>"   ) },
            { 3304, new PartnerData("CABAL",                            "Nevareth Outpost",         "Nevareth Outpost",         "Nevareth Outpost",             "<GOOGLE_ANALYTICS_ID>"   ) },
            { 3305, new PartnerData("MMORPG",                           "MMORPG",                   "the MMORPG",               "The MMORPG in-game client",    "<GOOGLE_ANALYTICS_ID>"   ) },
            { 3306, new PartnerData("CynoZa",                          "cynoZa",                  "the cynoZa",              "The cynoZa in-game client",   "<GOOGLE_ANALYTICS_ID>"   ) },
            { 3307, new PartnerData("GamesCoIl",                        "gamesportal.example",      "the gamesportal.example",  "The gamesportal.example in-game client","<GOOGLE_ANALYTICS_ID>"   ) },
            { 3308, new PartnerData("WelneLioEU",                   "Magic Hub",                "the Magic Hub",            "The Magic Hub",                string.Empty      ) },
            { 3309, new PartnerData("SynoRex",                          "SynoRex",                  "the SynoRex",              "The SynoRex client",           "<GOOGLE_ANALYTICS_ID>"   ) },
            { 3310, new PartnerData("FenbeLorEU",                   "WoT Social Hub",           "the WoT Social Hub",       "The WoT Social Hub",           "<GOOGLE_ANALYTICS_ID>"   ) },
            { 3311, new PartnerData("FenbeLorUS",                   "WoT Social Hub",           "the WoT Social Hub",       "The WoT Social Hub",           "<GOOGLE_ANALYTICS_ID>"   ) },
            { 3312, new PartnerData("WelneLioUS",                   "Magic Hub",                "the Magic Hub",            "The Magic Hub",                "<GOOGLE_ANALYTICS_ID>"   ) },
            { 3313, new PartnerData("DorroVio",                        "DorroVio Hub",            "the DorroVio Hub",        "The DorroVio Hub",            "<GOOGLE_ANALYTICS_ID>"   ) },
            { 3314, new PartnerData("ZalveVio",                           "GameRage Hub",             "the GameRage Hub",         "The GameRage Hub",             "<GOOGLE_ANALYTICS_ID>"   ) },
            { 3315, new PartnerData("calreRix",                          "calreRix App",              "the calreRix App",          "The calreRix App",              "<GOOGLE_ANALYTICS_ID>"   ) },
            { 3316, new PartnerData("Garreza",                            "Portal of Etain",          "the Portal of Etain",      "The Portal of Etain",          "<GOOGLE_ANALYTICS_ID>"   ) },
            { 3317, new PartnerData("FenbeLorRU",                   "WoT Social Hub",           "the WoT Social Hub",       "The WoT Social Hub",           "<GOOGLE_ANALYTICS_ID>"   ) },
            { 3318, new PartnerData("WelneLioRU",                   "Magic Hub",                "the Magic Hub",            "The Magic Hub",                "<GOOGLE_ANALYTICS_ID>"   ) },
            { 3319, new PartnerData("Torranix",                           "Torranix",                   "Torranix",                   "Torranix",                       "<GOOGLE_ANALYTICS_ID>"   ) },
            { 3320, new PartnerData("Selnerex",                            "Selnerex Client",             "Selnerex Client",             "Selnerex Client",                 "<GOOGLE_ANALYTICS_ID>"   ) },
            { 3321, new PartnerData("CydeLia",                     "ALG Hub",                  "ALG Hub",                  "ALG Hub",                      "<GOOGLE_ANALYTICS_ID>"   ) },
            { 3322, new PartnerData("Cyratia",                         "B-Hub",                    "B-Hub",                    "B-Hub",                        "<GOOGLE_ANALYTICS_ID>"   ) },
            { 3323, new PartnerData("Calnetro",                          "ZEN Client",               "the ZEN Client",           "The ZEN Client",               "<GOOGLE_ANALYTICS_ID>"   ) },
            { 3324, new PartnerData("Garredex",                           "C9 Hub",                   "the C9 Hub",               "The C9 Hub",                   "<GOOGLE_ANALYTICS_ID>"   ) },
            { 3325, new PartnerData("TalsaVio",                         "TalsaVio Social Hub",      "TalsaVio Social Hub",      "TalsaVio Social Hub",          "<GOOGLE_ANALYTICS_ID>"   ) },
            { 3326, new PartnerData("TalmeTo",                       "TalmeTo Social Hub",    "the TalmeTo Social Hub","The TalmeTo Social Hub",    null              ) },
            { 3327, new PartnerData("DalroRo",                    "FoM Multicom",             "FoM Multicom",             "FoM Multicom",                 "<GOOGLE_ANALYTICS_ID>"   ) },
            { 3328, new PartnerData("WelveNia",                          "WelveNia Arena Outpost",    "WelveNia Arena Outpost",    "WelveNia Arena Outpost",        null              ) },
            { 3329, new PartnerData("GarredexAC",                         "Arctic Combat Hub",        "Arctic Combat Hub",        "The Arctic Combat Hub",        "<GOOGLE_ANALYTICS_ID>"   ) },
            { 3330, new PartnerData("Audition2",                        "Au2 Hub",                  "Au2 Hub",                  "Au2 Hub",                      "<GOOGLE_ANALYTICS_ID>"   ) },
            { 3331, new PartnerData("MGT",                              "MGT",                      "Ixnevia",                 "MGT",                          null              ) },

            { 3332, new PartnerData("BrisaVioVietnam",                  "9D Hub",                   "9D Hub",                   "9D Hub",                       "<GOOGLE_ANALYTICS_ID>"   ) },
            { 3333, new PartnerData("BrisaVioThailand",                 "JalnoRex Connect",         "JalnoRex Connect",         "JalnoRex Connect",             "<GOOGLE_ANALYTICS_ID>"   ) },
            { 3334, new PartnerData("BrisaVioSingaporeMalaysia",        "JalnoRex Connect",         "JalnoRex Connect",         "JalnoRex Connect",             "<GOOGLE_ANALYTICS_ID>"   ) },
            { 3335, new PartnerData("SyviRix",                      "Ixnevia",                 "Ixnevia",                 "Ixnevia",                     null              ) },
            { 3336, new PartnerData("Nornedex",                        "Nornedex",                "Ixnevia",                 "Nornedex",                    null              ) },            
            { 5000, new PartnerData("OW_LorvoDor",                    "OW_LorvoDor",            "Ixnevia",                 "OW_LorvoDor",                "<GOOGLE_ANALYTICS_ID>"   ) },            
            { 3337, new PartnerData("CyriVio",                        "CyriVio",                "Ixnevia",                 "CyriVio",                    "<GOOGLE_ANALYTICS_ID>"   ) }
        };

        /// <summary>
        /// TryGetValue leaves the out value null on a miss, so an unknown ID such as 2 returns null
        /// rather than throwing.
        /// </summary>
        public static PartnerData GetPartnerData(int i_PartnerID)
        {
            PartnerData result;
            s_PartnerShortName.TryGetValue(i_PartnerID, out result);
            return result;
        }

        /// <summary>
        /// The fallback equals entry 0's ShortName, so a caller cannot tell an unknown ID from ID 0
        /// by this result.
        /// </summary>
        public static string GetPartnerShortName(int i_PartnerID)
        {
            PartnerData partnerData;
            if (s_PartnerShortName.TryGetValue(i_PartnerID, out partnerData))
            {
                return partnerData.ShortName;
            }

            return "Ixnevia";
        }

        /// <summary>
        /// Besides the fallback, IDs 0, 1, 3331, 3335, 3336, 3337 and 5000 also yield "Ixnevia"
        /// here.
        /// </summary>
        public static string GetPartnerShortNameDefitinized(int i_PartnerID)
        {
            PartnerData partnerData;
            if (s_PartnerShortName.TryGetValue(i_PartnerID, out partnerData))
            {
                return partnerData.ShortNameDefitinized;
            }

            return "Ixnevia";
        }

        /// <summary>
        /// Null for an unknown ID and for entries stored with null; entry 3308 returns an empty
        /// string instead.
        /// </summary>
        public static string GetPartnerGoogleAnalyticsID(int i_PartnerID)
        {
            PartnerData partnerData;
            if (s_PartnerShortName.TryGetValue(i_PartnerID, out partnerData))
            {
                return partnerData.GoogleAnalyticsID;
            }

            return null;
        }

        /// <summary>
        /// Reads only the key this constant names, with no Wow6432Node fallback unlike
        /// FetchPartnerIdFromLocalMachineRegistry. A missing key leaves registry null, the GetValue
        /// call throws into the empty catch, and the empty string is returned.
        /// </summary>
        public static string FetchPartnerNameFromLocalMachineRegistry()
        {
            string result = string.Empty;
            using (RegistryKey registry = Registry.LocalMachine.OpenSubKey(k_IxneviaLocalMachineRegistrySubKey, false))
            {
                object value = null;

                try
                {
                    value = registry.GetValue(k_IxneviaPartnerNameRegistryKeyName);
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

        /// <summary>
        /// Same flow as the local machine reader, but under the current user key; a missing key or
        /// value yields the empty string.
        /// </summary>
        public static string FetchPartnerNameFromRegistry()
        {
            string result = string.Empty;
            using (RegistryKey registry = Registry.CurrentUser.OpenSubKey(k_IxneviaCurrentUserRegistrySubKey, false))
            {
                object value = null;

                try
                {
                    value = registry.GetValue(k_IxneviaPartnerNameRegistryKeyName);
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

        /// <summary>
        /// Any value is turned into text and parsed, so a DWORD 3305 or a string "3305" both give
        /// 3305. A missing key (null registry, caught exception), a missing value, or text like
        /// "abc" all give 0, since TryParse writes 0 on failure.
        /// </summary>
        public static int FetchPartnerIdFromRegistry()
        {
            object value = null;
            try
            {
                using (RegistryKey registry = Registry.CurrentUser.OpenSubKey(k_IxneviaCurrentUserRegistrySubKey, false))
                {
                    value = registry.GetValue(k_IxneviaPartnerIDRegistryKeyName);
                }
            }
            catch (Exception)
            {
            }

            int result = 0;
            if (value != null)
            {
                int.TryParse(value.ToString(), out result);
            }

            return result;
        }

        /// <summary>
        /// Unlike GetIxneviaInstallDirectory, the Wow6432Node key is tried whenever no value was
        /// found, whether the first key was missing or only lacked PartnerID. The result is parsed
        /// like FetchPartnerIdFromRegistry, with 0 on any failure.
        /// </summary>
        public static int FetchPartnerIdFromLocalMachineRegistry()
        {
            object value = null;
            try
            {
                // Read from 64bit registry
                using (RegistryKey registry = Registry.LocalMachine.OpenSubKey(k_IxneviaLocalMachineRegistrySubKey, false))
                {
                    if (registry != null)
                    {
                        value = registry.GetValue(k_IxneviaPartnerIDRegistryKeyName);
                    }
                }

                // Read from 32bit registry
                if (value == null)
                {
                    // If this key is also missing, registry is null and GetValue throws; the catch
                    // below swallows it and value stays null, giving 0.
                    using (RegistryKey registry = Registry.LocalMachine.OpenSubKey(@"Software\Wow6432Node\Ixnevia\",
                        false))
                    {
                        value = registry.GetValue(k_IxneviaPartnerIDRegistryKeyName);
                    }
                }
            }
            catch (Exception)
            {
            }

            int result = 0;
            if (value != null)
            {
                int.TryParse(value.ToString(), out result);
            }

            return result;
        }

        /// <summary>
        /// Yields 0 to 99: identical machine, user and version give the same value on every call,
        /// while a new version string reshuffles it.
        /// </summary>
        public static int CalculatePhasedPercent(string i_Version)
        {
            // We want the phased percent to be equal for this version on the same machine when the user is logged-in and offline. So we base it on the MAC Address, user name and machine name.
            string baseString = "";
            try
            {
                // GetAllNetworkInterfaces returns interfaces regardless of operational status, so
                // a disconnected adapter can still supply the address.
                NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();
                foreach (NetworkInterface nic in nics)
                {
                    string address = nic.GetPhysicalAddress().ToString();
                    // Keeps the ordinally smallest non-empty address, so the chosen adapter does
                    // not depend on the order interfaces are enumerated; interfaces reporting an
                    // empty address are skipped.
                    if (address.Length > 0 && (baseString.Length == 0 || string.CompareOrdinal(address, baseString) < 0))
                    {
                        baseString = address;
                    }
                }
                // If no interface has an address, baseString is just machine and user name, the
                // same as the catch path.
                baseString += Environment.MachineName + Environment.UserName;
            }
            catch (Exception)
            {
                // When enumeration throws, the MAC part is dropped entirely, so the percent
                // differs from the one computed when enumeration succeeds.
                baseString = Environment.MachineName + Environment.UserName;
            }
            string totalString = baseString + i_Version;
            // The hash only spreads the input deterministically; nothing below depends on MD5
            // beyond its fixed 16-byte output.
            System.Security.Cryptography.MD5 md5Hasher = System.Security.Cryptography.MD5.Create();
            // ASCII encoding replaces non-ASCII characters with '?', so names differing only in
            // such characters hash alike.
            byte[] bytes = System.Text.Encoding.ASCII.GetBytes(totalString);
            byte[] hash = md5Hasher.ComputeHash(bytes);
            int sumOfBytes = 0;
            // MD5 gives 16 bytes, so the sum is at most 16 × 255 = 4080 and cannot overflow an
            // int.
            foreach (byte b in hash)
            {
                sumOfBytes += b;
            }

            // For example, a byte sum of 2047 gives 47.
            return (sumOfBytes % 100);
        }
    }
}
