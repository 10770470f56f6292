/*
 * Keeps a process-wide registry of JavaScript function descriptors under increasing numeric ids,
 * so native code can call back into script after an asynchronous operation finishes. AddCallback
 * marks a descriptor as kept alive, stores it and returns its id. InvokeCallback runs the
 * descriptor once, then drops it and clears the keep-alive flag. InvokeRecurringCallback leaves it
 * registered for later calls. The RunOnGUI helpers marshal work onto the parent window's
 * dispatcher thread.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Newtonsoft.Json;
using Ixnevia.Cef;
using IxneVia.BL.Interfaces.ODKv2;
using IxneVia.Client.CommonUtils.Logging;
using RenraRen.Control.Forms;

using IxneVia.Client.CommonUtils;
using IxneVia.BL.Interfaces.Service;
using IxneVia.BL.Interfaces;
using System.Windows.Forms;
using Microsoft.Win32;
using UninstallerService;
using RenraRen.Control;

using System.Threading;
using Ixnevia.Extensions;

namespace RenraRen
{
    public abstract class ODKv2APILocalHelper : Ixnevia.Cef.ODKv2APIHelper<UninstallerWindowForm>
    {
        private static Dictionary<long, ODKv2API.JSFunctionDescriptor> s_Callbacks = new Dictionary<long, ODKv2API.JSFunctionDescriptor>();
        private static object s_CallbackLockObject = new object();
        private static long s_lastCallbackID = 0;
        private const int k_MaxConnectingStatePeriodMS = 15000;

        public delegate void Action<T1, T2, T3, T4, T5>(T1 p1, T2 p2, T3 p3, T4 p4, T5 p5);

        public enum eConnectionState
        {
            Disconnected = 0,
            Connecting = 1,
            Connected = 2
        }

        protected ODKv2APILocalHelper(Ixnevia.Cef.Browser.Views.IWebBrowser i_BrowserView) : base(i_BrowserView, null)
        {
        }

        /// <summary>
        /// Off the UI thread, the method runs synchronously through the dispatcher and false comes
        /// back, so the caller should return. On the UI thread the method is not run and true comes
        /// back, so the caller carries on with its own body.
        /// </summary>
        protected bool RunOnGUI(Action method)
        {
            if (!base.ParentWindow.Dispatcher.CheckAccess())
            {
                base.ParentWindow.Dispatcher.Invoke(method);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same contract as the parameterless overload, passing i_Arg1 through the dispatcher.
        /// </summary>
        protected bool RunOnGUI<T>(Action<T> method, T i_Arg1)
        {
            if (!base.ParentWindow.Dispatcher.CheckAccess())
            {
                base.ParentWindow.Dispatcher.Invoke(method, i_Arg1);
                return false;
            }
            return true;
        }

        /// <summary>
        /// A null descriptor yields 0, which never matches a stored entry because the first id
        /// handed out is 1.
        /// </summary>
        protected long AddCallback(ODKv2API.JSFunctionDescriptor i_Callback)
        {
            if (i_Callback == null)
                return 0;

            // The atomic increment gives each caller a unique id even though the id is taken
            // outside the lock.
            var localValue = System.Threading.Interlocked.Increment(ref s_lastCallbackID);

            lock (s_CallbackLockObject)
            {
                i_Callback.KeepAlive = true;
                s_Callbacks[localValue] = i_Callback;
            }

            return localValue;
        }

        public void InvokeCallback(long callbackId, params object[] args)
        {
            doInvokeCallback(callbackId, true, args);
        }

        public void InvokeRecurringCallback(long callbackId, params object[] args)
        {
            doInvokeCallback(callbackId, false, args);
        }

        /// <summary>
        /// A one-shot entry is removed and released before it is invoked. A missing id, such as a
        /// second invoke of a one-shot callback, is only logged.
        /// </summary>
        private void doInvokeCallback(long callbackId, bool removeAfterInvoking, params object[] args)
        {
            lock (s_CallbackLockObject)
            {
                ODKv2API.JSFunctionDescriptor callback;
                if (s_Callbacks.TryGetValue(callbackId, out callback))
                {
                    if (removeAfterInvoking)
                    {
                        s_Callbacks.Remove(callbackId);
                        callback.KeepAlive = false;
                    }

                    callback.Invoke(args);

                    if (LogHelper.LogVerboseEnabled)
                        Logger.LogVerbose($"invoked {(removeAfterInvoking ? "and removed " : string.Empty)}callback id: {callbackId}");
                }
                else
                {
                    if (LogHelper.LogVerboseEnabled)
                        Logger.LogVerbose($"callback id not found: {callbackId}");
                }
            }
        }
    }
}
