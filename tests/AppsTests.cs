/*
 * Tests the apps list that is built from the uninstall info and the extension folders on disk, and
 * the uninstaller API's app queries. Before each test the constructor writes two built-in app
 * manifests under the program's Resources folder. Dispose deletes that whole folder before the
 * base cleanup, so no test sees another's built-ins. Each test writes extension folders and
 * UninstallInfo.json through the base class helpers. It then calls AppsManager.initSetting
 * directly, or starts the uninstaller, which also calls it, before asserting.
 */
using System.IO;
using System.Linq;
using IxneVia.BL.Interfaces.Service.Store;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Xunit;

namespace RenraRen.Tests
{
    public class AppsTests : TestEnvironment
    {
        /// <summary>
        /// This folder sits under the program folder, not the per-test app-data folder, so the base
        /// class's reset does not touch it and only Dispose removes it.
        /// </summary>
        private static readonly string s_BuiltInApps = Path.Combine(ProgramFolder, "Resources", "builtin_extensions");

        public AppsTests()
        {
            foreach (var name in new[] { "Installed BuiltIn", "Other BuiltIn" })
            {
                // Folder names swap spaces for underscores while the manifest keeps the spaced
                // name, which is the name the uninstall info and the assertions use, e.g. folder
                // Installed_BuiltIn holds name "Installed BuiltIn".
                var folder = Directory.CreateDirectory(Path.Combine(s_BuiltInApps, name.Replace(' ', '_'))).FullName;
                File.WriteAllText(Path.Combine(folder, "manifest.json"), "{ \"meta\": { \"name\": \"" + name + "\", \"version\": \"2.0\", \"icon\": \"icon.png\" } }");
            }
        }

        public override void Dispose()
        {
            Directory.Delete(s_BuiltInApps, true);
            base.Dispose();
        }

        [Fact]
        public void InitSettingKeepsTheInstalledBuiltInAppsAndEveryExtensionOnDiskAtItsNewestVersion()
        {
            // Both calls return the same id because it depends only on author and name. The test
            // expects 1.10.0 to win, which an ordinal string comparison would not pick, since
            // "1.9.0" sorts after "1.10.0".
            var installed = WriteExtension("Installed", "1.9.0");
            WriteExtension("Installed", "1.10.0");
            var downloaded = WriteExtension("Downloaded", "3.0");
            // "Other BuiltIn" is left out of the packages and of the expected list. "Downloaded"
            // has a folder named in the manifest paths but no package entry, so it is expected
            // with IsInstalled false.
            WriteUninstallInfo(new[] { "Installed BuiltIn", "Extension_" + installed }, "Installed", "Downloaded");

            AppsManager.Instance.initSetting();
            var extensions = AppsManager.Instance.GetExtensions();

            // The assertion fixes the order: built-ins first, then the extensions in the order of
            // the manifest paths.
            Assert.Equal(new[] { "Installed BuiltIn", "Installed", "Downloaded" }, extensions.Select(e => e.DisplayName));
            Assert.Equal("1.10.0", extensions[1].Metadata.Version.ToString());
            Assert.Equal(new[] { true, true, false }, extensions.Select(e => e.IsInstalled));
            Assert.True(AppsManager.Instance.IsExtensionInstalled(installed));
            Assert.False(AppsManager.Instance.IsExtensionInstalled(downloaded));
        }

        [Fact]
        public void WithoutUninstallInfoThereAreNoApps()
        {
            // A version folder alone is not enough: with no UninstallInfo.json the list is
            // expected to be empty.
            WriteExtension("Installed", "1.0");

            AppsManager.Instance.initSetting();

            Assert.Empty(AppsManager.Instance.GetExtensions());
        }

        [Fact]
        public void TheApiListsInstalledAndDownloadedAppsButNotThoseKeptOutOfTheUninstaller()
        {
            // Replaces the constructor's manifest for this built-in with one that sets
            // disable_add_to_uninstaller, so it is expected in neither API answer even though it
            // is an installed package.
            File.WriteAllText(Path.Combine(s_BuiltInApps, "Other_BuiltIn", "manifest.json"), "{ \"meta\": { \"name\": \"Other BuiltIn\", \"disable_add_to_uninstaller\": true } }");
            var installed = WriteExtension("Installed", "1.0");
            var downloaded = WriteExtension("Downloaded", "2.0");
            WriteUninstallInfo(new[] { "Other BuiltIn", "Extension_" + installed }, "Installed", "Downloaded");
            var api = StartUninstaller(new FakeUninstallMenuApp()).API;

            var installedApps = CallApi(api.getInstalledApps);
            var downloadedApps = CallApi(api.getDownloadedApps);

            Assert.Equal("success", (string)installedApps["status"]);
            // JToken equality compares the whole array, so any extra app or field fails the check.
            // The id, name, version and author come from the manifest that WriteExtension writes.
            Assert.Equal(JToken.Parse($"[{{ 'id': '{installed}', 'name': 'Installed', 'version': '1.0', 'author': 'Tester' }}]"), installedApps["apps"]);
            // The downloaded list also includes the installed extension: each extension whose
            // folder the uninstall info names.
            Assert.Equal(new[] { installed, downloaded }, downloadedApps["apps"].Select(app => (string)app["id"]));
        }

        [Fact]
        public void TheApiFindsAGameOfTheGamesListAndAnswersNotFoundForAnUnknownOne()
        {
            Directory.CreateDirectory(AppDataFolder);
            // 7212 is expected to be found by its id with its title, while 1 matches no entry and
            // gives an error status.
            File.WriteAllText(Path.Combine(AppDataFolder, "GamesList.json"), "[ { \"id\": 5426, \"title\": \"Ranked Arena\" }, { \"id\": 7212, \"title\": \"Sky Forts\" } ]");
            WriteUninstallInfo(new string[0]);
            var api = StartUninstaller(new FakeUninstallMenuApp()).API;

            var game = CallApi(callback => api.getGameInfo(7212, callback));
            var unknown = CallApi(callback => api.getGameInfo(1, callback));

            Assert.Equal(JToken.Parse("{ 'status': 'success', 'gameInfo': { 'id': 7212, 'title': 'Sky Forts' } }"), game);
            Assert.Equal("error", (string)unknown["status"]);
        }

        [Fact]
        public void TheApiListsTheInstalledExtensionsWithAnActiveSubscription()
        {
            var subscribed = WriteExtension("Subscribed", "1.0");
            var unsubscribed = WriteExtension("Unsubscribed", "1.0");
            var downloaded = WriteExtension("Downloaded", "1.0");
            WriteUninstallInfo(new[] { "Extension_" + subscribed, "Extension_" + unsubscribed }, "Subscribed", "Unsubscribed", "Downloaded");
            var api = StartUninstaller(new FakeUninstallMenuApp()).API;
            // Set after the uninstaller starts and cleared in finally, because the base class
            // resets none of SubscriptionsService's state. The downloaded extension is subscribed
            // too but is expected to be left out because it is not an installed package.
            SubscriptionsService.SetActiveSubscription(subscribed, true);
            SubscriptionsService.SetActiveSubscription(downloaded, true);
            try
            {
                var result = CallApi(api.getExtensionsWithActiveSubscriptions);

                Assert.Equal(new[] { subscribed }, result["extensions"].Select(id => (string)id));
            }
            finally
            {
                SubscriptionsService.SetActiveSubscription(subscribed, false);
                SubscriptionsService.SetActiveSubscription(downloaded, false);
            }
        }

        [Fact]
        public void RemoveAllUrlSchemeProtocolsUnregistersTheSchemesOfTheExtensions()
        {
            // The scheme comes from the url_protocol section of the manifest data.
            WriteExtension("Linked", "1.0", new { url_protocol = new { scheme = "linked-app" } });
            WriteUninstallInfo(new string[0], "Linked");
            SetRegistryValue(Registry.CurrentUser, @"Software\Classes\linked-app", "URL Protocol", "");
            // other-app belongs to no extension, so it must survive the call.
            SetRegistryValue(Registry.CurrentUser, @"Software\Classes\other-app", "URL Protocol", "");
            AppsManager.Instance.initSetting();

            AppsManager.Instance.RemoveAllUrlSchemeProtocols();

            Assert.Null(Registry.CurrentUser.OpenSubKey(@"Software\Classes\linked-app"));
            Assert.NotNull(Registry.CurrentUser.OpenSubKey(@"Software\Classes\other-app"));
            // Removed here because the base class clears only the Ixnevia keys.
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Classes\other-app");
        }
    }
}
