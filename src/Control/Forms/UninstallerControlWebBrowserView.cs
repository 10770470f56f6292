/*
 * Hosts the uninstaller web page in a browser control. It creates the script API over its browser
 * and supplies the uninstaller-specific CEF client that wires up request, menu and lifetime
 * handling.
 */
using RenraRen.Control;
using RenraRen.Web;
using Ixnevia.Cef.Browser.Views;
using Ixnevia.Cef.Browser.Views.Controls.Forms;
using IxneVia.Client.CommonUtils.Features;

namespace RenraRen.Control.Forms
{
    public class UninstallerControlWebBrowserView : BrowserViewControl, IUninstallerApiContainer
    {
        public UninstallerAPI API { get; private set; }

        /// <summary>
        /// In design mode, or when withAPIs is false, API stays null, so callers going through the
        /// container interface must allow for that.
        /// </summary>
        public UninstallerControlWebBrowserView(bool withAPIs = true)
            : base(true)
        {
            base.HasBorder = true;
            _webView.ShouldUse60Fps = true;
            if (base.DesignMode)
            {
                return;
            }

            if (withAPIs)
            {
                API = new UninstallerAPI(base.WebBrowser);
            }
        }

        protected override Xilium.CefGlue.CefClient CreateCefClient(IWebBrowser origin = null)
        {
            return new UninstallerCefClient(this);
        }

        public override System.Collections.Generic.Dictionary<string, object> GetWebBrowserExtraInfo()
        {
            return null;
        }

        /// <summary>
        /// Opaque mid-gray, with all three colour channels at 182.
        /// </summary>
        protected override System.Drawing.Color WebBrowserBackgroundColor => System.Drawing.Color.FromArgb(255, 182, 182, 182);

        protected override bool AllowDevTools => (bool)CommonFeatures.kEnableDevtools;
    }
}
