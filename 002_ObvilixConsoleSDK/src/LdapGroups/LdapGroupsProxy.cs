using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading.Tasks;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Common.Services;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK.LdapGroups
{
    /// <summary>
    /// The events of the directory connections.
    /// </summary>
    public enum ELdapGroupsEvents
    {
        LDAPGROUPADDED,
        LDAPGROUPUPDATED,
        LDAPGROUPREMOVED,

        /// <summary>A reading of the connection's directory ended.</summary>
        LDAPGROUPSYNCSCHEDULED
    }

    /// <summary>
    /// The console's side of the Core Server's directory connections ("LdapGroupsManager.svc").
    /// A failed directory operation (or a call that does not reach the server) throws
    /// CoreLdapException; a failed lock answers null. The
    /// session subscribes to the server's events with the first Notify handler; the events reach
    /// the handlers on a worker thread.
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Reentrant, UseSynchronizationContext = false)]
    public class LdapGroupsProxy : WcfDuplexClient<ILdapGroupsManagerContract>, ILdapGroupsManagerCallback
    {
        public delegate void OnNotify(ELdapGroupsEvents eventType, LdapGroupId group, LdapConnectionResult result);

        #region Fields

        private static readonly Tracing g_tracer = new Tracing("CoreServiceClient", "LdapGroupsProxy");

        /// <summary>The outcome of a call that did not reach the server.</summary>
        private static readonly LdapConnectionResult g_failed = new LdapConnectionResult(ELdapFailureCode.ERROR_CONNECTION_FAILED, 0);

        private OnNotify m_notify;

        #endregion

        #region Construction

        public LdapGroupsProxy(WcfObjectFactory factory)
            : base(factory, "LdapGroupsManager.svc", g_tracer)
        {
        }

        #endregion

        #region Events

        public event OnNotify Notify
        {
            add
            {
                bool first;
                lock (g_tracer)
                {
                    first = null == m_notify;
                    m_notify += value;
                }
                if (first)
                {
                    Subscribe();
                }
            }
            remove
            {
                lock (g_tracer)
                {
                    m_notify -= value;
                }
            }
        }

        #endregion

        #region Connections

        public void TestConnection(LdapGroupData group)
        {
            Check(Call(contract => contract.TestConnection(group), g_failed));
        }

        public void AddGroup(LdapGroupData group)
        {
            Check(Call(contract => contract.AddGroup(group), g_failed));
        }

        public void UpdateGroup(LockId key, LdapGroupData group)
        {
            Check(Call(contract => contract.UpdateGroup(key, group), g_failed));
        }

        public void DeleteGroup(LockId key, LdapGroupData group)
        {
            Check(Call(contract => contract.DeleteGroup(key, group), g_failed));
        }

        /// <summary>
        /// Has the server read the connection's directory anew; a failure is only logged, and
        /// shows in the RefreshCompleted event.
        /// </summary>
        public void RefreshGroup(LdapGroupId group)
        {
            LdapConnectionResult result = Call(contract => contract.RefreshGroup(group), g_failed);
            if (result.Result != ELdapFailureCode.NO_ERROR_AVAILABLE)
            {
                Tracer.Trace("Refreshing LDAP connection " + group + " failed: " + result.Result);
            }
        }

        public List<LdapGroupId> GetAllConnections()
        {
            return Call(contract => contract.GetAllConnections(), new List<LdapGroupId>());
        }

        /// <summary>Null when there is no connection of the id.</summary>
        public LdapGroupData GetGroupData(LdapGroupId group)
        {
            return Call(contract => contract.GetGroupData(group), null);
        }

        public LockId Lock(LdapGroupId group)
        {
            return Call(contract => contract.Lock(group), null);
        }

        /// <summary>
        /// Does nothing for a null key (a lock that was not taken).
        /// </summary>
        public void Unlock(LockId key, LdapGroupId group)
        {
            if (null != key)
            {
                Call(contract => contract.Unlock(key, group), false);
            }
        }

        #endregion

        #region Directory contents

        /// <summary>The containers and groups directly below the group's container.</summary>
        public List<LdapGroupData> GetChildren(LdapGroupData group)
        {
            LdapConnectionResult result = g_failed;
            List<LdapGroupData> children = Call(contract => contract.GetChildren(group, out result), null);
            Check(result);
            return children;
        }

        public IAsyncResult BeginGetChildren(LdapGroupData group, AsyncCallback callback, object state)
        {
            return Begin<IEnumerable<LdapGroupData>>(() => GetChildren(group), callback, state);
        }

        public IEnumerable<LdapGroupData> EndGetChildren(IAsyncResult asyncResult)
        {
            return ((Task<IEnumerable<LdapGroupData>>)asyncResult).GetAwaiter().GetResult();
        }

        /// <summary>The computers in the group's container or group.</summary>
        public IAsyncResult BeginGetContents(LdapGroupData group, AsyncCallback callback, object state)
        {
            return Begin<IEnumerable<SerializedWorkstationData>>(() =>
            {
                LdapConnectionResult result = g_failed;
                List<SerializedWorkstationData> contents = Call(contract => contract.GetContents(group, out result), null);
                Check(result);
                return contents;
            }, callback, state);
        }

        public IEnumerable<SerializedWorkstationData> EndGetContents(IAsyncResult asyncResult)
        {
            return ((Task<IEnumerable<SerializedWorkstationData>>)asyncResult).GetAwaiter().GetResult();
        }

        #endregion

        #region Callbacks

        public void GroupAdded(LdapGroupId group, LdapConnectionResult result)
        {
            InvokeCallback(Tuple.Create(ELdapGroupsEvents.LDAPGROUPADDED, group, result));
        }

        public void GroupUpdated(LdapGroupId group, LdapConnectionResult result)
        {
            InvokeCallback(Tuple.Create(ELdapGroupsEvents.LDAPGROUPUPDATED, group, result));
        }

        public void GroupDeleted(LdapGroupId group, LdapConnectionResult result)
        {
            InvokeCallback(Tuple.Create(ELdapGroupsEvents.LDAPGROUPREMOVED, group, result));
        }

        public void RefreshCompleted(LdapGroupId group, LdapConnectionResult result)
        {
            InvokeCallback(Tuple.Create(ELdapGroupsEvents.LDAPGROUPSYNCSCHEDULED, group, result));
        }

        public bool KeepAlive()
        {
            return true;
        }

        protected override void OnCallback(object state)
        {
            Tuple<ELdapGroupsEvents, LdapGroupId, LdapConnectionResult> change = (Tuple<ELdapGroupsEvents, LdapGroupId, LdapConnectionResult>)state;
            OnNotify notify = m_notify;
            if (null != notify)
            {
                notify(change.Item1, change.Item2, change.Item3);
            }
        }

        protected override void ResetSubscriptions()
        {
            if (null != m_notify)
            {
                Subscribe();
            }
        }

        #endregion

        #region Helpers

        private void Subscribe()
        {
            try
            {
                Contract.Subscribe();
            }
            catch (Exception e)
            {
                HandleError(e);
            }
        }

        private T Call<T>(Func<ILdapGroupsManagerContract, T> call, T failed)
        {
            try
            {
                return call(Contract);
            }
            catch (Exception e)
            {
                HandleError(e);
                return failed;
            }
        }

        private static void Check(LdapConnectionResult result)
        {
            if (result.Result != ELdapFailureCode.NO_ERROR_AVAILABLE)
            {
                throw new CoreLdapException(result);
            }
        }

        private static IAsyncResult Begin<T>(Func<T> read, AsyncCallback callback, object state)
        {
            Task<T> task = System.Threading.Tasks.Task.Factory.StartNew(unused => read(), state);
            if (null != callback)
            {
                task.ContinueWith(done => callback(done));
            }
            return task;
        }

        #endregion
    }
}
