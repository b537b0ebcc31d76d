/*
 * Ties locks held in a LockManager<T> to the WCF duplex channel of the caller that took them, so
 * the locks are released when that client goes away. Lock and Unlock check and change LockManager
 * under one monitor. For each lock whose caller has a callback channel, they record the channel
 * and the value in RemoteLockers. A one-shot timer pings every recorded channel with KeepAlive. A
 * failed ping, or a Faulted or Closing event on a channel, runs ClearSubscription, which releases
 * that channel's locks and raises CallbackFailed with their values.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Obvilix.Console.Common;
using System.ServiceModel;

namespace Obvilix.Common.Services
{
    /// <summary>
    /// T is the type of value being locked, and C is the client callback contract that receives the
    /// KeepAlive pings.
    /// </summary>
    public class RemoteLockManager<T, C> where C : ILockableCallback
    {
        static RemoteLockManager()
        {
            Tracer = new Tracing("CoreCommon", "LockManager");
        }

        /// <summary>
        /// The timer starts disarmed, and only a lock that records a channel arms it. For tracing,
        /// TypeName appends each generic argument in its own brackets: Dictionary&lt;string,
        /// int&gt; gives Dictionary`2&lt;String&gt;&lt;Int32&gt;.
        /// </summary>
        public RemoteLockManager( TimeSpan frequency )
        {
            RemoteLockers = new Dictionary<LockId, KeyValuePair<C, T>>();
            KeepAliveFrequency = frequency;
            LockKeepAliveTimer = new Timer(OnTimer);
            LockKeepAliveTimer.Change(Timeout.Infinite, Timeout.Infinite);
            WaitingForTimer = false;
            TypeName = typeof(T).Name;
            foreach (Type t in typeof(T).GetGenericArguments())
            {
                TypeName += "<" + t.Name + ">";
            }
            LockManager = new LockManager<T>();
        }

        public RemoteLockManager( TimeSpan frequency, LockManager<T> lockManager )
        {
            RemoteLockers = new Dictionary<LockId, KeyValuePair<C, T>>();
            KeepAliveFrequency = frequency;
            LockKeepAliveTimer = new Timer(OnTimer);
            LockKeepAliveTimer.Change(Timeout.Infinite, Timeout.Infinite);
            WaitingForTimer = false;
            TypeName = typeof(T).Name;
            LockManager = lockManager;
        }

        /// <summary>
        /// Raised with a dead client and the values whose locks were released for it. When the
        /// clear comes from OnTimer, handlers run while SyncLock is still held.
        /// </summary>
        public delegate void CallbackFailedHandler( C subscriber, IList<T> values );
        public event CallbackFailedHandler CallbackFailed;

        public void Shutdown()
        {
            LockKeepAliveTimer.Dispose();
        }

        /// <summary>
        /// The check and the lock happen in one SyncLock section, so two callers cannot both pass
        /// the check for the same value. Returns a new LockId on success, or null when any part of
        /// t is already locked.
        /// </summary>
        public LockId Lock( T t )
        {
            LockId key = null;

            lock (SyncLock)
            {
                // Check to see if this object is already locked.
                if (LockManager.IsAnyPartLocked(t))
                {
                    Tracer.Trace("RemoteLockManager.Lock: Some part of " + TypeName + " (" + t.ToString() + ") is already locked.");
                }
                else
                {
                    Tracer.Trace("RemoteLockManager.Lock: No part of " + TypeName + " (" + t.ToString() + ") is already locked.  Locking.");
                    key = new LockId();
                    Lock(key, t);
                }
            }

            // Return the key to the caller.
            return key;
        }

        public bool IsAnyPartLocked(T t)
        {
            return LockManager.IsAnyPartLocked(t);
        }

        public bool IsLocked(LockId key, T t)
        {
            return LockManager.IsEveryPartLocked(key, t);
        }

        /// <summary>
        /// Releases only when key holds every part of t; otherwise it logs whether t is held under
        /// another key or not locked at all, and returns false. Unlock(key) receives no t, so
        /// everything LockManager holds under key is released.
        /// </summary>
        public bool Unlock(LockId key, T t)
        {
            // Check to if the key is valid.
            var isUnlocked = false;
            lock (SyncLock)
            {
                if (LockManager.IsEveryPartLocked(key, t))
                {
                    Tracer.Trace(String.Format("RemoteLockManager.Unlock: Unlocking {0} ({1}) with key {2}.", TypeName, t.ToString(), key));
                    Unlock(key);
                    isUnlocked = true;
                }
                else if (IsAnyPartLocked(t))
                {
                    Tracer.Error(String.Format("RemoteLockManager.Unlock: Could not unlock {0} ({1}).  The key {2} is not correct.", TypeName, t.ToString(), key));
                }
                else
                {
                    Tracer.Error(String.Format("RemoteLockManager.Unlock: Could not unlock {0} ({1}).  No elements were locked.", TypeName, t.ToString()));
                }
            }

            return isUnlocked;
        }

        /// <summary>
        /// Without an operation context, or when the channel is not a C, the value is still locked
        /// but is never pinged or released on channel failure. Reusing a key overwrites its record.
        /// A null key locks nothing.
        /// </summary>
        protected void Lock( LockId key, T t )
        {
            lock(SyncLock)
            {
                // Make sure the LockId isn't null.
                if (key != null)
                {
                    // Add the callback channel.
                    var callback = GetCallbackChannel();
                    if (callback != null)
                    {
                        Tracer.Trace(String.Format("RemoteLockManager: Adding remote callback for {0} ({1}) with key {2}.", TypeName, t.ToString(), key));
                        RemoteLockers[key] = new KeyValuePair<C, T>(callback, t);

                        ((ICommunicationObject)callback).Faulted += (OnCallbackChannelFaulted);
                        ((ICommunicationObject)callback).Closing += (OnCallbackChannelClosing);
                        
                        SetTimer();
                    }

                    Tracer.Trace(String.Format("RemoteLockManager.Lock: Locking {0} ({1}) with key {2}.", TypeName, t.ToString(), key));
                    LockManager.Lock(key, t);
                }
                else
                {
                    Tracer.Error(String.Format("RemoteLockManager.Lock: Could not lock {0}.  Key was null.", TypeName));
                }
            }
        }

        /// <summary>
        /// The handlers are detached before unlocking, so a later channel failure no longer clears
        /// this key. A key with no record, taken without a channel, is still unlocked in
        /// LockManager.
        /// </summary>
        protected void Unlock( LockId key )
        {
            lock (SyncLock)
            {
                // Make sure the LockId isn't null.
                if (key != null)
                {
                    KeyValuePair<C, T> pair;

                    if (RemoteLockers.TryGetValue(key, out pair))
                    {
                        Tracer.Trace(String.Format("RemoteLockManager: Removing remote callback for {0} with key {1}.", TypeName, key));
                        ((ICommunicationObject)pair.Key).Faulted -= (OnCallbackChannelFaulted);
                        ((ICommunicationObject)pair.Key).Closing -= (OnCallbackChannelClosing);
                        RemoteLockers.Remove(key);
                    }

                    Tracer.Trace(String.Format("RemoteLockManager.Unlock: Unlocking {0} with key {1}.", TypeName, key));
                    LockManager.Unlock(key);
                }
                else
                {
                    Tracer.Error(String.Format("RemoteLockManager.Unlock: Could not unlock {0}.  Key was null.", TypeName));
                }
            }
        }

        private static Tracing Tracer { get; set; }
        private Timer LockKeepAliveTimer { get; set; }
        private bool WaitingForTimer { get; set; }
        private TimeSpan KeepAliveFrequency { get; set; }
        private LockManager<T> LockManager { get; set; }
        private string TypeName { get; set; }
        /// <summary>
        /// RemoteLockers doubles as the single monitor for every path. Monitor locks are reentrant,
        /// so ClearSubscription and OnTimer can call Unlock while holding it.
        /// </summary>
        private object SyncLock { get { return RemoteLockers; } }
        private Dictionary<LockId, KeyValuePair<C, T>> RemoteLockers { get; set; }
        private static readonly TimeSpan NoRepeat = new TimeSpan( 0, 0, 0, 0, -1 );

        /// <summary>
        /// Entries are collected first and unlocked after the scan, because Unlock removes them
        /// from RemoteLockers, and changing a Dictionary while enumerating it throws. A repeat call
        /// for the same channel, as from its extra handler pairs, finds nothing and raises
        /// CallbackFailed with an empty list.
        /// </summary>
        protected virtual void ClearSubscription(C callback)
        {
            var lockClear = new List<LockId>();
            var valueClear = new List<T>();

            lock (SyncLock)
            {
                foreach (var remoteLocker in RemoteLockers)
                {
                    var badCallback = remoteLocker.Value;
                    if (badCallback.Key.Equals(callback))
                    {
                        lockClear.Add(remoteLocker.Key);
                        valueClear.Add(remoteLocker.Value.Value);
                    }
                }

                foreach (LockId key in lockClear)
                {
                    Unlock(key);
                }
            }

            if (CallbackFailed != null)
            {
                CallbackFailed(callback, valueClear);
            }
        }

        private void OnCallbackChannelClosing(object sender, EventArgs e)
        {
            Tracer.Trace(TypeName + ": Callback channel closed, removing all subscriptions");
            ClearSubscription((C)sender);
        }

        private void OnCallbackChannelFaulted(object sender, EventArgs e)
        {
            Tracer.Trace(TypeName + ": Callback channel faulted, removing all subscriptions");
            ClearSubscription((C)sender);
        }

        /// <summary>
        /// Returns default(C) outside a WCF operation, or when the channel does not implement C;
        /// Lock then skips callback tracking.
        /// </summary>
        private C GetCallbackChannel()
        {
            // Get the calling channel.
            var callback = default(C);
            if (OperationContext.Current != null)
            {
                try
                {
                    callback = OperationContext.Current.GetCallbackChannel<C>();
                }
                catch (InvalidCastException)
                {
                    Tracer.Trace("RemoteLockManager.GetCallbackChannel: Ignoring InvalidCastException for " + TypeName + ".");
                }
            }

            return callback;
        }

        /// <summary>
        /// The flag keeps a pending due time from being pushed back: with a 30 s frequency, locks
        /// taken at 0 s and at 10 s both get their first ping at 30 s, not at 40 s.
        /// </summary>
        private void SetTimer()
        {
            if (WaitingForTimer == false)
            {
                Tracer.Trace("RemoteLockManager.SetTimer: Setting lock keep alive timer for " + TypeName + ".");
                WaitingForTimer = true;
                // Have the timer expire once then reestablish another timer after the processing.
                LockKeepAliveTimer.Change(KeepAliveFrequency, NoRepeat);
            }
        }

        /// <summary>
        /// Pings run one after another while SyncLock is held, so Lock and Unlock wait for the
        /// whole pass. Only an exception marks a client as bad; the bool that KeepAlive returns is
        /// not checked.
        /// </summary>
        private void OnTimer(object state)
        {
            try
            {
                lock (SyncLock)
                {
                    // Loop through any remote lockers.
                    var badClients = new List<C>();
                    foreach (var remoteLocker in RemoteLockers)
                    {
                        try
                        {
                            Tracer.Trace("RemoteLockManager.OnTimer: Performing keep alive for " + TypeName + ".");
                            remoteLocker.Value.Key.KeepAlive();
                        }
                        catch (Exception e)
                        {
                            Tracer.Trace("RemoteLockManager.OnTimer: Error during keep alive: " + e.Message + ".  Clearing subscription.");
                            badClients.Add(remoteLocker.Value.Key);
                        }
                    }
                    foreach (C key in badClients)
                    {
                        ClearSubscription(key);
                    }
                }
                Tracer.Trace("RemoteLockManager.OnTimer: Finished keep alive for " + TypeName + ".");
            }
            catch (ThreadAbortException)
            {
                Tracer.Trace("RemoteLockManager.OnTimer: Thread abort exception during keep alive.");
            }
            catch (Exception e)
            {
                Tracer.Error("RemoteLockManager.OnTimer: Unhandled exception during keep alive for " + TypeName + ": ", e);
            }
            finally
            {
                // The flag is reset first so that SetTimer can re-arm. If the pass released every
                // lock, the timer stays off until a new lock records a channel.
                WaitingForTimer = false;

                // Our timer is set such that it won't repeat, therefore, 
                // manually set it again if we still have content awaiting to be keep alived.
                if (RemoteLockers.Count > 0)
                {
                    SetTimer();
                }
            }
        }
    }
}
