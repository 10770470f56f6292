/*
 * Tests the uninstall survey launcher, the client info and URL-opening API calls, and the crash
 * file writer. The constructor writes the partner id, user name and both machine ids that the
 * survey URL and the client info read. Each opened URL is checked through the rundll32 log, which
 * the base class empties before every test.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Xunit;

namespace RenraRen.Tests
{
    public class SurveyAndClientTests : TestEnvironment
    {
        public SurveyAndClientTests()
        {
            SetRegistryValue(Registry.CurrentUser, @"Software\Ixnevia\Ixnevia\", "PartnerID", "3305");
            SetRegistryValue(Registry.CurrentUser, @"Software\Ixnevia\Ixnevia\", "OW_Name", "bob");
            SetRegistryValue(Registry.LocalMachine, @"Software\Ixnevia\", "MUID", "m-1");
            SetRegistryValue(Registry.LocalMachine, @"Software\Ixnevia\", "MUIDV2", "m-2");
        }

        [Fact]
        public void TheSurveyUrlCarriesTheIdsFromTheRegistry()
        {
            UninstallSurveyLauncher.Launch();
            // Called once with no URL and once with a URL that already has a query. The ids are
            // appended with & to the given query, and the default page is used when no URL is
            // given. OpenedUrls sorts its result, so the custom URL comes first in the expected
            // array because 's' precedes 'w'.
            UninstallSurveyLauncher.Launch("https://survey.example.com/?from=page");

            Assert.Equal(new[]
            {
                "https://survey.example.com/?from=page&partnerId=3305&userId=bob&muid=m-1&muidV2=m-2",
                "https://www.ixnevia.com/pages/uninstall-success/?partnerId=3305&userId=bob&muid=m-1&muidV2=m-2"
            }, OpenedUrls(2));
        }

        [Fact]
        public void WithoutRegistryValuesTheSurveyUrlCarriesTheDefaults()
        {
            // With both Ixnevia keys deleted, the partner id falls back to 0 and the user and
            // machine ids to empty strings.
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Ixnevia");
            Registry.LocalMachine.DeleteSubKeyTree(@"Software\Ixnevia");

            UninstallSurveyLauncher.Launch();

            Assert.Equal(new[] { "https://www.ixnevia.com/pages/uninstall-success/?partnerId=0&userId=&muid=&muidV2=" }, OpenedUrls(1));
        }

        [Fact]
        public void TheSurveyIsNotOpenedWhileASelfUninstallOnlyExtensionIsInstalled()
        {
            // self_uninstall_only in the uninstall_window data marks the extension. The test runs
            // initSetting before Launch and expects no URL to be opened.
            var selfUninstalling = WriteExtension("Self Uninstalling", "1.0", new { uninstall_window = new { required_runtime = 10, self_uninstall_only = true } });
            WriteUninstallInfo(new[] { "Extension_" + selfUninstalling }, "Self Uninstalling");
            AppsManager.Instance.initSetting();

            UninstallSurveyLauncher.Launch();

            // Waits up to the full polling limit for a URL that should never arrive, then returns
            // whatever the log holds.
            Assert.Empty(OpenedUrls(1));
        }

        [Fact]
        public void TheApiGivesTheClientInfoAndOpensUrlsInTheDefaultBrowser()
        {
            WriteUninstallInfo(new string[0]);
            var api = StartUninstaller(new FakeUninstallMenuApp()).API;

            var clientInfo = CallApi(api.getClientInfo);
            var opened = CallApi(callback => api.openUrlInDefaultBrowser("https://www.example.com/faq", callback));

            // The client info carries the partner id and user name from the user key and only the
            // first machine id, not MUIDV2.
            Assert.Equal(JToken.Parse("{ 'status': 'success', 'version': '0.300.0.11', 'partnerId': 3305, 'userId': 'bob', 'muid': 'm-1' }"), clientInfo);
            Assert.Equal("success", (string)opened["status"]);
            Assert.Equal(new[] { "https://www.example.com/faq" }, OpenedUrls(1));
        }

        [Fact]
        public void CrashHelperSavesTheExceptionInTheAppDataFolder()
        {
            CrashHelper.SaveException(new InvalidOperationException("boom"), "UnhandledException");

            var crash = File.ReadAllText(Directory.GetFiles(Path.Combine(AppDataFolder, "Crashes")).Single());
            // Single() also requires exactly one file in Crashes. Its text must name the program
            // with its version and hold the exception's type and message.
            Assert.Contains("Uninstaller 0.300.0.11", crash);
            Assert.Contains("System.InvalidOperationException: boom", crash);
        }
    }
}
