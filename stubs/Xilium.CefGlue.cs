// Stand-in for the CEF binding Xilium.CefGlue: no Chromium, no rendering, no JavaScript.
// It keeps the handler classes the project derives from, and the plumbing that lets the
// stand-in browser (Ixnevia.Cef.Browser.Views.CefWebBrowser) call them as CEF would.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Xilium.CefGlue
{
    public enum CefReturnValue
    {
        Cancel,
        Continue
    }

    public enum CefResourceType
    {
        MainFrame,
        Image
    }

    public enum CefTerminationStatus
    {
        ProcessCrashed
    }

    public enum CefWindowOpenDisposition
    {
        NewPopup
    }

    [Flags]
    public enum CefEventFlags
    {
        None = 0
    }

    public sealed class CefBrowser : IDisposable
    {
        internal CefBrowser()
        {
        }

        public void Dispose()
        {
        }
    }

    public sealed class CefFrame : IDisposable
    {
        internal CefFrame()
        {
        }

        public void Dispose()
        {
        }
    }

    public sealed class CefRequest
    {
        internal CefRequest(string url, CefResourceType resourceType)
        {
            Url = url;
            ResourceType = resourceType;
        }

        public string Url { get; }

        public CefResourceType ResourceType { get; }
    }

    public sealed class CefCallback
    {
        internal bool Continued { get; private set; }

        public void Continue()
        {
            // Only records a flag. In CEF, Continue resumes the pending request, but this stub
            // resumes nothing.
            Continued = true;
        }
    }

    public sealed class CefPopupFeatures
    {
        internal CefPopupFeatures()
        {
        }
    }

    public sealed class CefWindowInfo
    {
        internal CefWindowInfo()
        {
        }
    }

    public sealed class CefBrowserSettings
    {
        internal CefBrowserSettings()
        {
        }
    }

    public sealed class CefDictionaryValue
    {
        internal CefDictionaryValue()
        {
        }
    }

    public sealed class CefContextMenuParams
    {
        internal CefContextMenuParams()
        {
        }
    }

    public sealed class CefMenuModel
    {
        private readonly List<string> m_Items;

        internal CefMenuModel(IEnumerable<string> items)
        {
            m_Items = items.ToList();
        }

        internal int Count => m_Items.Count;

        public bool Clear()
        {
            m_Items.Clear();
            return true;
        }
    }

    public sealed class CefCommandLine
    {
        private readonly List<KeyValuePair<string, string>> m_Switches = new List<KeyValuePair<string, string>>();

        internal CefCommandLine(IEnumerable<string> args)
        {
            foreach (var arg in args.Where(a => a.StartsWith("--")))
            {
                var parts = arg.Substring(2).Split(new[] { '=' }, 2);
                AppendSwitch(parts[0], parts.Length > 1 ? parts[1] : string.Empty);
            }
        }

        public string GetSwitchValue(string name)
        {
            return m_Switches.LastOrDefault(s => s.Key == name).Value;
        }

        public void AppendSwitch(string name, string value)
        {
            m_Switches.Add(new KeyValuePair<string, string>(name, value));
        }
    }

    public abstract class CefApp
    {
        protected virtual CefBrowserProcessHandler GetBrowserProcessHandler()
        {
            return null;
        }

        internal CefBrowserProcessHandler BrowserProcessHandler => GetBrowserProcessHandler();
    }

    public abstract class CefBrowserProcessHandler
    {
        protected virtual void OnBeforeChildProcessLaunch(CefCommandLine commandLine)
        {
        }

        internal void BeforeChildProcessLaunch(CefCommandLine commandLine) => OnBeforeChildProcessLaunch(commandLine);
    }

    public abstract class CefClient
    {
        protected virtual CefRequestHandler GetRequestHandler() => null;

        protected virtual CefLifeSpanHandler GetLifeSpanHandler() => null;

        protected virtual CefContextMenuHandler GetContextMenuHandler() => null;

        protected virtual CefDragHandler GetDragHandler() => null;

        protected virtual CefLoadHandler GetLoadHandler() => null;

        internal CefRequestHandler RequestHandler => GetRequestHandler();

        internal CefLifeSpanHandler LifeSpanHandler => GetLifeSpanHandler();

        internal CefContextMenuHandler ContextMenuHandler => GetContextMenuHandler();

        internal CefLoadHandler LoadHandler => GetLoadHandler();
    }

    public abstract class CefRequestHandler
    {
        protected virtual void OnRenderProcessTerminated(CefBrowser browser, CefTerminationStatus status, int errorCode, string errorString)
        {
        }

        protected virtual void OnRenderViewReady(CefBrowser browser)
        {
        }

        protected virtual CefResourceRequestHandler GetResourceRequestHandler(CefBrowser browser, CefFrame frame, CefRequest request, bool isNavigation, bool isDownload, string requestInitiator, ref bool disableDefaultHandling)
        {
            return null;
        }

        internal void RenderProcessTerminated(CefTerminationStatus status) => OnRenderProcessTerminated(new CefBrowser(), status, -1, status.ToString());

        internal void RenderViewReady() => OnRenderViewReady(new CefBrowser());

        internal CefResourceRequestHandler ResourceRequestHandler(CefRequest request)
        {
            bool disableDefaultHandling = false;
            return GetResourceRequestHandler(new CefBrowser(), new CefFrame(), request, true, false, null, ref disableDefaultHandling);
        }
    }

    public abstract class CefResourceRequestHandler
    {
        protected virtual CefReturnValue OnBeforeResourceLoad(CefBrowser browser, CefFrame frame, CefRequest request, CefCallback callback)
        {
            return CefReturnValue.Continue;
        }

        internal CefReturnValue BeforeResourceLoad(CefRequest request) => OnBeforeResourceLoad(new CefBrowser(), new CefFrame(), request, new CefCallback());
    }

    public abstract class CefLifeSpanHandler
    {
        protected virtual bool OnBeforePopup(CefBrowser browser, CefFrame frame, int popupId, string targetUrl, string targetFrameName, CefWindowOpenDisposition targetDisposition, bool userGesture, CefPopupFeatures popupFeatures, CefWindowInfo windowInfo, ref CefClient client, CefBrowserSettings settings, ref CefDictionaryValue extraInfo, ref bool noJavascriptAccess)
        {
            return false;
        }

        protected virtual bool DoClose(CefBrowser browser)
        {
            return false;
        }

        internal bool BeforePopup(string targetUrl, CefClient client)
        {
            var extraInfo = new CefDictionaryValue();
            bool noJavascriptAccess = false;
            return OnBeforePopup(new CefBrowser(), new CefFrame(), 1, targetUrl, string.Empty, CefWindowOpenDisposition.NewPopup, true, new CefPopupFeatures(), new CefWindowInfo(), ref client, new CefBrowserSettings(), ref extraInfo, ref noJavascriptAccess);
        }
    }

    public abstract class CefContextMenuHandler
    {
        protected virtual void OnBeforeContextMenu(CefBrowser browser, CefFrame frame, CefContextMenuParams state, CefMenuModel model)
        {
        }

        protected virtual bool OnContextMenuCommand(CefBrowser browser, CefFrame frame, CefContextMenuParams state, int commandId, CefEventFlags eventFlags)
        {
            return false;
        }

        protected virtual void OnContextMenuDismissed(CefBrowser browser, CefFrame frame)
        {
        }

        internal void BeforeContextMenu(CefMenuModel model) => OnBeforeContextMenu(new CefBrowser(), new CefFrame(), new CefContextMenuParams(), model);

        internal void ContextMenuDismissed() => OnContextMenuDismissed(new CefBrowser(), new CefFrame());
    }

    public abstract class CefDragHandler
    {
    }

    public abstract class CefLoadHandler
    {
        internal virtual void LoadStart()
        {
        }

        internal virtual void LoadEnd(int httpStatusCode)
        {
        }
    }

    public abstract class CefResourceHandler
    {
        protected abstract bool ProcessRequest(CefRequest request, CefCallback callback);

        internal bool Open(CefRequest request, CefCallback callback) => ProcessRequest(request, callback);

        internal abstract string ResponseMimeType { get; }

        internal abstract System.IO.Stream ResponseStream { get; }
    }

    public abstract class CefSchemeHandlerFactory
    {
        protected abstract CefResourceHandler Create(CefBrowser browser, CefFrame frame, string schemeName, CefRequest request);

        internal CefResourceHandler CreateHandler(string schemeName, CefRequest request) => Create(new CefBrowser(), new CefFrame(), schemeName, request);
    }

    public static class CefRuntime
    {
        private static readonly Dictionary<string, KeyValuePair<string, CefSchemeHandlerFactory>> s_SchemeHandlerFactories =
            new Dictionary<string, KeyValuePair<string, CefSchemeHandlerFactory>>(StringComparer.OrdinalIgnoreCase);

        public static bool RegisterSchemeHandlerFactory(string schemeName, string domainName, CefSchemeHandlerFactory factory)
        {
            lock (s_SchemeHandlerFactories)
            {
                // Registrations here are keyed by scheme alone, so a second call for the same
                // scheme replaces the first one, whatever its domain. CEF keys registrations by
                // both scheme and domain.
                s_SchemeHandlerFactories[schemeName] = new KeyValuePair<string, CefSchemeHandlerFactory>(domainName, factory);
            }
            // This stub always returns true. CefGlue returns the native registration result.
            return true;
        }

        internal static CefSchemeHandlerFactory GetSchemeHandlerFactory(Uri url)
        {
            lock (s_SchemeHandlerFactories)
            {
                if (!s_SchemeHandlerFactories.TryGetValue(url.Scheme, out var registration))
                    return null;

                bool anyDomain = string.IsNullOrEmpty(registration.Key);
                return anyDomain || string.Equals(registration.Key, url.Host, StringComparison.OrdinalIgnoreCase) ? registration.Value : null;
            }
        }

        /// <summary>
        /// waitForBrowsers is ignored, and the only effect is to drop the scheme registrations. The
        /// real call shuts down the CEF runtime.
        /// </summary>
        public static void Shutdown(bool waitForBrowsers)
        {
            lock (s_SchemeHandlerFactories)
            {
                s_SchemeHandlerFactories.Clear();
            }
        }
    }
}
