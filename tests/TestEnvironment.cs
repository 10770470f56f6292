/*
 * A base class that gives each xUnit test a fresh environment, plus helpers to drive the
 * uninstaller. The static constructor runs once: it hooks an assembly resolver and puts a script
 * named rundll32 first on PATH, and that script appends what it prints to a log. The instance
 * constructor points XDG_DATA_HOME at a new temp folder, deletes the Ixnevia registry keys and the
 * log, and clears the AppsManager singleton. Dispose disposes the windows that StartUninstaller
 * made. Parallel runs are disabled for the whole assembly, so these resets never act on process
 * state that another running test is using.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Windows.Forms;
using Ixnevia.Cef;
using IxneVia.BL.Interfaces.ODKv2;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RenraRen.Control.Forms;
using RenraRen.Web;
using Xilium.CefGlue;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RenraRen.Tests
{
    /// <summary>
    /// Each test gets its own app-data folder, an empty Ixnevia registry, an empty rundll32 log and new singletons.
    /// Run with HOME and MONO_REGISTRY_PATH pointing at temporary folders (see README).
    /// </summary>
    public abstract class TestEnvironment : IDisposable
    {
        /// <summary>
        /// The Resources folders the tests write to, and the folder holding the rundll32 program,
        /// are resolved from this folder.
        /// </summary>
        protected static readonly string ProgramFolder = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
        private static readonly string s_Rundll32Log;
        private static AssemblyBuilder s_Wpf;
        /// <summary>
        /// Filled by StartUninstaller so that Dispose can dispose each window.
        /// </summary>
        private readonly List<Form> m_Windows = new List<Form>();

        static TestEnvironment()
        {
            // Hooked in the static constructor, so it is in place before any test loads a type
            // that refers to PresentationFramework.
            AppDomain.CurrentDomain.AssemblyResolve += resolveWpfWindowState;

            // rundll32 is the stand-in in stubs/, its output recorded
            var stubs = Path.GetFullPath(Path.Combine(ProgramFolder, "..", "..", "..", "..", "stubs"));
            // The folder name carries the process id, so separate test processes get separate
            // scripts and logs.
            var bin = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "renraren-tests-" + Process.GetCurrentProcess().Id)).FullName;
            s_Rundll32Log = Path.Combine(bin, "rundll32.log");
            // The script forwards its arguments to the rundll32 program four folders above the
            // program folder and appends its output to the log. OpenedUrls then strips "rundll32:
            // open " from each line.
            File.WriteAllText(Path.Combine(bin, "rundll32"), $"#!/bin/sh\nexec '{stubs}/rundll32' \"$@\" >> '{s_Rundll32Log}'\n");
            Process.Start("chmod", "+x " + Path.Combine(bin, "rundll32")).WaitForExit();
            // Prepended so that this script is found before any other rundll32 on PATH.
            Environment.SetEnvironmentVariable("PATH", bin + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
        }

        protected TestEnvironment()
        {
            // A new GUID-named folder for each test. AppDataFolder is derived from this variable,
            // so every file a test writes starts out absent.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName);
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Ixnevia", false);
            Registry.LocalMachine.DeleteSubKeyTree(@"Software\Ixnevia", false);
            File.Delete(s_Rundll32Log);
            // Setting the private static field to null by reflection drops the previous test's
            // manager and the apps it loaded.
            typeof(AppsManager).GetField("s_Instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        public virtual void Dispose()
        {
            m_Windows.ForEach(window => window.Dispose());
        }

        /// <summary>
        /// For example, XDG_DATA_HOME set to /tmp/abc gives /tmp/abc/Ixnevia.
        /// </summary>
        protected static string AppDataFolder => Path.Combine(Environment.GetEnvironmentVariable("XDG_DATA_HOME"), "Ixnevia");

        /// <summary>The URLs handed to rundll32 (in order: the processes may end in any order), once <paramref name="count"/> are there or a while has passed.</summary>
        protected static string[] OpenedUrls(int count)
        {
            string[] urls = null;
            // The condition rereads the whole log on each poll and stores it in urls. If the count
            // is never reached, the last read is still returned when the time runs out.
            PumpMessages(() => (urls = File.Exists(s_Rundll32Log) ? File.ReadAllLines(s_Rundll32Log) : new string[0]).Length >= count);
            // Sorted by ordinal comparison, so the result does not depend on the order in which
            // the lines were written.
            return urls.Select(line => line.Replace("rundll32: open ", "")).OrderBy(url => url, StringComparer.Ordinal).ToArray();
        }

        protected static void SetRegistryValue(RegistryKey root, string subKey, string name, object value)
        {
            // CreateSubKey opens the key if it already exists, so repeated calls with one path add
            // values to the same key.
            using (var key = root.CreateSubKey(subKey))
            {
                key.SetValue(name, value);
            }
        }

        /// <summary>Starts the uninstaller as App.Init does, and returns its window.</summary>
        protected UninstallerWindowForm StartUninstaller(FakeUninstallMenuApp app)
        {
            // Init reads the uninstaller manifest, whose ExternallyConnectable list is then handed
            // to CefUtils. initSetting loads the apps before the window is built.
            UninstallerManager.Instance.Init(app);
            CefInit.InitalizeCef(54286, "UninsallerCache", new IxneviaUninstallerCefApp(new[] { "--disable-gpu" }));
            CefRuntime.RegisterSchemeHandlerFactory("ixnevia-extension", null, new IxneviaSchemeHandlerFactory());
            CefUtils.AddExternallyConnectables("ixnevia-extension://files/index.html", UninstallerManager.Instance.Data.ExternallyConnectable);
            AppsManager.Instance.initSetting();
            var window = new UninstallerWindowForm();
            m_Windows.Add(window);
            return window;
        }

        /// <summary>Writes an extension's version folder under the app-data folder; returns the extension's id.</summary>
        protected static string WriteExtension(string name, string version, object data = null)
        {
            // One folder per version under Extensions\<name>: the folder that WriteUninstallInfo
            // lists as a manifest path.
            var folder = Directory.CreateDirectory(Path.Combine(AppDataFolder, "Extensions", name, version)).FullName;
            var manifest = new { type = "WebApp", meta = new { name, author = "Tester", version }, data = data ?? new { } };
            File.WriteAllText(Path.Combine(folder, "manifest.json"), JsonConvert.SerializeObject(manifest));
            // The id depends only on the author "Tester" and the name, so two versions of one name
            // give the same id.
            return IxneVia.Client.CommonUtils.SharedFramework.Utils.CalculatePackageId("Tester", name);
        }

        /// <summary>Writes the uninstall info the client leaves: extensions by name, the installed packages as given.</summary>
        protected static void WriteUninstallInfo(string[] installedPackages, params string[] extensionNames)
        {
            // An anonymous type whose property names match UninstallInfo's, so the client's JSON
            // reader fills InstalledPackages and InstalledExtensionsManifestPaths.
            var info = new
            {
                InstalledPackages = installedPackages,
                InstalledExtensionsManifestPaths = extensionNames.Select(name => Path.Combine(AppDataFolder, "Extensions", name))
            };
            Directory.CreateDirectory(AppDataFolder);
            File.WriteAllText(Path.Combine(AppDataFolder, "UninstallInfo.json"), JsonConvert.SerializeObject(info));
        }

        /// <summary>Calls an API method with a JavaScript callback and returns what it was called with.</summary>
        protected static JObject CallApi(Action<ODKv2API.JSFunctionDescriptor> method)
        {
            object[] result = null;
            // result is read right after the call, so the API method must call back before it
            // returns. Single() then requires the callback to have received exactly one argument.
            method(new ODKv2API.JSFunctionDescriptor(args => result = args));
            return JObject.FromObject(result.Single());
        }

        protected static void PumpMessages(Func<bool> until)
        {
            var watch = Stopwatch.StartNew();
            // Pumps Windows Forms messages so that queued work on this thread can run, polling
            // every 20 ms for at most 3000 ms.
            while (!until() && watch.ElapsedMilliseconds < 3000)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
        }

        // Mono has no WPF; the window's WindowRestoreState is of WPF's WindowState, so that one enum is stood in.
        private static Assembly resolveWpfWindowState(object sender, ResolveEventArgs args)
        {
            // Returning null for any other name lets normal resolution go on.
            if (!args.Name.StartsWith("PresentationFramework,"))
                return null;

            // Built once and cached, so every resolve returns the same assembly and the enum keeps
            // a single type identity.
            if (s_Wpf == null)
            {
                s_Wpf = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("PresentationFramework"), AssemblyBuilderAccess.Run);
                var windowState = s_Wpf.DefineDynamicModule("PresentationFramework").DefineEnum("System.Windows.WindowState", TypeAttributes.Public, typeof(int));
                // The values match WPF's WindowState: Normal 0, Minimized 1, Maximized 2.
                windowState.DefineLiteral("Normal", 0);
                windowState.DefineLiteral("Minimized", 1);
                windowState.DefineLiteral("Maximized", 2);
                windowState.CreateType();
            }
            return s_Wpf;
        }
    }

    /// <summary>
    /// Its settable flags let a test shape the app passed to UninstallerManager.Init; they default
    /// to false and null.
    /// </summary>
    public class FakeUninstallMenuApp : IUninstallMenuApp
    {
        public bool ShouldUninstallOnShutdown { get; set; }

        public string UrlOverride { get; set; }

        public bool ShouldSkipSurvey { get; set; }
    }
}
