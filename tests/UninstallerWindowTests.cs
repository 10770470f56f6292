/*
 * Tests for the uninstaller window. Each test starts a window over a FakeUninstallMenuApp, reaches
 * its CefWebBrowser, and drives it through the window's API object or the browser itself. The
 * tests then check the fake app's uninstall flags, the URLs handed to the default browser, or the
 * window's state. Effects that arrive through the message loop are awaited with PumpMessages
 * before they are asserted.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Ixnevia.Cef.Browser.Views;
using Ixnevia.Cef.Browser.Views.Controls.Forms;
using Xunit;

namespace RenraRen.Tests
{
    public class UninstallerWindowTests : TestEnvironment
    {
        private static CefWebBrowser browserOf(RenraRen.Control.Forms.UninstallerWindowForm window)
        {
            // Both casts must hold, or the test fails with InvalidCastException before any
            // assertion runs.
            return (CefWebBrowser)((BrowserViewControl)window.Browser).WebBrowser;
        }

        [Fact]
        public void TheWindowLoadsTheUninstallerAppThroughTheSchemeHandlerAndShowsOnceLoaded()
        {
            var window = StartUninstaller(new FakeUninstallMenuApp());
            var browser = browserOf(window);

            Assert.Equal("ixnevia-extension://files/index.html", browser.Url);
            Assert.Equal(200, browser.StatusCode);
            Assert.Equal("text/html", browser.MimeType);
            Assert.Equal(File.ReadAllText(Path.Combine(ProgramFolder, "Resources", "uninstaller", "files", "index.html")), browser.Content);
            // The renderer process is told which API type to expose through the "owapi" switch.
            Assert.Equal(typeof(IUninstallerAPI).AssemblyQualifiedName, browser.RendererCommandLine.GetSwitchValue("owapi"));
            Assert.Equal(0, browser.ShowContextMenu());
            // A missing file inside the scheme still counts as an allowed navigation, so Load
            // returns true, but the handler answers 404.
            Assert.True(browser.Load("ixnevia-extension://files/missing.js"));
            Assert.Equal(404, browser.StatusCode);

            // PumpMessages only waits for the condition. The assertion after it reports the
            // failure if the opacity never reached 1.
            PumpMessages(() => window.Opacity == 1d);
            Assert.Equal(1d, window.Opacity);
        }

        [Fact]
        public void TheWindowIsSizedForTheScreenAndCentred()
        {
            var window = StartUninstaller(new FakeUninstallMenuApp());
            var screen = Screen.GetWorkingArea(window);

            Assert.True(window.Height <= Math.Min(570, screen.Height));
            // The size keeps the 472:570 ratio (about 0.83) to two decimals, even when the height
            // is reduced to fit the screen.
            Assert.Equal(472f / 570, (float)window.Width / window.Height, 2);
            // Integer centring, for example a screen at X 0 and 1920 wide with a 472-wide window
            // gives Left 724.
            Assert.Equal(screen.X + (screen.Width - window.Width) / 2, window.Left);
            // The top is clamped at 0, so the title bar never sits above the screen.
            Assert.Equal(Math.Max(0, screen.Y + (screen.Height - window.Height) / 2), window.Top);
        }

        [Fact]
        public void NavigationAwayFromTheAppAndPopupsAreCancelledAndOpenInTheDefaultBrowser()
        {
            var browser = browserOf(StartUninstaller(new FakeUninstallMenuApp()));

            // Load returns false for an outside URL, so the page stays on index.html.
            Assert.False(browser.Load("https://www.example.com/help"));
            Assert.True(browser.OpenPopup("https://www.example.com/popup"));

            Assert.Equal("ixnevia-extension://files/index.html", browser.Url);
            // Both URLs reach the default browser in the order they were requested.
            Assert.Equal(new[] { "https://www.example.com/help", "https://www.example.com/popup" }, OpenedUrls(2));
        }

        [Fact]
        public void CloseWindowAndARendererCrashCancelTheUninstall()
        {
            // Both values are preset so the test can see that closing clears each of them.
            var app = new FakeUninstallMenuApp { ShouldUninstallOnShutdown = true, UrlOverride = "https://old.example.com/" };
            var window = StartUninstaller(app);

            // the window's OnClosed shuts the WPF application down, which Mono lacks: the test goes up to it
            Record.Exception(() => window.API.closeWindow());

            Assert.False(app.ShouldUninstallOnShutdown);
            Assert.Null(app.UrlOverride);
            Assert.False(window.Visible);

            app.ShouldUninstallOnShutdown = true;
            window = StartUninstaller(app);
            bool? closeCancelled = null;
            // The Closing event records e.Cancel. It stays null if closing never happens, which
            // also fails the check below.
            window.Closing += (sender, e) => closeCancelled = e.Cancel;
            Record.Exception(() => browserOf(window).TerminateRenderer());

            Assert.False(app.ShouldUninstallOnShutdown);
            Assert.False(window.Visible);
            Assert.False(closeCancelled);
        }

        [Fact]
        public void UninstallConfirmsTheUninstallWithTheSurveyUrl()
        {
            var app = new FakeUninstallMenuApp();
            var window = StartUninstaller(app);

            Record.Exception(() => window.API.uninstall("https://survey.example.com/?from=page"));
            // The uninstall call takes effect only after queued messages are processed.
            PumpMessages(() => app.ShouldUninstallOnShutdown);

            Assert.True(app.ShouldUninstallOnShutdown);
            Assert.Equal("https://survey.example.com/?from=page", app.UrlOverride);
            Assert.False(app.ShouldSkipSurvey);
        }

        [Fact]
        public void SimulateCloseHidesTheWindowAndOpensTheGivenSurveyAtOnce()
        {
            var app = new FakeUninstallMenuApp();
            var window = StartUninstaller(app);

            window.SimulateClose("https://survey.example.com/bye");

            Assert.False(window.Visible);
            Assert.True(app.ShouldSkipSurvey);
            // StartsWith is used because a partnerId query value is appended to the given URL.
            Assert.StartsWith("https://survey.example.com/bye?partnerId=", OpenedUrls(1)[0]);
        }

        [Fact]
        public void MinimizeWindowMinimizesTheWindow()
        {
            var window = StartUninstaller(new FakeUninstallMenuApp());

            window.API.minimizeWindow();
            PumpMessages(() => window.WindowState == FormWindowState.Minimized);

            Assert.Equal(FormWindowState.Minimized, window.WindowState);
        }
    }
}
