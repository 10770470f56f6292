using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32.TaskScheduler;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Kernel32;
using Task = System.Threading.Tasks.Task;

namespace RenraRen
{
    /// <summary>
    /// Every command goes either to a running Quick Launcher window or to a newly started
    /// Ixnevia.exe.
    /// </summary>
    public static class UninstallAppHelper
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger();

        private const string kIxneviaAppFilename = "Ixnevia.exe";

        /// <summary>
        /// Send set of app ids to the Ixnevia QL to unintall.
        /// </summary>
        /// <param name="extensionIds">Ids separated by ','</param>
        /// <returns>bool value whether succeed or not</returns>
        public static bool DoUninstallApps(string[] extensionIds)
        {
            // Example: ["a","b"] gives "-silent --uninstall-multiple-apps a,b". An empty array
            // leaves a trailing space and no ids.
            var args = string.Join(",", extensionIds);
            return ExecuteUninstallCommand("-silent --uninstall-multiple-apps " + args);
        }

        /// <summary>
        /// Ask the Ixnevia client to open the store page of an app.
        /// </summary>
        public static bool DoOpenStore(string appId)
        {
            return ExecuteUninstallCommand("--open-store-app " + appId);
        }

        /// <summary>
        /// The window is found by exact title. The args string is also passed as
        /// RunOWWithUninstallCMD's first parameter, which only appears in its error log.
        /// </summary>
        private static bool ExecuteUninstallCommand(string args)
        {
            IntPtr hOWQuickLauncher = Kernel32Wrapper.FindWindow(null, "Ixnevia Quick Launcher");

            if (hOWQuickLauncher == IntPtr.Zero)
            {
                return RunOWWithUninstallCMD(args, args);
            }
            else
            {
                return SendDockMessage(hOWQuickLauncher, args);
            }
        }

        /// <summary>
        /// Uninstall set of applications in case requried.
        /// This function will first use Ixnevia to uninstall the selected applications
        /// and only after the Ixnevia client has terminated the application will return
        /// 
        /// NOTICE: This function does not handle self uninstall OW app.
        /// </summary>
        public async static Task DoUninstallAppsBeforeClientUninstall()
        {
            // This stays 0 only when no enabled extension has an uninstall window, and that case
            // skips all work below.
            int requiredTimeMs = 0;

            var allExtentions = AppsManager.Instance.GetExtensions();
            bool isAnySelfUninstallExtension = false;
            foreach (var e in allExtentions)
            {
                var webAppSettings = e.Data as WebAppSettings;
                if (e.IsEnabled && webAppSettings?.UninstallWindow != null)
                {
                    //at least 10 seconds when any extension has an uninstall window
                    requiredTimeMs = Math.Max((Math.Max(requiredTimeMs, webAppSettings.UninstallWindow.RequiredRuntime)), 10000);
                    if (Ixnevia.Extensions.Extensions.IsSelfUninstallOnly(e.UID))
                    {
                        isAnySelfUninstallExtension = true;
                    }
                }
            }

            // There is no application with an uninstall method, therfore no need to wait
            if (requiredTimeMs == 0)
            {
                return;
            }

            string args = "-silent --run-app-uninstalls";

            IntPtr hOWQuickLauncher = Kernel32Wrapper.FindWindow(null, "Ixnevia Quick Launcher");
            if (hOWQuickLauncher == IntPtr.Zero)
            {
                //simulate client closed time since we're about to start a new process
                requiredTimeMs += 5000;
                RunOWWithUninstallCMD(null, args);
            }
            else
            {
                SendDockMessage(hOWQuickLauncher, args);
            }
            // When any self-uninstall-only extension is present, the method returns right after
            // dispatching and does not wait for the client.
            if (!isAnySelfUninstallExtension)
            {
                await WaitForIxneviaClientToClose(requiredTimeMs);
            }
        }

        /// <summary>
        /// Returns true only if the first "Ixnevia" process exits within 1.5 × requiredTimeMs. It
        /// returns false if none is running, on timeout, or on error. Only that first process is
        /// waited on.
        /// </summary>
        private static async Task<bool> WaitForIxneviaClientToClose(int requiredTimeMs)
        {
            try
            {
                Process[] ixneviaProcesses = Process.GetProcessesByName("Ixnevia");
                if (ixneviaProcesses == null || ixneviaProcesses.Length == 0)
                    return false;

                Process ixneviaProcess = ixneviaProcesses[0];

                // Example: 15000 ms gives a 22500 ms timeout.
                int timeout = (int)(requiredTimeMs * 1.5); // add 50% grace on the timeout given, taking into account there are possible delays for this check
                // A token passed to the Task constructor only stops a task that has not started.
                // Once running, WaitForExit's own timeout bounds the wait.
                var cancelSource = new CancellationTokenSource(timeout);

                var waitForProccessExit = new Task(() =>
                {
                    try
                    {
                        bool hasTimeout = !ixneviaProcess.WaitForExit(timeout);
                        s_Logger.LogInfo("Ixnevia process terminated, proceeding...");

                        if (hasTimeout)
                            throw new OperationCanceledException();
                        return;

                    }
                    catch (OperationCanceledException ex)
                    {
                        throw ex;
                    }
                    catch
                    {
                        return; // Process already closed
                    }
                }, cancelSource.Token);

                try
                {
                    waitForProccessExit.Start();
                    await waitForProccessExit;
                }
                catch (OperationCanceledException)
                {
                    // A timeout surfaces here as OperationCanceledException from the task and maps
                    // to false.
                    return false;
                }
                catch (Exception)
                {
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                s_Logger.LogErrorEx("Fail to wait for Ixnevia process to close", e);
            }
            return false;
        }

        private static bool SendDockMessage(IntPtr dockWindow, string args)
        {
            JObject msg = new JObject();
            msg["MessageType"] = "SecondInstanceWithArguments";
            // Args are split on single spaces into a JSON array, e.g. "-silent
            // --run-app-uninstalls" becomes ["-silent","--run-app-uninstalls"]. An id containing a
            // space would be split too.
            msg["Args"] = JToken.FromObject(args.Split(' '));
            s_Logger.LogInfo(string.Format("Sending uninsaller message to ixnevia client - {0} - {1}", msg["MessageType"], msg["Args"]));
            string message = JsonConvert.SerializeObject(msg);
            if (!User32.SendWindowsStringMessage(dockWindow, IntPtr.Zero, message))
            {
                s_Logger.LogError(string.Format("Failed to send message to other instance: {0}, GLE={1}", message, NativeMethods.GetLastError()));
                return false;
            }
            return true;
        }

        private static bool RunOWWithUninstallCMD(string extensionId, string args)
        {
            try
            {
                // Ixnevia.exe is expected in the parent of this assembly's folder.
                var ixneviaAppPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), @"../", kIxneviaAppFilename);
                if (!File.Exists(ixneviaAppPath))
                {
                    s_Logger.LogError("Can't find Ixnevia application file:" + ixneviaAppPath);
                    return false;
                }
                s_Logger.LogInfo("executing Ixnevia client with command line: " + ixneviaAppPath + " " + args);
                if (!LaunchProcess(ixneviaAppPath, args))
                {
                    s_Logger.LogInfo("Fail executing Ixnevia client with command line: " + ixneviaAppPath + " " + args);
                    return false;
                }
                // After a successful launch the caller is blocked for one more second before true
                // is returned.
                Thread.Sleep(1000);
                return true;
            }
            catch (Exception e)
            {
                s_Logger.LogErrorEx("Error while launching Ixnevia for uninstall app: " + extensionId, e);
                return false;
            }
        }

        /// <summary>
        /// Starts the target through Task Scheduler with an interactive-token logon, so it runs in
        /// the logged-on user's session. True means Run was called, not that the process succeeded.
        /// </summary>
        internal static bool LaunchProcess(string path, string arguments = null)
        {
            try
            {
                if (string.IsNullOrEmpty(path))
                {
                    return false;
                }
                if (!File.Exists(path))
                {
                    return false;
                }

                using (var service = new TaskService())
                {
                    // The trigger is disabled, so the task runs only through the explicit Run
                    // call.
                    service.AddTask("OWUninstallerRun",
                        new TimeTrigger { StartBoundary = DateTime.Now, Enabled = false },
                        new ExecAction(path, arguments, new FileInfo(path).Directory.FullName),
                        null, //user name=null
                        null, //password=null
                        TaskLogonType.InteractiveToken)
                        .Run();

                    //no need to wait for task to finish execution - cleanup in separate task/thread ASAP
                    var t = Task.Run(() =>
                    {
                        try
                        {
                            //Wait 3 seconds before delete the task from TaskScheduler
                            // To make sure it isn't consume by anything (it should execute in 100 ms at most), but next deployment will run within other time sample.
                            Thread.Sleep(3000);
                            using (var service2 = new TaskService())
                            {
                                //will delete the task from the TaskService
                                service2.RootFolder.DeleteTask("OWUninstallerRun");
                            }
                        }
                        catch
                        {//nop
                        }
                    });
                }
            }
            catch (Exception e)
            {
                // False is also returned, without logging, for a null or empty path or a missing
                // file.
                s_Logger.LogErrorEx("Fail to run process: " + path, e);
                return false;
            }
            return true;
        }
    }
}
