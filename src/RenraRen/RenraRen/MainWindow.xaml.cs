/*
 * Runs an uninstall confirmation window that shows the partner name and the current date, reports
 * counters to two analytics endpoints, and ends the application with an exit code that tells
 * confirm from cancel. The constructor reads the partner ID from the registry into the dependency
 * properties before it sends the window-open counter, because SendAnalytics reads PartnerID. The
 * confirm, cancel and close handlers share the CloseAnalyticsSend flag, so closing the window does
 * not send a second closing counter. The interop region starts a process in the active console
 * user's session.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using TelviZa;
using IxneVia.BL.Interfaces.Enums;

namespace RenraRen
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Dependency properties let these values take part in WPF binding; PartnerID also feeds
        /// the analytics query and the survey link.
        /// </summary>
        public static readonly DependencyProperty PartnerIDProperty = DependencyProperty.Register("PartnerID", typeof(int), typeof(MainWindow));
        public static readonly DependencyProperty PartnerNameProperty = DependencyProperty.Register("PartnerName", typeof(string), typeof(MainWindow));
        public static readonly DependencyProperty GraveDateProperty = DependencyProperty.Register("GraveDate", typeof(string), typeof(MainWindow));

        public int PartnerID
        {
            get { return (int)GetValue(PartnerIDProperty); }
            set
            {
                SetValue(PartnerIDProperty, value);
            }
        }

        public string PartnerName
        {
            get { return (string)GetValue(PartnerNameProperty); }
            set
            {
                SetValue(PartnerNameProperty, value);
            }
        }

        public string GraveDate
        {
            get { return (string)GetValue(GraveDateProperty); }
            set
            {
                SetValue(GraveDateProperty, value);
            }
        }

        /// <summary>
        /// Survey page opened on confirm; openUninstallSurvey appends the partner ID to it as a
        /// query parameter.
        /// </summary>
        private const string k_IxneviaUninstallSurveyUri = @"http://client.ixnevia.com/UninstallSurvey.html";

        /// <summary>
        /// Order matters here: the partner properties must be set before SendAnalytics, which
        /// formats PartnerID into the counter request.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            // Month, day and year are joined with dots and no zero padding, so single-digit months
            // and days give a shorter string, and the order ignores the current culture.
            GraveDate = DateTime.Now.Month + "." + DateTime.Now.Day + "." + DateTime.Now.Year;

            m_PartnerID = IxneVia.Client.BL.Utils.PartnersHelper.FetchPartnerIdFromRegistry();
            PartnerID = m_PartnerID;
            PartnerName = IxneVia.Client.BL.Utils.PartnersHelper.GetPartnerShortNameDefitinized(m_PartnerID);
            // A partner whose short name differs from this exact, case-sensitive literal gets a
            // suffix on its displayed name.
            if (PartnerName != "Ixnevia")
            {
                PartnerName += " (powered by Ixnevia)";
            }

            SendAnalytics(AnalyticsWindowOpen);

            this.Loaded += MainWindow_Loaded;
        }

        /// <summary>
        /// Brings the window to the foreground once it has loaded, since in the constructor it is
        /// not yet shown.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this.Activate();
        }

        /// <summary>
        /// Confirm path: the flag is set first so the Closing event raised during Shutdown adds no
        /// cancel counter; then the confirm counter is sent, the survey opens, and the process
        /// exits.
        /// </summary>
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            CloseAnalyticsSend = true;
            SendAnalytics(AnalyticsConfirmUninstall);

            openUninstallSurvey(PartnerID);

            // Exit code 1 marks a confirmed uninstall; both cancel paths exit with 0.
            Application.Current.Shutdown(1);
        }

        /// <summary>
        /// Builds the survey link with the partner ID and opens it through the shell's URL protocol
        /// handler; any failure is swallowed so that confirming still shuts down.
        /// </summary>
        private static void openUninstallSurvey(int registryPartnerId)
        {
            try
            {
                // The constant has no '?', so the first branch runs; for partner 42 the result is
                // the survey address followed by "?partnerId=42". An address that already had a
                // query would be extended with '&' instead.
                string uriArguments = k_IxneviaUninstallSurveyUri;

                // Check if the url
                if (uriArguments.IndexOf("?") == -1)
                {
                    uriArguments = uriArguments + "?";
                }
                else
                {
                    uriArguments = uriArguments + "&";
                }

                uriArguments = uriArguments + "partnerId=" + registryPartnerId;

                // Got this from http://stackoverflow.com/questions/5972893/how-can-i-launch-a-browser-from-c-net-in-windows-7-that-works-properly
                Process process = new Process();
                // rundll32 with url.dll's FileProtocolHandler hands the URI to the registered
                // handler for its scheme; rundll32 itself is started directly as an executable.
                process.StartInfo.Arguments = "url.dll,FileProtocolHandler " + uriArguments;
                process.StartInfo.FileName = "rundll32";
                process.StartInfo.UseShellExecute = false;
                process.Start();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The cancel path mirrors the confirm path without the survey and exits with code 0.
        /// </summary>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            CloseAnalyticsSend = true;
            SendAnalytics(AnalyticsCancelUninstall);
            Application.Current.Shutdown(0);
        }

        /// <summary>
        /// Lets the user move the window by dragging its root element; DragMove needs the left
        /// button held, which this event guarantees.
        /// </summary>
        private void Layout_Root_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// Behaves the same as Cancel_Click, for a second cancel-style button.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            CloseAnalyticsSend = true;
            SendAnalytics(AnalyticsCancelUninstall);
            Application.Current.Shutdown(0);
        }

        /// <summary>
        /// Base for the feature pages; FeatureLogo_Click appends a page name to it.
        /// </summary>
        private static string k_IxneviaWebsiteUri = @"http://www.Ixnevia.com/Features/";

        /// <summary>
        /// Maps the clicked button's Name to a feature page and opens that page. The sender must be
        /// a Button, because the cast runs outside the try block and would throw otherwise.
        /// </summary>
        private void FeatureLogo_Click(object sender, RoutedEventArgs e)
        {
            string logo_Name = ((Button)sender).Name;
            string defRedirectLink = string.Empty;

            switch (logo_Name)
            {
                case "SkypeLogo":
                    {
                        defRedirectLink = k_IxneviaWebsiteUri + "Skype";
                        break;
                    }
                // These four chat logo names all lead to the same Multi-Chat page.
                case "FacebookChatLogo":
                    {
                        defRedirectLink = k_IxneviaWebsiteUri + "Multi-Chat";
                        break;
                    }
                case "GTalkLogo":
                    {
                        defRedirectLink = k_IxneviaWebsiteUri + "Multi-Chat";
                        break;
                    }
                case "SteamChatLogo":
                    {
                        defRedirectLink = k_IxneviaWebsiteUri + "Multi-Chat";
                        break;
                    }
                case "YahooChatLogo":
                    {
                        defRedirectLink = k_IxneviaWebsiteUri + "Multi-Chat";
                        break;
                    }
                case "VideoRecorderLogo":
                    {
                        defRedirectLink = k_IxneviaWebsiteUri + "Video-Recorder";
                        break;
                    }
                case "ImageCaptureLogo":
                    {
                        defRedirectLink = k_IxneviaWebsiteUri + "Screen-Capture";
                        break;
                    }
                case "AlarmClockLogo":
                    {
                        defRedirectLink = k_IxneviaWebsiteUri + "Alarm-Clock";
                        break;
                    }
                case "MusicPlayerLogo":
                    {
                        defRedirectLink = k_IxneviaWebsiteUri + "Music-Player";
                        break;
                    }
                case "BrowserLogo":
                    {
                        defRedirectLink = k_IxneviaWebsiteUri + "Web-Browser";
                        break;
                    }
                case "TeamSpeakLogo":
                    {
                        defRedirectLink = k_IxneviaWebsiteUri + "TeamSpeak";
                        break;
                    }
                case "FacebookLogo":
                    {
                        defRedirectLink = k_IxneviaWebsiteUri + "Facebook";
                        break;
                    }
                case "TwitterLogo":
                    {
                        defRedirectLink = k_IxneviaWebsiteUri + "Twitter";
                        break;
                    }
                // Any unlisted button name falls back to the same page as TeamSpeakLogo.
                default:
                    {
                        defRedirectLink = k_IxneviaWebsiteUri + "TeamSpeak";
                        break;
                    }
            }

            // Failures to open the link are ignored.
            try
            {
                Process.Start(new ProcessStartInfo(defRedirectLink));
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Reports one counter with value 1 to two endpoints in turn, synchronously on the calling
        /// thread, so the window waits for both. Each request has its own try block, so a failure
        /// of the first does not stop the second, and the outer catch keeps any remaining error
        /// away from the UI handlers.
        /// </summary>
        private void SendAnalytics(String CounterName)
        {
            try
            {
                var analyticsUrl = "http://analytics.ixnevia.com/analytics/Counter";
                var analyticsUrlNew = "http://analyticsnew.ixnevia.com/analytics/Counter";
                var muid = ReadMachineUniqueIdFromRegistry();

                // The JSON body is built by hand and sent only with the POST. For PartnerID 42 and
                // Uninstall_Cancel it is
                // {"CurrentVersion":"","PartnerID":42,"Name":"Uninstall_Cancel","Value":"1"}; the
                // machine ID is not in it.
                var serialization = new StringBuilder();
                serialization.Append("{");
                serialization.Append("\"CurrentVersion\":\"\",");
                serialization.AppendFormat("\"PartnerID\":{0},", PartnerID);
                serialization.AppendFormat("\"Name\":\"{0}\",", CounterName);
                serialization.AppendFormat("\"Value\":\"1\"");
                serialization.Append("}");

                // Carries the same values plus MUID as a query string and goes to both endpoints;
                // a null MUID formats as empty, giving "...&Value=1&MUID=".
                var dynamicPart = string.Format("?CurrentVersion=&PartnerID={0}&Name={1}&Value=1&MUID={2}", PartnerID, CounterName, muid);

                // First endpoint: a POST with the JSON body; ContentLength must be set to the byte
                // count before GetRequestStream is called.
                try
                {
                    var webRequest = (HttpWebRequest)WebRequest.Create(analyticsUrl + dynamicPart);
                    webRequest.Method = "POST";
                    var bytes = Encoding.UTF8.GetBytes(serialization.ToString());
                    webRequest.ContentType = "application/json";
                    webRequest.ContentLength = bytes.Length;

                    using (var dataStream = webRequest.GetRequestStream())
                    {
                        dataStream.Write(bytes, 0, bytes.Length);
                        dataStream.Flush();
                        dataStream.Close();
                    }

                    // The response is opened and disposed unread, which completes the exchange and
                    // releases the connection.
                    using (var response = webRequest.GetResponse())
                    using (var httpResponseStream = new StreamReader(response.GetResponseStream())) { }
                }
                catch { }

                // Second endpoint: a GET that carries only the query string.
                try
                {
                    var webRequest = (HttpWebRequest)WebRequest.Create(analyticsUrlNew + dynamicPart);
                    webRequest.Method = "GET";

                    using (var response = webRequest.GetResponse())
                    using (var httpResponseStream = new StreamReader(response.GetResponseStream())) { }
                }
                catch { }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns the machine ID string from a read-only HKLM key, or null when the key or the
        /// MUID value is missing or can't be read.
        /// </summary>
        private static string ReadMachineUniqueIdFromRegistry()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(@"Software\Ixnevia\", false))
            {
                try
                {
                    if (key == null)
                        return null;

                    // A missing value gives null here, so the ToString call throws into the catch,
                    // which returns null.
                    var result = key.GetValue("MUID");
                    return result.ToString();
                }
                catch { return null; }
            }
        }

        #region Analytics
        /// <summary>
        /// Counter names sent in the Name field: one window-open counter, then either a confirm or
        /// a cancel.
        /// </summary>
        private const string AnalyticsWindowOpen = "Uninstall_Window_Open";
        private const string AnalyticsCancelUninstall = "Uninstall_Cancel";
        private const string AnalyticsConfirmUninstall = "Uninstall_Confirm";
        /// <summary>
        /// Set by each handler that sends a closing counter, so UninstallWindow_Closing can tell
        /// whether one was already sent.
        /// </summary>
        private bool CloseAnalyticsSend = false;
        #endregion

        /// <summary>
        /// Reports any close that did not come through the three handlers as a cancel; Shutdown
        /// also raises this event, which is why the flag is checked.
        /// </summary>
        private void UninstallWindow_Closing(object sender, CancelEventArgs e)
        {
            if (!CloseAnalyticsSend)
            {
                SendAnalytics(AnalyticsCancelUninstall);
            }
        }

        /// <summary>
        /// Holds the registry partner ID while the constructor fills the dependency properties;
        /// PartnerID holds the same value afterwards.
        /// </summary>
        private int m_PartnerID;

        /// <summary>
        /// Accessors for an attached partner ID that any DependencyObject can carry; it is a
        /// separate property from PartnerID and is not filled from it.
        /// </summary>
        public static int GetAttachedPartnerID(DependencyObject obj)
        {
            return (int)obj.GetValue(AttachedPartnerIDProperty);
        }

        public static void SetAttachedPartnerID(DependencyObject obj, int value)
        {
            obj.SetValue(AttachedPartnerIDProperty, value);
        }

        public static readonly DependencyProperty AttachedPartnerIDProperty =
            DependencyProperty.RegisterAttached("AttachedPartnerID", typeof(int), typeof(MainWindow));

        #region Running process as user in windows 7
        /// <summary>
        /// Member order must match the native connect-state values, since the marshalled State
        /// field is read as an integer (WTSActive = 0).
        /// </summary>
        public enum WTS_CONNECTSTATE_CLASS
        {
            WTSActive,
            WTSConnected,
            WTSConnectQuery,
            WTSShadow,
            WTSDisconnected,
            WTSIdle,
            WTSListen,
            WTSReset,
            WTSDown,
            WTSInit
        }

        /// <summary>
        /// Order fixes the integer passed as the info class, so reordering or inserting members
        /// changes which information is requested.
        /// </summary>
        public enum WTS_INFO_CLASS
        {
            WTSInitialProgram,
            WTSApplicationName,
            WTSWorkingDirectory,
            WTSOEMId,
            WTSSessionId,
            WTSUserName,
            WTSWinStationName,
            WTSDomainName,
            WTSConnectState,
            WTSClientBuildNumber,
            WTSClientName,
            WTSClientDirectory,
            WTSClientProductId,
            WTSClientHardwareId,
            WTSClientAddress,
            WTSClientDisplay,
            WTSClientProtocolType
        }

        [DllImport("kernel32.dll", SetLastError = false)]
        static extern uint GetCurrentProcessId();

        [DllImport("wtsapi32.dll", SetLastError = true)]
        static extern bool WTSQueryUserToken(int sessionId, out IntPtr Token);

        private const int WTS_CURRENT_SERVER_HANDLE = -1;

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        static extern bool CreateProcessAsUser(IntPtr hToken, string lpApplicationName, string lpCommandLine, IntPtr lpProcessAttributes, IntPtr lpThreadAttributes, bool bInheritHandles, int dwCreationFlags, IntPtr lpEnvironment, string lpCurrentDirectory, ref STARTUPINFO lpStartupInfo, out PROCESS_INFORMATION lpProcessInformation);

        /// <summary>
        /// Receives the handles and IDs of the started process; CreateProcessAsUser fills it, and
        /// the caller must close both handles.
        /// </summary>
        internal struct PROCESS_INFORMATION
        {
            public IntPtr hProcess;
            public IntPtr hThread;
            public int dwProcessId;
            public int dwThreadId;
        }

        /// <summary>
        /// Sequential layout mirroring the native startup structure; cb must hold its marshalled
        /// size before the call, and the other fields, left zero or null, select defaults.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        struct STARTUPINFO
        {
            public Int32 cb;
            public string lpReserved;
            public string lpDesktop;
            public string lpTitle;
            public Int32 dwX;
            public Int32 dwY;
            public Int32 dwXSize;
            public Int32 dwYSize;
            public Int32 dwXCountChars;
            public Int32 dwYCountChars;
            public Int32 dwFillAttribute;
            public Int32 dwFlags;
            public Int16 wShowWindow;
            public Int16 cbReserved2;
            public IntPtr lpReserved2;
            public IntPtr hStdInput;
            public IntPtr hStdOutput;
            public IntPtr hStdError;
        }

        public struct SECURITY_ATTRIBUTES
        {

            public int nLength;

            public byte lpSecurityDescriptor;

            public int bInheritHandle;

        }

        /// <summary>
        /// Mirrors one entry of the array WTSEnumerateSessions returns; its marshalled size is the
        /// stride used to walk that array.
        /// </summary>
        struct WTS_SESSION_INFO
        {
            public Int32 SessionID;

            [MarshalAs(UnmanagedType.LPStr)]
            public String pWinStationName;

            public WTS_CONNECTSTATE_CLASS State;

        }

        [DllImport("wtsapi32.dll")]
        static extern IntPtr WTSOpenServer([MarshalAs(UnmanagedType.LPStr)] String pServerName);
        [DllImport("wtsapi32.dll")]
        static extern void WTSCloseServer(IntPtr hServer);
        [DllImport("wtsapi32.dll")]
        static extern Int32 WTSEnumerateSessions(IntPtr hServer, [MarshalAs(UnmanagedType.U4)] Int32 Reserved, [MarshalAs(UnmanagedType.U4)] Int32 Version, ref IntPtr ppSessionInfo, [MarshalAs(UnmanagedType.U4)] ref Int32 pCount);
        [DllImport("wtsapi32.dll")]
        static extern void WTSFreeMemory(IntPtr pMemory);
        [DllImport("Wtsapi32.dll")]
        static extern bool WTSQuerySessionInformation(IntPtr hServer, Int32 sessionId, WTS_INFO_CLASS wtsInfoClass, out IntPtr ppBuffer, out UInt32 pBytesReturned);

        [DllImport("Kernel32.dll", EntryPoint = "WTSGetActiveConsoleSessionId"
            , ExactSpelling = true, SetLastError = true, PreserveSig = true)]
        [return: MarshalAs(UnmanagedType.U4)]
        public static extern Int32 WTSGetActiveConsoleSessionId();

        [DllImport("kernel32.dll")]
        static extern uint GetLastError();

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool CloseHandle(IntPtr hObject);

        /// <summary>
        /// Starts the calling assembly's executable, with the command line "openurl " plus i_Path,
        /// inside the active console session under that session user's token. WTSQueryUserToken
        /// succeeds only for a caller that holds the TCB privilege, such as a service running as
        /// LocalSystem; otherwise the token stays zero and nothing starts.
        /// </summary>
        public static void RunProcessInCurrentSession(String i_Path)
        {
            int activeSessionId = WTSGetActiveConsoleSessionId();

            IntPtr wtsUsrToken = IntPtr.Zero;
            IntPtr sesEnumPtr = IntPtr.Zero;//sessionEnum pointer
            IntPtr sesUserTokenPtr = IntPtr.Zero;
            Int32 sesEnumCount = 0;

            //
            // WTSEnumerateSessions - Retrieve all session id's and states
            //
            int sessionsRetrieved = WTSEnumerateSessions(IntPtr.Zero, 0, 1, ref sesEnumPtr, ref sesEnumCount);

            // The enumeration returns a contiguous native array; each entry is read at current,
            // and current then advances by the struct's marshalled size.
            int dataSize = Marshal.SizeOf(typeof(WTS_SESSION_INFO));
            // The pointer is held as a long so it can be stepped with ordinary arithmetic.
            long current = (long)sesEnumPtr;

            // A zero result means enumeration failed, and there is no buffer to free.
            if (sessionsRetrieved != 0)
            {
                for (int i = 0; i < sesEnumCount; i++)
                {
                    WTS_SESSION_INFO si = (WTS_SESSION_INFO)Marshal.PtrToStructure((IntPtr)current, typeof(WTS_SESSION_INFO));
                    current += dataSize;
                    // Only the console session's entry is used; when no session is attached to the
                    // console the ID is -1 as Int32, no entry matches, and nothing starts.
                    if (si.SessionID == activeSessionId)
                    {
                        IntPtr token = IntPtr.Zero;
                        PROCESS_INFORMATION pi = new PROCESS_INFORMATION();

                        // The boolean result goes unchecked; a zero token is the failure signal
                        // tested below.
                        WTSQueryUserToken(si.SessionID, out token);
                        if (token != IntPtr.Zero)
                        {
                            STARTUPINFO startupInfo = new STARTUPINFO();
                            startupInfo.cb = Marshal.SizeOf(startupInfo);

                            // GetCallingAssembly names the assembly that called this method, so
                            // which executable starts depends on the caller.
                            string currentPath = System.Reflection.Assembly.GetCallingAssembly().Location;
                            bool result = CreateProcessAsUser(token, currentPath, "openurl " + i_Path, IntPtr.Zero
                                , IntPtr.Zero, false, 0, IntPtr.Zero, null, ref startupInfo, out pi);
                            // Handles are closed only after a successful start; the new process
                            // keeps running on its own.
                            if (result)
                            {
                                CloseHandle(pi.hThread);
                                CloseHandle(pi.hProcess);
                            }
                            // The token is released whether or not the start succeeded.
                            CloseHandle(token);
                        }

                    }
                }

                // Frees the native session array once, after the loop, because each entry was
                // already copied into a managed struct.
                WTSFreeMemory(sesEnumPtr);
            }
        }

        #endregion Running process as user in windows 7
    }
}
