using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading.Tasks;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Obvilix.Console.SDK.Groups;

namespace Obvilix.Console.SDK.WorkstationDiscovery
{
    /// <summary>
    /// The console's side of the Core Server's network discovery ("NetNeighbourhoodManager.svc").
    /// A group refresh ends when the server's OnEndDiscoverChildren for the group arrives; its
    /// result is null when the server could not read the place or could not be reached.
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Reentrant, UseSynchronizationContext = false)]
    public class NetNeighbourhoodProxy : WcfDuplexClient<INetNeighbourhoodManagerContract>, INetNeighbourhoodManagerCallback
    {
        #region Fields

        private static readonly Tracing g_tracer = new Tracing("CoreServiceClient", "NetNeighbourhoodProxy");

        private readonly Dictionary<GroupId, List<TaskCompletionSource<NetworkGroupRefreshResult>>> m_pending =
            new Dictionary<GroupId, List<TaskCompletionSource<NetworkGroupRefreshResult>>>();

        #endregion

        #region Construction

        public NetNeighbourhoodProxy(WcfObjectFactory factory)
            : base(factory, "NetNeighbourhoodManager.svc", g_tracer)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// The network itself; a place of empty name when the server cannot be asked.
        /// </summary>
        public NetResource GetRootNetResource()
        {
            try
            {
                return Contract.GetRootNetResource();
            }
            catch (Exception e)
            {
                HandleError(e);
                return new NetResource(String.Empty);
            }
        }

        public IAsyncResult BeginGroupRefresh(GroupId group, NetResource netResource, AsyncCallback callback, object state)
        {
            TaskCompletionSource<NetworkGroupRefreshResult> refresh = new TaskCompletionSource<NetworkGroupRefreshResult>(state);
            if (null != callback)
            {
                refresh.Task.ContinueWith(done => callback(done));
            }
            try
            {
                // The channel is opened before the refresh is listed, so that reopening a lost
                // channel (which ends the listed refreshes) does not end this one.
                INetNeighbourhoodManagerContract channel = Contract;
                lock (m_pending)
                {
                    if (!m_pending.ContainsKey(group))
                    {
                        m_pending[group] = new List<TaskCompletionSource<NetworkGroupRefreshResult>>();
                    }
                    m_pending[group].Add(refresh);
                }
                channel.DiscoverChildren(group, netResource);
            }
            catch (Exception e)
            {
                HandleError(e);
                Complete(group, null);
                refresh.TrySetResult(null);
            }
            return refresh.Task;
        }

        public NetworkGroupRefreshResult EndGroupRefresh(IAsyncResult asyncResult)
        {
            return ((Task<NetworkGroupRefreshResult>)asyncResult).Result;
        }

        #endregion

        #region Callbacks

        public void OnEndDiscoverChildren(GroupId group, NetResource parentContainer, NetNeighbourhoodGroupData groupData)
        {
            Complete(group, null == groupData ? null : new NetworkGroupRefreshResult(parentContainer, groupData));
        }

        public bool KeepAlive()
        {
            return true;
        }

        /// <summary>
        /// The refreshes that the lost session started will get no answer: they end without a
        /// result.
        /// </summary>
        protected override void ResetSubscriptions()
        {
            List<GroupId> groups;
            lock (m_pending)
            {
                groups = new List<GroupId>(m_pending.Keys);
            }
            groups.ForEach(group => Complete(group, null));
        }

        private void Complete(GroupId group, NetworkGroupRefreshResult result)
        {
            List<TaskCompletionSource<NetworkGroupRefreshResult>> refreshes;
            lock (m_pending)
            {
                if (!m_pending.TryGetValue(group, out refreshes))
                {
                    return;
                }
                m_pending.Remove(group);
            }
            refreshes.ForEach(refresh => refresh.TrySetResult(result));
        }

        #endregion
    }
}
