/*
 * Tests how UninstallerManager.Init finds and reads the uninstaller app's manifest, whether from
 * the app folder or from the uninstaller.opk zip. Each test starts with no app folder and writes
 * the zip with writeOpk when it needs one. Dispose deletes any app folder that Init unpacked,
 * restores the shipped one and removes the package folder, in that order.
 */
using System;
using System.IO;
using System.IO.Compression;
using Xunit;

namespace RenraRen.Tests
{
    /// <summary>Each test moves the shipped Resources\uninstaller aside and puts it back.</summary>
    public class UninstallerManagerTests : TestEnvironment
    {
        private static readonly string s_AppFolder = Path.Combine(ProgramFolder, "Resources", "uninstaller");
        /// <summary>
        /// A sibling of the app folder, so each Directory.Move is a rename within Resources.
        /// </summary>
        private static readonly string s_Shipped = s_AppFolder + ".shipped";
        private static readonly string s_Opk = Path.Combine(ProgramFolder, "Resources", "default_extensions", "uninstaller.opk");

        public UninstallerManagerTests()
        {
            // With the folder gone, Init has to fall back to the package, or throw when there is
            // none.
            Directory.Move(s_AppFolder, s_Shipped);
        }

        public override void Dispose()
        {
            // Deleted first because Directory.Move throws when the destination already exists.
            if (Directory.Exists(s_AppFolder))
                Directory.Delete(s_AppFolder, true);
            Directory.Move(s_Shipped, s_AppFolder);
            // Removes the whole default_extensions folder, and only when a test wrote the package.
            if (File.Exists(s_Opk))
                Directory.Delete(Path.GetDirectoryName(s_Opk), true);
            base.Dispose();
        }

        private static void writeOpk(string manifest)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(s_Opk));
            // A zip with the single entry manifest.json. The writer and then the archive are
            // disposed, which flushes the entry before Init opens the file.
            using (var zip = ZipFile.Open(s_Opk, ZipArchiveMode.Create))
            using (var writer = new StreamWriter(zip.CreateEntry("manifest.json").Open()))
            {
                writer.Write(manifest);
            }
        }

        [Fact]
        public void InitReadsTheShippedManifestForTheStartUrl()
        {
            // Puts the shipped app back for this test only. The finally moves it aside again so
            // that Dispose finds it where it expects.
            Directory.Move(s_Shipped, s_AppFolder);
            try
            {
                UninstallerManager.Instance.Init(new FakeUninstallMenuApp());

                Assert.Equal("ixnevia-extension://files/index.html", UninstallerManager.Instance.GetStartUrl());
                Assert.Equal(new[] { "https://*.ixnevia.com" }, UninstallerManager.Instance.Data.ExternallyConnectable.Matches);
            }
            finally
            {
                Directory.Move(s_AppFolder, s_Shipped);
            }
        }

        [Fact]
        public void AMissingAppIsUnpackedFromTheOpkAndAnEmptyDataSectionTakesTheDefaults()
        {
            // An empty data object is enough to load. The start URL and the Timeout of 5 are
            // expected to come from defaults.
            writeOpk("{ \"meta\": { \"name\": \"Uninstaller\" }, \"data\": {} }");

            UninstallerManager.Instance.Init(new FakeUninstallMenuApp());

            // The package is expected to be unpacked into the app folder, not only read.
            Assert.True(File.Exists(Path.Combine(s_AppFolder, "manifest.json")));
            Assert.Equal("ixnevia-extension://files/index.html", UninstallerManager.Instance.GetStartUrl());
            Assert.Equal(5, UninstallerManager.Instance.Data.Timeout);
        }

        [Fact]
        public void ARelativeStartupFileIsServedOverTheExtensionScheme()
        {
            writeOpk("{ \"data\": { \"startup_file\": \"files/start.html\" } }");

            UninstallerManager.Instance.Init(new FakeUninstallMenuApp());

            Assert.Equal("ixnevia-extension://files/start.html", UninstallerManager.Instance.GetStartUrl());
        }

        [Fact]
        public void WithNeitherAppNorOpkInitFails()
        {
            // With no app folder and no package, Init is expected to throw a plain Exception with
            // this message.
            var error = Assert.Throws<Exception>(() => UninstallerManager.Instance.Init(new FakeUninstallMenuApp()));

            Assert.Equal("missing uninstaller manifest file", error.Message);
        }

        [Fact]
        public void AManifestWithoutDataFailsToLoad()
        {
            // Unlike the empty data object above, a manifest with only a meta section fails to
            // load, so the data section must be present.
            writeOpk("{ \"meta\": { \"name\": \"Uninstaller\" } }");

            var error = Assert.Throws<Exception>(() => UninstallerManager.Instance.Init(new FakeUninstallMenuApp()));

            Assert.Equal("Failed loading uninsaller app manifest", error.Message);
        }
    }
}
