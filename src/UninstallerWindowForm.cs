/*
 * Shows the uninstaller's web page in a borderless, fixed-size window that stays fully transparent
 * until the page first finishes loading, then becomes visible half a second later. The constructor
 * wires up the embedded browser view, sizes and centers the window for the current screen and DPI,
 * and shows it. The window's own close request, a terminated browser process and direct calls all
 * funnel through Close(bool, string), which records the uninstall choice with UninstallerManager;
 * the m_Closing flag then lets the second pass through OnClosing go ahead. After the form closes,
 * the CEF runtime and the WPF application are shut down.
 */
using RenraRen.Control;
using RenraRen.Properties;
using IxneVia.BL.Interfaces.Web;
using Ixnevia.Cef.Browser.Views;
using Ixnevia.Cef.Browser.Views.Controls;
using Ixnevia.Cef.Browser.Views.Controls.Forms;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Kernel32;
using UninstallerService;
using Xilium.CefGlue;
using System;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using Application = System.Windows.Forms.Application;
using Timer = System.Windows.Forms.Timer;

namespace RenraRen.Control.Forms
{
    public class UninstallerWindowForm : FormBrowserView, IWebBrowserControlContainer, IBrowserViewContainer
    {
        private const int kPadding = 0;

        /// <summary>
        /// WM_NCLBUTTONDOWN and HTCAPTION, which DragWindow posts together so that the system runs
        /// its own title-bar drag.
        /// </summary>
        private const uint kWmNcLButtonDown = 0xA1;

        private const int kHtCaption = 2;

        private UninstallerControlWebBrowserView m_WebViewControl = null;

        private bool m_Closing;

        private static readonly ILogger s_Logger = LogHelper.GetLogger(false);

        /// <summary>
        /// Base sizes in logical pixels; GetWindowSize picks one by screen height and then scales
        /// it by DPI.
        /// </summary>
        private System.Drawing.Size kSmallSize = new System.Drawing.Size(472, 570);

        private System.Drawing.Size kLargeSize = new System.Drawing.Size(472, 570);

        public WindowState WindowRestoreState { get; set; }

        /// <summary>
        /// Captured in the constructor so that the deferred close queued by OnClosing runs on the
        /// thread that created the form.
        /// </summary>
        public Dispatcher Dispatcher { get; private set; }

        public IWebBrowserControl Browser => m_WebViewControl;

        public UninstallerAPI API => m_WebViewControl.API;

        public UninstallerWindowForm()
        {
            Icon = Properties.Resources.IconWindowIxnevia_32Bit_16_32_48;
            s_Logger.LogInfo("initializing main window");
            BackColor = System.Drawing.Color.FromArgb(255, 51, 46, 77);
            Padding = new Padding(kPadding);
            Dispatcher = Dispatcher.CurrentDispatcher;
            // Starts invisible so the blank browser is never shown; WebReady raises the opacity to
            // 1 after the first load.
            Opacity = 0d;
            Text = "Uninstall Ixnevia";

            m_WebViewControl = new UninstallerControlWebBrowserView(true);
            m_WebViewControl.WebBrowser.AllowLocalFileAccess = true;
            m_WebViewControl.WebBrowser.BeginLoading += WebBrowserBeginLoading;
            m_WebViewControl.WebBrowser.FinishLoading += WebBrowserFinishLoading;
            m_WebViewControl.WebBrowser.ProcessTerminated += WebBrowserProcessTerminated;
            m_WebViewControl.HasBorder = false;
            IsResizeable = false;
            // The start URL comes from UninstallerManager, so that singleton must be usable before
            // this form is constructed.
            m_WebViewControl.StartUrl = UninstallerManager.Instance.GetStartUrl();
            m_WebViewControl.BackColor = BackColor;
            m_WebViewControl.Parent = this;
            m_WebViewControl.Dock = DockStyle.Fill;
            m_WebViewControl.BringToFront();
            Controls.Add(m_WebViewControl);

            // Bounds are set before Show, so the window first appears already centered at its
            // final size.
            SetInitLocation();
            Show();
        }

        private void WebBrowserBeginLoading(object sender, NewLoadingEventArgs e)
        {
            m_WebViewControl.WebBrowser.BeginLoading -= WebBrowserBeginLoading;
        }

        private void WebBrowserFinishLoading(object sender, NewLoadingEventArgs e)
        {
            // Unsubscribing first means only the first completed load reveals the window; later
            // navigations leave Opacity alone.
            m_WebViewControl.WebBrowser.FinishLoading -= WebBrowserFinishLoading;
            WebDelayReady();
        }

        protected override void OnClientStateChanged(FormWindowState prevState, FormWindowState newState)
        {
            // Reads base.WindowState rather than newState and skips Minimized, so
            // WindowRestoreState holds the last Normal or Maximized state.
            if (base.WindowState != FormWindowState.Minimized)
            {
                WindowRestoreState = ConvertState(base.WindowState);
            }
        }

        protected void WebDelayReady()
        {
            // A one-shot WinForms timer: it ticks on the UI thread after 500 ms and stops itself
            // before calling WebReady, so the reveal happens once.
            Timer timer = new Timer { Interval = 500 };
            timer.Tick += (sender, args) =>
            {
                timer.Stop();
                WebReady();
            };
            timer.Start();
        }

        protected void WebReady()
        {
            try
            {
                Opacity = 1d;
            }
            catch
            {
            }
        }

        private void SetInitLocation()
        {
            System.Drawing.Rectangle screenBounds;
            WindowSize size = GetWindowSize(out screenBounds);
            // With a 1920x1040 working area at (0,0) and a 472x570 window, left = (1920 - 472) / 2
            // = 724 and top = (1040 - 570) / 2 = 235; a negative top is clamped to 0.
            int left = screenBounds.X + (screenBounds.Width - size.Width) / 2;
            int top = Math.Max(0, screenBounds.Y + (screenBounds.Height - size.Height) / 2);
            SetBounds(left, top, size.Width, size.Height);
        }

        private WindowSize GetWindowSize(out System.Drawing.Rectangle screenBounds)
        {
            // Once a handle exists, the working area of the screen holding the form is used;
            // otherwise the primary screen's working area is used.
            if (Handle != IntPtr.Zero)
            {
                screenBounds = Screen.GetWorkingArea(this);
            }
            else
            {
                screenBounds = Screen.GetWorkingArea(Screen.PrimaryScreen.Bounds);
            }

            Screen screen = Screen.FromRectangle(screenBounds);
            DpiScale = ScreenInfoHelper.GetEffectiveDpi(screen);
            int logicalHeight = (int)(screenBounds.Height / DpiScale);

            int width;
            int height;
            // A working area taller than 800 logical pixels selects kLargeSize; otherwise
            // kSmallSize is used.
            if (logicalHeight > 800)
            {
                width = kLargeSize.Width;
                height = kLargeSize.Height;
            }
            else
            {
                width = kSmallSize.Width;
                height = kSmallSize.Height;
            }

            // The ratio is taken before DPI scaling, so the clamp below keeps the same
            // proportions.
            float ratio = (float)height / width;

            if (DpiScale != 1d)
            {
                width = (int)(width * DpiScale);
                height = (int)(height * DpiScale);
            }

            // Only height is fitted to the screen, and width follows the ratio: at DpiScale 1.5
            // with a 700-pixel area, the logical height is 466, giving 472x570, which scales to
            // 708x855 and clamps to 700 by (int)(700 / 1.2076) = 579.
            if (height > screenBounds.Height)
            {
                height = screenBounds.Height;
                width = (int)(height / ratio);
            }

            return new WindowSize { Width = width, Height = height };
        }

        public void DragWindow()
        {
            Kernel32Wrapper.ReleaseCapture();
            Kernel32Wrapper.PostMessage(Handle, kWmNcLButtonDown, new IntPtr(kHtCaption), 0u);
        }

        public void FocusBrowser()
        {
            if (m_WebViewControl != null)
            {
                m_WebViewControl.Focus();
            }
        }

        /// <summary>
        /// Records no uninstall, passing true as the third argument unlike ConcludeUninstallChoice.
        /// It then hides the form and launches the survey with url, but does not close the form.
        /// </summary>
        public void SimulateClose(string url = null)
        {
            UninstallerManager.Instance.SetShouldUninstallAfterClosed(false, url, true);
            Hide();
            UninstallSurveyLauncher.Launch(url);
        }

        public void Close(bool i_Uninstall, string url = null)
        {
            // Re-entry guard: once closing has begun, later calls from OnClosing or a terminated
            // process do nothing.
            if (m_Closing)
            {
                return;
            }

            if (m_WebViewControl.WebBrowser != null)
            {
                m_WebViewControl.WebBrowser.ProcessTerminated -= WebBrowserProcessTerminated;
                m_WebViewControl.WebBrowser.BeginLoading -= WebBrowserBeginLoading;
                m_WebViewControl.WebBrowser.FinishLoading -= WebBrowserFinishLoading;
            }

            // Must be set before ConcludeUninstallChoice, because its base.Close raises OnClosing,
            // which lets the close proceed only when m_Closing is true.
            m_Closing = true;
            ConcludeUninstallChoice(i_Uninstall, url);
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            if (!m_Closing)
            {
                // A close not started through Close(bool) is cancelled and re-issued
                // asynchronously as Close(false, null), so it is recorded as a declined uninstall.
                e.Cancel = true;
                Dispatcher.BeginInvoke(new Action(() => Close(false, null)));
            }

            base.OnClosing(e);
        }

        private void WebBrowserProcessTerminated(object sender, ProcessTerminatedEventArgs e)
        {
            if (m_Closing)
            {
                return;
            }

            Close(false, null);
        }

        private void ConcludeUninstallChoice(bool i_Uninstall, string url = null)
        {
            // The choice is stored before base.Close, so it is in place before OnClosed shuts the
            // application down.
            UninstallerManager.Instance.SetShouldUninstallAfterClosed(i_Uninstall, url, false);
            Hide();
            base.Close();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Errors from CEF shutdown are swallowed so the WPF application shutdown below still
            // runs.
            try
            {
                CefRuntime.Shutdown(false);
            }
            catch
            {
            }

            if (System.Windows.Application.Current != null)
            {
                System.Windows.Application.Current.Shutdown();
            }
        }

        private static WindowState ConvertState(FormWindowState state)
        {
            // Maps WinForms states onto WPF states; any unlisted value becomes Normal.
            switch (state)
            {
                case FormWindowState.Maximized:
                    return System.Windows.WindowState.Maximized;
                case FormWindowState.Minimized:
                    return System.Windows.WindowState.Minimized;
                case FormWindowState.Normal:
                    return System.Windows.WindowState.Normal;
                default:
                    return System.Windows.WindowState.Normal;
            }
        }

        Screen IWebBrowserControlContainer.GetScreen()
        {
            return base.GetScreen();
        }
    }
}
