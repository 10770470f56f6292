/*
 * Tests the helpers that read partner ids and names, the install folder and the user activity
 * state from the registry. The base constructor deletes Software\Ixnevia under both roots before
 * each test, so the default cases see no values. Keys written outside that path are deleted by the
 * test that wrote them.
 */
using IxneVia.Client.BL.Utils;
using Microsoft.Win32;
using TelviZa;
using Xunit;

namespace RenraRen.Tests
{
    public class RegistryHelpersTests : TestEnvironment
    {
        [Fact]
        public void PartnersHelperReadsThePartnerFromTheRegistry()
        {
            SetRegistryValue(Registry.CurrentUser, @"Software\Ixnevia\Ixnevia\", "PartnerID", "3305");
            SetRegistryValue(Registry.CurrentUser, @"Software\Ixnevia\Ixnevia\", "PartnerName", "MMORPG");
            // A different value than the user key's, so the assertion shows the local-machine
            // reader uses this Wow6432Node path and not the user one.
            SetRegistryValue(Registry.LocalMachine, @"Software\Wow6432Node\Ixnevia\", "PartnerID", "3309");

            Assert.Equal(3305, PartnersHelper.FetchPartnerIdFromRegistry());
            Assert.Equal("MMORPG", PartnersHelper.FetchPartnerNameFromRegistry());
            Assert.Equal(3309, PartnersHelper.FetchPartnerIdFromLocalMachineRegistry());
            // For partner 3305 the expected short name is the registry's partner name with "the "
            // in front.
            Assert.Equal("the MMORPG", PartnersHelper.GetPartnerShortNameDefitinized(3305));
            Assert.Equal(3305, PartnerIdFetcher.FetchPartnerIdFromRegistry());
            // The base class clears only Software\Ixnevia, so this key is removed here.
            Registry.LocalMachine.DeleteSubKeyTree(@"Software\Wow6432Node");
        }

        [Fact]
        public void PartnersHelperFallsBackToItsDefaults()
        {
            // With the Ixnevia keys gone, ids read as 0 and names as empty, and the unknown
            // partner 4242 gives the "Ixnevia" short name and no partner data.
            Assert.Equal(0, PartnersHelper.FetchPartnerIdFromRegistry());
            Assert.Equal(0, PartnersHelper.FetchPartnerIdFromLocalMachineRegistry());
            Assert.Equal(string.Empty, PartnersHelper.FetchPartnerNameFromLocalMachineRegistry());
            Assert.Equal("Ixnevia", PartnersHelper.GetPartnerShortName(4242));
            Assert.Null(PartnersHelper.GetPartnerData(4242));
            Assert.Equal(string.Empty, PartnerIdFetcher.FetchUserIdFromRegistry());
        }

        [Fact]
        public void CommonUpdaterMethodsReadTheInstallFolderAndTheUserActivityState()
        {
            SetRegistryValue(Registry.LocalMachine, @"Software\Ixnevia\", "InstallFolder", "/opt/ixnevia");
            // Only an unrelated value exists under the user key, so the activity state is expected
            // to fall back to "Zombie" until UserActivityState is written below.
            SetRegistryValue(Registry.CurrentUser, CommonUpdaterMethods.k_IxneviaCurrentUserRegistrySubKey, "Other", "1");

            Assert.Equal("/opt/ixnevia", CommonUpdaterMethods.GetIxneviaInstallDirectory());
            Assert.Equal("Zombie", CommonUpdaterMethods.GetUserActivityStateFromRegistry());

            SetRegistryValue(Registry.CurrentUser, CommonUpdaterMethods.k_IxneviaCurrentUserRegistrySubKey, "UserActivityState", "WeeklyActive");
            Assert.Equal("WeeklyActive", CommonUpdaterMethods.GetUserActivityStateFromRegistry());
        }
    }
}
