/*
 * Supplies the uninstaller browser's CEF handlers. The request, context-menu, drag and load
 * handlers are built on first request and cached, while the life-span handler is made in the
 * constructor. ClearHandlers drops all cached handlers before the base clears its own, so later
 * getter calls build fresh request, menu, drag and load handlers.
 */
using Xilium.CefGlue;
using IxneVia.Client.CommonUtils;

namespace RenraRen.Web
{
    internal class UninstallerCefClient : Ixnevia.Cef.Browser.IxneviaBasicCefClient
    {
        /// <summary>
        /// Kept so the load handler can be built on the view's dispatcher.
        /// </summary>
        private readonly Ixnevia.Cef.Browser.Views.IWebBrowserControl m_Container;
        private UninstallerCefRequestHandler m_RequestHandler;
        private CefContextMenuHandler m_ContextMenuHandler;
        private CefDragHandler m_DragHandler;
        private CefLoadHandler m_LoadHandler;

        public UninstallerCefClient(Ixnevia.Cef.Browser.Views.IWebBrowserControl i_BrowserView)
            : base(i_BrowserView.WebBrowser)
        {
            m_Container = i_BrowserView;
            // The life-span handler is given this client as its browser view provider.
            m_LifeSpanHandler = new UninstallerCefLifeSpanHandler(this);
        }

        protected override CefRequestHandler GetRequestHandler()
        {
            if (m_RequestHandler == null)
            {
                m_RequestHandler = new UninstallerCefRequestHandler();
            }

            return m_RequestHandler;
        }

        protected override CefLifeSpanHandler GetLifeSpanHandler()
        {
            // Unlike the other getters, this one does not rebuild its handler, so after
            // ClearHandlers it returns null until a new client is made.
            return m_LifeSpanHandler;
        }

        protected override CefContextMenuHandler GetContextMenuHandler()
        {
            if (m_ContextMenuHandler == null)
            {
                m_ContextMenuHandler = new UninstallerCefContextMenuHandler();
            }

            return m_ContextMenuHandler;
        }

        protected override CefDragHandler GetDragHandler()
        {
            if (m_DragHandler == null)
            {
                m_DragHandler = new Ixnevia.Cef.Browser.Handlers.IxneviaCefDragHandler();
            }

            return m_DragHandler;
        }

        protected override CefLoadHandler GetLoadHandler()
        {
            if (m_LoadHandler == null)
            {
                m_LoadHandler = new Ixnevia.Cef.Browser.Handlers.IxneviaCefLoadHandlerBase(this, m_Container.Dispatcher);
            }

            return m_LoadHandler;
        }

        protected override void ClearHandlers()
        {
            m_RequestHandler = null;
            m_LifeSpanHandler = null;
            m_ContextMenuHandler = null;
            m_DragHandler = null;
            m_LoadHandler = null;
            base.ClearHandlers();
        }
    }
}
