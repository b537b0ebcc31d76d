/*
 * Helpers for the snap-in: a foreground-window handle wrapper, a connectivity check, and a
 * connection test that runs either synchronously or asynchronously. The connection test reports
 * only whether the URL's host name resolves through DNS, not whether the host is reachable. In
 * async mode, TestConnection returns Undefined at once and the result arrives later through the
 * Changed event, raised on the thread that completes the delegate call. InternetStatus values are
 * cast to int for callers.
 */
using System;
using System.Runtime.InteropServices;
using System.Net;
 
using Microsoft.Win32;
using Microsoft.ManagementConsole;
using System.Windows.Forms;
using Obvilix.Console.Common;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// Singleton IWin32Window; it has no handle of its own and stands in for whichever window is in
    /// the foreground.
    /// </summary>
    public class ForegroundWindow : IWin32Window
    {
        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        private static ForegroundWindow _window = new ForegroundWindow();
    
        private ForegroundWindow() { }

        public static IWin32Window Instance
        {
            get { return _window; }
        }

        /// <summary>
        /// Evaluated on each read, so the handle is the foreground window at the moment the
        /// property is read, not at construction.
        /// </summary>
        IntPtr IWin32Window.Handle
        {
            get { return GetForegroundWindow(); }
        }
    }
 
    public class InternetConnection
    {
        /// <summary>
        /// Returns true when the URL's host resolves. Any exception, from a malformed or relative
        /// URL in the Uri constructor or from a failed DNS lookup, gives false instead of
        /// propagating.
        /// </summary>
        public bool IsConnected(string urlPath)
        {
            try
            {
                IPHostEntry myentry = new IPHostEntry();
                string strFinal = new Uri(urlPath).Host;
                myentry = Dns.GetHostEntry(strFinal);
                return true;
            }
            catch (Exception )
            {
                return false;
            }
        }
    }
 
    public class AsyncWebQuery
    {
        public delegate void TestDelegate(object sender, WebTestEventArgs e);

        TestDelegate testDelegate;

        /// <summary>
        /// With bSyncCall true, returns IsOnline or IsOffline straight away. Otherwise it returns
        /// Undefined, and the real answer comes only through Changed.
        /// </summary>
        public int TestConnection(string urlPath, bool bSyncCall)
        {
            if (bSyncCall)
            {
                InternetConnection connObj = new InternetConnection();
                if (connObj.IsConnected(urlPath))
                {
                    //Status will be 'IsOnline'
                    return (int)WhatsNewQueryService.InternetStatus.IsOnline;
                }
                else
                {
                    //Status will be Offline if'IsConnected()' returns false
                    return (int)WhatsNewQueryService.InternetStatus.IsOffline;
                }
            }
            else
            {
                // BeginInvoke runs IsConnected on a thread-pool thread. The caller delegate is
                // passed as the async state so CallBackMethod can call EndInvoke on the same
                // delegate.
                AsyncGetHostEntryCaller caller = new AsyncGetHostEntryCaller(new InternetConnection().IsConnected);
                caller.BeginInvoke(urlPath, new AsyncCallback(CallBackMethod), caller);
                return (int)WhatsNewQueryService.InternetStatus.Undefined;
            }
        }

        /// <summary>
        /// Runs on the worker thread. EndInvoke gets IsConnected's bool, and Changed subscribers
        /// are then called on that same thread.
        /// </summary>
        private void CallBackMethod(IAsyncResult ar)
        {
            AsyncGetHostEntryCaller caller = (AsyncGetHostEntryCaller)ar.AsyncState;
            bool bResult = caller.EndInvoke(ar);
            RaiseOnTest(bResult);
        }

        /// <summary>
        /// Raises the OnTest event.
        /// </summary>
        /// <param name="connectionStatus">Whether internet connection is there or not</param>
        private void RaiseOnTest(bool connectionStatus)
        {
            // Copying to a local keeps the null check and the call on the same delegate, even if a
            // handler is removed between them.
            TestDelegate eventDelegate = testDelegate;
            if (eventDelegate != null)
            {
                WebTestEventArgs args = new WebTestEventArgs();
                args.Status = connectionStatus;
                eventDelegate(this, args);
            }
        }

        /// <summary>
        /// Add and remove lock on this instance, so concurrent subscriptions don't lose a combined
        /// delegate.
        /// </summary>
        public event TestDelegate Changed
        {
            add
            {
                lock (this)
                {
                    testDelegate += value;
                }
            }
            remove
            {
                lock (this)
                {
                    testDelegate -= value;
                }
            }
        }

        public class WebTestEventArgs : EventArgs
        {
            private bool status;
            public bool Status
            {
                get
                {
                    return status;
                }
                set
                {
                    status = value;
                }
            }
        }
    }
}
