// Stand-in for the maker's updater library IxneviaUpdater: what it knows of the client, from the registry.
using IxneVia.Client.CommonUtils;
using Microsoft.Win32;

namespace IxneviaUpdater
{
    public class IxneviaInfo
    {
        private const string k_IxneviaCurrentUserRegistrySubKey = @"Software\Ixnevia\Ixnevia\";

        public IxneviaInfo()
        {
            using (var key = Registry.CurrentUser.OpenSubKey(k_IxneviaCurrentUserRegistrySubKey, false))
            {
                int.TryParse(key?.GetValue("PartnerID")?.ToString(), out int partnerId);
                PartnerId = partnerId;
                var userName = key?.GetValue("OW_Name")?.ToString();
                LastKnownUsername = string.IsNullOrEmpty(userName) ? null : userName;
            }
            UID = MuidHelper.MUID;
        }

        public int PartnerId { get; }

        public string LastKnownUsername { get; }

        /// <summary>The machine's id.</summary>
        public string UID { get; }
    }
}
