/*
 * Reads the partner ID and user name from the current user's registry key, returning 0 or an empty
 * string when a value cannot be read.
 */
using Microsoft.Win32;
using System;

namespace RenraRen
{
    public class PartnerIdFetcher
    {
        public const string kIxneviaCurrentUserRegistrySubKey = @"Software\Ixnevia\Ixnevia\";
        public const string kIxneviaPartnerIDRegistryKeyName = "PartnerID";
        public const string kIxneviaUserIDRegistryKeyName = "OW_Name";

        public static int FetchPartnerIdFromRegistry()
        {
           
            string keyvalue = FetchIxneviaKeyFromRegistry(kIxneviaPartnerIDRegistryKeyName);
            int partnerIDFetched = 0;
            if (!string.IsNullOrEmpty(keyvalue))
            {
                // A value that is not a valid Int32, such as "12a", fails TryParse, which sets the
                // result to 0.
                Int32.TryParse(keyvalue, out partnerIDFetched);
            }
            return partnerIDFetched;
        }

        public static string FetchUserIdFromRegistry()
        {
            return FetchIxneviaKeyFromRegistry(kIxneviaUserIDRegistryKeyName);
        }

        private static string FetchIxneviaKeyFromRegistry(string key)
        {
            object keyvalue = null;

            try
            {
                using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(kIxneviaCurrentUserRegistrySubKey, false))
                {
                    keyvalue = rk.GetValue(key);
                }
            }
            catch(Exception ex)
            {
            }

            // Any exception while opening or reading the key is discarded, so a missing key or
            // value gives an empty string; other values are returned through ToString.
            return keyvalue == null ? string.Empty : keyvalue.ToString();
        }

    }
}
