using System;
using System.Collections.Generic;
using System.ServiceModel;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Common.Services;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK.Groups
{
    /// <summary>
    /// The console's side of the Core Server's groups manager ("GroupsManager.svc"). A failed
    /// call is logged and answers null or false. The session subscribes to the server's events
    /// with the first local subscription; the events reach the local subscribers on a worker
    /// thread, in arrival order.
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Reentrant, UseSynchronizationContext = false)]
    public class GroupsManager : WcfDuplexClient<IGroupsManagerContract>, IGroupsManagerCallbackContract, IWorkstationGroupsManager
    {
        #region Fields

        private static readonly Tracing g_tracer = new Tracing("CoreServiceClient", "GroupsManager");
        private static readonly WorkstationGroupsFactory g_factory = new WorkstationGroupsFactory();

        private readonly List<KeyValuePair<EWorkstationGroupsEvents, EventHandler<GroupEventArgs>>> m_groupSubscribers =
            new List<KeyValuePair<EWorkstationGroupsEvents, EventHandler<GroupEventArgs>>>();
        private readonly List<KeyValuePair<EWorkstationGroupsEvents, EventHandler<RuleEventArgs>>> m_ruleSubscribers =
            new List<KeyValuePair<EWorkstationGroupsEvents, EventHandler<RuleEventArgs>>>();
        private bool m_subscribed;

        #endregion

        #region Construction

        public GroupsManager(WcfObjectFactory factory)
            : base(factory, "GroupsManager.svc", g_tracer)
        {
        }

        #endregion

        #region Groups

        public WorkstationGroupsFactory Factory
        {
            get { return g_factory; }
        }

        public GroupInfo GetGroupInfo(GroupId groupId)
        {
            return Call(contract => contract.GetGroupInfo(groupId), null);
        }

        public GroupContents GetGroupContents(GroupId groupId)
        {
            return Call(contract => contract.GetGroupContents(groupId), null);
        }

        public List<GroupId> GetAllGroups(List<WorkstationId> workstations)
        {
            return Call(contract => contract.GetGroupsOfWorkstations(workstations), new List<GroupId>());
        }

        public IList<GroupId> GetGroupChildren(GroupId groupId)
        {
            return Call(contract => contract.GetGroupChildren(groupId), new List<GroupId>());
        }

        /// <summary>
        /// A new group (not yet added) below the parent.
        /// </summary>
        public GroupInfo CreateGroup(GroupId parent, string name, WorkstationFilter filter)
        {
            GroupInfo info = new GroupInfo(new GroupId(Guid.NewGuid()), name, filter);
            info.Parent = parent;
            return info;
        }

        public bool AddGroup(GroupInfo groupInfo)
        {
            return Call(contract => contract.AddGroup(groupInfo), false);
        }

        public bool RemoveGroup(LockId key, GroupId groupId)
        {
            return Call(contract => contract.RemoveGroup(key, groupId), false);
        }

        public bool SetGroupInfo(LockId key, GroupId groupId, GroupInfo groupInfo)
        {
            return Call(contract => contract.SetGroupInfo(key, groupId, groupInfo), false);
        }

        public LockId Lock(GroupId groupId)
        {
            return Call(contract => contract.LockGroup(groupId), null);
        }

        /// <summary>
        /// False for a null key (a lock that was not taken).
        /// </summary>
        public bool Unlock(LockId key, GroupId groupId)
        {
            return null != key && Call(contract => contract.UnlockGroup(key, groupId), false);
        }

        public bool IsLocked(GroupId groupId)
        {
            return Call(contract => contract.IsGroupLocked(groupId), false);
        }

        /// <summary>
        /// Raises GROUP_ADDED for every group, each after its parent, so that a console that
        /// has just connected builds its group tree.
        /// </summary>
        public void SendFakeGroupEvents()
        {
            List<GroupId> groups = Call(contract => contract.GetAllGroups(), new List<GroupId>());
            Dictionary<GroupId, GroupId> parents = new Dictionary<GroupId, GroupId>();
            foreach (GroupId group in groups)
            {
                GroupInfo info = GetGroupInfo(group);
                parents[group] = null == info ? null : info.Parent;
            }
            List<GroupId> sent = new List<GroupId>();
            bool sentOne = true;
            while (sentOne)
            {
                sentOne = false;
                foreach (GroupId group in groups)
                {
                    GroupId parent = parents[group];
                    if (!sent.Contains(group) && (null == parent || !parents.ContainsKey(parent) || sent.Contains(parent)))
                    {
                        sent.Add(group);
                        sentOne = true;
                        InvokeCallback(new GroupEventArgs(group, EWorkstationGroupsEvents.GROUP_ADDED));
                    }
                }
            }
        }

        #endregion

        #region Public rules

        public RuleIdCollection GetAllPublicRules()
        {
            return Call(contract => contract.GetAllPublicRules(), new RuleIdCollection());
        }

        public PublicRule GetPublicRule(RuleId ruleId)
        {
            return Call(contract => contract.GetPublicRule(ruleId), null);
        }

        public bool AddPublicRule(PublicRule rule)
        {
            return Call(contract => contract.AddPublicRule(rule), false);
        }

        public bool UpdatePublicRule(LockId key, PublicRule rule)
        {
            return Call(contract => contract.UpdatePublicRule(key, rule), false);
        }

        public bool RemovePublicRule(LockId key, RuleId ruleId)
        {
            return Call(contract => contract.RemovePublicRule(key, ruleId), false);
        }

        public LockId Lock(RuleId ruleId)
        {
            return Call(contract => contract.LockRule(ruleId), null);
        }

        public bool Unlock(LockId key, RuleId ruleId)
        {
            return null != key && Call(contract => contract.UnlockRule(key, ruleId), false);
        }

        public bool IsLocked(RuleId ruleId)
        {
            return Call(contract => contract.IsRuleLocked(ruleId), false);
        }

        #endregion

        #region Subscriptions

        public void SubscribeGroupEvents(EWorkstationGroupsEvents events, EventHandler<GroupEventArgs> handler)
        {
            lock (m_groupSubscribers)
            {
                m_groupSubscribers.Add(new KeyValuePair<EWorkstationGroupsEvents, EventHandler<GroupEventArgs>>(events, handler));
            }
            SubscribeSession();
        }

        public void UnsubscribeGroupEvents(EventHandler<GroupEventArgs> handler)
        {
            lock (m_groupSubscribers)
            {
                m_groupSubscribers.RemoveAll(subscriber => subscriber.Value == handler);
            }
        }

        public void SubscribeRuleEvents(EWorkstationGroupsEvents events, EventHandler<RuleEventArgs> handler)
        {
            lock (m_groupSubscribers)
            {
                m_ruleSubscribers.Add(new KeyValuePair<EWorkstationGroupsEvents, EventHandler<RuleEventArgs>>(events, handler));
            }
            SubscribeSession();
        }

        private void SubscribeSession()
        {
            lock (m_groupSubscribers)
            {
                if (m_subscribed)
                {
                    return;
                }
                m_subscribed = true;
            }
            try
            {
                Contract.Subscribe();
            }
            catch (Exception e)
            {
                m_subscribed = false;
                HandleError(e);
            }
        }

        protected override void ResetSubscriptions()
        {
            lock (m_groupSubscribers)
            {
                m_subscribed = false;
                if (0 == m_groupSubscribers.Count && 0 == m_ruleSubscribers.Count)
                {
                    return;
                }
            }
            SubscribeSession();
        }

        #endregion

        #region Callbacks

        public void OnGroupEvent(GroupEventArgs args)
        {
            InvokeCallback(args);
        }

        public void OnRuleEvent(RuleId rule, EWorkstationGroupsEvents eventMask)
        {
            InvokeCallback(new KeyValuePair<RuleId, EWorkstationGroupsEvents>(rule, eventMask));
        }

        public bool KeepAlive()
        {
            return true;
        }

        /// <summary>
        /// Hands a group event, or a rule event with the rule as the server now holds it, to the
        /// subscribers of its kind.
        /// </summary>
        protected override void OnCallback(object state)
        {
            GroupEventArgs groupEvent = state as GroupEventArgs;
            if (null != groupEvent)
            {
                Notify(m_groupSubscribers, groupEvent.EventType, groupEvent);
                return;
            }
            KeyValuePair<RuleId, EWorkstationGroupsEvents> ruleEvent = (KeyValuePair<RuleId, EWorkstationGroupsEvents>)state;
            PublicRule rule = 0 == (ruleEvent.Value & EWorkstationGroupsEvents.RuleDeletedEvents) ? GetPublicRule(ruleEvent.Key) : null;
            Notify(m_ruleSubscribers, ruleEvent.Value, new RuleEventArgs(rule ?? new PublicRule(ruleEvent.Key), ruleEvent.Value));
        }

        private void Notify<T>(List<KeyValuePair<EWorkstationGroupsEvents, EventHandler<T>>> subscribers, EWorkstationGroupsEvents eventType, T args)
        {
            List<EventHandler<T>> handlers = new List<EventHandler<T>>();
            lock (m_groupSubscribers)
            {
                subscribers.ForEach(subscriber =>
                {
                    if (0 != (subscriber.Key & eventType))
                    {
                        handlers.Add(subscriber.Value);
                    }
                });
            }
            foreach (EventHandler<T> handler in handlers)
            {
                try
                {
                    handler(this, args);
                }
                catch (Exception e)
                {
                    Tracer.Error("A handler of the groups manager's event " + eventType + " failed.", e);
                }
            }
        }

        #endregion

        #region Helpers

        private T Call<T>(Func<IGroupsManagerContract, T> call, T failed)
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

        #endregion
    }
}
