/*
 * Runs the uninstaller UI as a WPF application. On startup it hooks both unhandled-exception
 * sources, then initializes the uninstaller manager, CEF, the apps manager and the main window in
 * that order. A failure in Init and any later unhandled exception both go to ShutdownAndUninstall,
 * which raises ShouldUninstallOnShutdown and shuts down. OnExit reads that flag to choose the exit
 * code. When the flag is set, OnExit also unregisters extension URL protocols and launches the
 * survey unless ShouldSkipSurvey is set.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using IxneVia.Client.CommonUtils.Logging;
using Ixnevia.Cef;
using Xilium.CefGlue;
using IxneVia.CEF.JavaScriptBinding;
using System.Security.Permissions;
using RenraRen.Control.Forms;
using System.Linq;
using IxneVia.BL.Interfaces.DataStructures;
using IxneVia.Client.CommonUtils;
using Ixnevia.Extensions;
using RenraRen;
using RenraRen.Control;
using RenraRen.Web;
using System.Collections.Concurrent;

namespace RenraRen
{
    public class App : Application, IUninstallMenuApp
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger(false);
        private UninstallerWindowForm m_MainWindow;
        private static HashSet<string> m_SentErrorHashes = new HashSet<string>();

        override protected void OnStartup(StartupEventArgs i_StartupEvents)
        {
            base.OnStartup(i_StartupEvents);

            // Handlers are attached before Init so that exceptions raised later, on any thread,
            // still end in a shutdown.
            this.Dispatcher.UnhandledException += Dispatcher_UnhandledException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            Init();
        }

        private void Init()
        {
            try
            {
                // Must run before initCEF, which reads
                // UninstallerManager.Instance.Data.ExternallyConnectable.
                UninstallerManager.Instance.Init(this);

                // CEF
                initCEF();

                InitAppsManager();

                m_MainWindow = new UninstallerWindowForm();
            }
            catch (Exception ex)
            {
                s_Logger.LogErrorEx("Failed to initialize the uninstaller", ex);
                // An initialization failure is handled as an uninstall request, so the process
                // exits with code 2 and runs the uninstall exit steps.
                ShutdownAndUninstall();
            }
        }

        private void InitAppsManager()
        {
            AppsManager.Instance.initSetting();
        }

        private void ShutdownAndUninstall()
        {
            s_Logger.LogInfo("ShutdownAndUninstall");
            // Set before Shutdown because OnExit, which runs during the shutdown, reads it.
            ShouldUninstallOnShutdown = true;
            this.Shutdown();    // the uninstallation will be done in OnExit
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // 2 when an uninstall was requested and 0 otherwise; it becomes the process exit code.
            int rc = (ShouldUninstallOnShutdown ? 2 : 0);

            s_Logger.LogInfo($"exit ({rc})");

            e.ApplicationExitCode = rc;

            // Protocol removal and the survey happen only on the uninstall path, with UrlOverride
            // passed to the survey launcher as given.
            if (ShouldUninstallOnShutdown)
            {
                AppsManager.Instance?.RemoveAllUrlSchemeProtocols();

                if (!ShouldSkipSurvey)
                    UninstallSurveyLauncher.Launch(UrlOverride);
            }

            base.OnExit(e);
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Exception objects that are not Exception instances are ignored here.
            var ex = e.ExceptionObject as Exception;
            if (ex != null)
                handleUnhandledException(ex);
        }

        private void Dispatcher_UnhandledException(object i_Sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Marking the exception handled keeps WPF from ending the process before the crash is
            // saved and the shutdown runs.
            e.Handled = true;
            handleUnhandledException(e.Exception);
        }

        private void handleUnhandledException(Exception ex)
        {
            try
            {
                CrashHelper.SaveException(ex, "UnhandledException");
            }
            finally
            {
                ShutdownOnMainThread();
            }
        }

        private void ShutdownOnMainThread()
        {
            try
            {
                // Off the UI thread, the call is marshalled synchronously through
                // Dispatcher.Invoke; the re-entered call then passes CheckAccess and performs the
                // shutdown.
                if (!CheckAccess())
                {
                    Dispatcher.Invoke(new Action(ShutdownOnMainThread));
                    return;
                }

                ShutdownAndUninstall();
            }
            catch
            {
                // If the dispatcher route fails, shutdown is tried once more from the current
                // thread, and any further exception is discarded.
                try
                {
                    ShutdownAndUninstall();
                }
                catch
                {
                }
            }
        }

        public UninstallerWindowForm UninstallerWindow
        {
            get
            {
                return m_MainWindow;
            }
        }


        public bool ShouldUninstallOnShutdown { get; set; }

        public string UrlOverride { get; set; }

        public bool ShouldSkipSurvey { get; set; }

        private static void initCEF()
        {
            s_Logger.LogInfo("initializing CEF");

            // GPU use is turned off and requests carry the uninstaller user agent.
            var additionalArguments = new List<string>
            {                
                "--disable-gpu",
                "--disable-gpu-compositing",
                "--user-agent=" + UserAgents.IxneviaUninstallerAgent
            };

            CefInit.InitalizeCef(54286, "UninsallerCache", new IxneviaUninstallerCefApp(additionalArguments.ToArray()));

            // IxneviaSchemeHandlerFactory serves pages under the ixnevia-extension scheme; that
            // scheme's index page is then registered with the externally connectable list from the
            // uninstaller data.
            CefRuntime.RegisterSchemeHandlerFactory("ixnevia-extension", null, new IxneviaSchemeHandlerFactory());
            CefUtils.AddExternallyConnectables("ixnevia-extension://files/index.html", UninstallerManager.Instance.Data.ExternallyConnectable);
        }

    }
}
