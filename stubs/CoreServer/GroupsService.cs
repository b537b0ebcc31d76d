// Stand-in Core Server (CoreServer.exe): its groups manager (GroupsManager.svc, and the
// IWorkstationGroupsManager that the task processor and the load-ins use), which stands in for
// the Core Server's own. Groups and public rules are kept in memory; a group's workstations are
// those of the data store that its WorkstationFilter takes in.

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.ServiceModel;
using Obvilix.Common.Groups;
using Obvilix.Common.Loadins;
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Obvilix.Console.DataStore;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Console.SDK.Groups;
using Obvilix.Server.Common;

namespace Obvilix.Server.CoreServer
{
    /// <summary>
    /// The workstation groups (with the built-in roots of the managed and the custom groups and a
    /// group per product) and the public rules. Changes need the key of a lock; every change, and
    /// every change of a group's workstations that a data store change brings, is told to the
    /// subscribed sessions and the in-process subscribers, one event per kind.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    internal class GroupsService : IGroupsManagerContract, IWorkstationGroupsManager
    {
        #region Fields

        private static readonly WorkstationGroupsFactory s_factory = new WorkstationGroupsFactory();

        private readonly object m_lock = new object();
        private readonly Dictionary<GroupId, GroupInfo> m_groups = new Dictionary<GroupId, GroupInfo>();
        private readonly Dictionary<GroupId, HashSet<WorkstationId>> m_contents = new Dictionary<GroupId, HashSet<WorkstationId>>();
        private readonly Dictionary<RuleId, PublicRule> m_rules = new Dictionary<RuleId, PublicRule>();
        private readonly RemoteLockManager<GroupId, IGroupsManagerCallbackContract> m_groupLocks;
        private readonly RemoteLockManager<RuleId, IGroupsManagerCallbackContract> m_ruleLocks;
        private readonly Subscribers<IGroupsManagerCallbackContract> m_subscribers = new Subscribers<IGroupsManagerCallbackContract>();
        private readonly List<KeyValuePair<EWorkstationGroupsEvents, EventHandler<GroupEventArgs>>> m_handlers =
            new List<KeyValuePair<EWorkstationGroupsEvents, EventHandler<GroupEventArgs>>>();
        private readonly DataStoreAccessServer m_store;

        #endregion

        #region Construction

        public GroupsService()
        {
            m_groupLocks = new RemoteLockManager<GroupId, IGroupsManagerCallbackContract>(ServerConfig.Instance.GroupsManager.LockKeepAlivePeriod);
            m_ruleLocks = new RemoteLockManager<RuleId, IGroupsManagerCallbackContract>(ServerConfig.Instance.GroupsManager.LockKeepAlivePeriod);
            m_store = new DataStoreAccessServer(true);
            m_store.SubscribeToLksNotifications(OnStoreChanged, EnterpiseNotification.WksGroupsChanged);
            m_store.SubscribeToLksNotifications(OnStoreChanged, EnterpiseNotification.WorkstationsDeleted);

            // Managed: reported (an agent version), not merely discovered, the agent not disabled.
            WorkstationFilter managed = s_factory.CreateFilter();
            managed.AddPrecondition(NotDiscovered());
            managed.AddPrecondition(Rule(s_factory.CreateStringClause(WorkstationStatusExtensions.StatusItems.versionStatusItemId, EClauseOperations.NotEqual, String.Empty, EStringCompareOptions.CaseInsensitive)));
            managed.AddRule(Rule(s_factory.CreateIntClause(WorkstationStatusExtensions.StatusItems.lastCoreEventStatusItemId, EClauseOperations.NotEqual, WorkstationStatusExtensions.AgentDisabledEvent)));
            managed.AddRule(Rule(s_factory.CreateIntClause(WorkstationStatusExtensions.StatusItems.lastCoreEventStatusItemId, EClauseOperations.IsNull, 0)));
            PutGroup(new GroupInfo(new GroupId(ConsoleConstants.ManagedWorkstationsGroupId), "Managed Workstations", managed));
            PutGroup(new GroupInfo(new GroupId(ConsoleConstants.CustomWorkstationsGroupId), "Custom Workstation Groups", s_factory.CreateFilter()));
        }

        #endregion

        #region Server side

        /// <summary>
        /// A group below the managed workstations for each product other than the core: the
        /// workstations that report the product's status.
        /// </summary>
        public void AddProductGroups(LoadinManagerServer loadins)
        {
            foreach (Loadin loadin in loadins.Loadins.Where(loadin => !loadins.IsCoreLoadin(loadin)))
            {
                WorkstationFilter filter = s_factory.CreateFilter();
                filter.AddPrecondition(NotDiscovered());
                filter.AddRule(Rule(new ProductClause(loadin.ProductInfo.ProductId)));
                GroupInfo group = new GroupInfo(new GroupId(loadin.ProductInfo.ProductId.Guid), loadin.ProductInfo.DisplayName, filter);
                group.Parent = new GroupId(ConsoleConstants.ManagedWorkstationsGroupId);
                PutGroup(group);
            }
        }

        /// <summary>
        /// Adds the group, or replaces the group of its id, without a lock.
        /// </summary>
        public void PutGroup(GroupInfo group)
        {
            GroupInfo old;
            lock (m_lock)
            {
                m_groups.TryGetValue(group.Id, out old);
                m_groups[group.Id] = Copy(group);
            }
            Raise(group.Id, null == old ? EWorkstationGroupsEvents.GROUP_ADDED : EWorkstationGroupsEvents.GROUP_CHANGED);
            Recompute(new[] { group.Id });
        }

        private static Rule Rule(Clause clause)
        {
            Rule rule = s_factory.CreateRule();
            rule.Add(clause);
            return rule;
        }

        private static Rule NotDiscovered()
        {
            return Rule(s_factory.CreateBoolClause(StatusItemIdConstants.IsDiscovered, EClauseOperations.Equals, false));
        }

        /// <summary>
        /// A copy that the caller may change without changing the kept one.
        /// </summary>
        private static T Copy<T>(T value)
        {
            BinaryFormatter formatter = new BinaryFormatter();
            using (MemoryStream stream = new MemoryStream())
            {
                formatter.Serialize(stream, value);
                stream.Position = 0;
                return (T)formatter.Deserialize(stream);
            }
        }

        private List<WorkstationStatus> Statuses()
        {
            return m_store.GetStatusDataAll().Data.Values.ToList();
        }

        private static HashSet<WorkstationId> Evaluate(GroupInfo group, List<WorkstationStatus> statuses)
        {
            return new HashSet<WorkstationId>(null == group.Filter ? new WorkstationId[0] : group.Filter.Evaluate(statuses).Select(status => status.WorkstationId));
        }

        /// <summary>
        /// Works the groups' workstations out anew and tells who joined and left.
        /// </summary>
        private void Recompute(IEnumerable<GroupId> groups)
        {
            List<WorkstationStatus> statuses = Statuses();
            foreach (GroupId id in groups)
            {
                List<WorkstationId> joining;
                List<WorkstationId> leaving;
                lock (m_lock)
                {
                    GroupInfo group;
                    if (!m_groups.TryGetValue(id, out group))
                    {
                        continue;
                    }
                    HashSet<WorkstationId> now = Evaluate(group, statuses);
                    HashSet<WorkstationId> before;
                    m_contents.TryGetValue(id, out before);
                    before = before ?? new HashSet<WorkstationId>();
                    m_contents[id] = now;
                    joining = now.Except(before).ToList();
                    leaving = before.Except(now).ToList();
                }
                if (joining.Count > 0 || leaving.Count > 0)
                {
                    Raise(new GroupEventArgs(id, EWorkstationGroupsEvents.GroupMembershipModified, joining, leaving));
                    Raise(id, EWorkstationGroupsEvents.GroupContentsUpdated);
                }
            }
        }

        private void OnStoreChanged(object sender, ChangeEventArgs e)
        {
            List<GroupId> groups;
            lock (m_lock)
            {
                groups = m_groups.Keys.ToList();
            }
            Recompute(groups);
        }

        private void Raise(GroupId group, EWorkstationGroupsEvents eventType)
        {
            Raise(new GroupEventArgs(group, eventType));
        }

        private void Raise(GroupEventArgs args)
        {
            m_subscribers.Notify(callback => callback.OnGroupEvent(args));
            m_subscribers.Post(() =>
            {
                List<EventHandler<GroupEventArgs>> handlers;
                lock (m_handlers)
                {
                    handlers = m_handlers.Where(handler => 0 != (handler.Key & args.EventType)).Select(handler => handler.Value).ToList();
                }
                handlers.ForEach(handler => handler(this, args));
            });
        }

        private void RaiseRule(RuleId rule, EWorkstationGroupsEvents eventType)
        {
            m_subscribers.Notify(callback => callback.OnRuleEvent(rule, eventType));
        }

        #endregion

        #region Groups

        public WorkstationGroupsFactory Factory
        {
            get { return s_factory; }
        }

        public void Subscribe()
        {
            m_subscribers.Add();
        }

        public GroupInfo GetGroupInfo(GroupId groupId)
        {
            lock (m_lock)
            {
                GroupInfo group;
                return m_groups.TryGetValue(groupId, out group) ? Copy(group) : null;
            }
        }

        public GroupContents GetGroupContents(GroupId groupId)
        {
            GroupInfo group = GetGroupInfo(groupId);
            return null == group ? null : new GroupContents(groupId, Evaluate(group, Statuses()).ToList());
        }

        public List<GroupId> GetAllGroups()
        {
            lock (m_lock)
            {
                return m_groups.Keys.ToList();
            }
        }

        public List<GroupId> GetGroupsOfWorkstations(List<WorkstationId> workstations)
        {
            List<WorkstationStatus> statuses = Statuses();
            lock (m_lock)
            {
                return m_groups.Values.Where(group => Evaluate(group, statuses).Overlaps(workstations)).Select(group => group.Id).ToList();
            }
        }

        List<GroupId> IWorkstationGroupsManager.GetAllGroups(List<WorkstationId> workstations)
        {
            return GetGroupsOfWorkstations(workstations);
        }

        public List<GroupId> GetGroupChildren(GroupId groupId)
        {
            lock (m_lock)
            {
                return m_groups.Values.Where(group => group.Parent == groupId).Select(group => group.Id).ToList();
            }
        }

        IList<GroupId> IWorkstationGroupsManager.GetGroupChildren(GroupId groupId)
        {
            return GetGroupChildren(groupId);
        }

        public bool AddGroup(GroupInfo groupInfo)
        {
            lock (m_lock)
            {
                if (m_groups.ContainsKey(groupInfo.Id) || HasSibling(groupInfo))
                {
                    return false;
                }
            }
            PutGroup(groupInfo);
            return true;
        }

        /// <summary>
        /// Removes the group and the groups below it.
        /// </summary>
        public bool RemoveGroup(LockId key, GroupId groupId)
        {
            if (!m_groupLocks.IsLocked(key, groupId))
            {
                return false;
            }
            List<GroupId> removed = new List<GroupId> { groupId };
            lock (m_lock)
            {
                for (int i = 0; i < removed.Count; i++)
                {
                    removed.AddRange(m_groups.Values.Where(group => group.Parent == removed[i]).Select(group => group.Id));
                    m_groups.Remove(removed[i]);
                    m_contents.Remove(removed[i]);
                }
            }
            removed.ForEach(group => Raise(group, EWorkstationGroupsEvents.GROUP_DELETED));
            return true;
        }

        public bool SetGroupInfo(LockId key, GroupId groupId, GroupInfo groupInfo)
        {
            GroupInfo old;
            lock (m_lock)
            {
                if (!m_groupLocks.IsLocked(key, groupId) || !m_groups.TryGetValue(groupId, out old) || HasSibling(groupInfo))
                {
                    return false;
                }
                m_groups[groupId] = Copy(groupInfo);
            }
            if (old.Name != groupInfo.Name)
            {
                Raise(groupId, EWorkstationGroupsEvents.GROUP_RENAMED);
            }
            if (old.Visible != groupInfo.Visible)
            {
                Raise(groupId, EWorkstationGroupsEvents.GROUP_VISIBILITY_CHANGED);
            }
            Raise(groupId, EWorkstationGroupsEvents.GROUP_CHANGED);
            Raise(groupId, EWorkstationGroupsEvents.PreferencesForGroupChanged);
            Recompute(new[] { groupId });
            return true;
        }

        /// <summary>
        /// Whether another group below the same parent has the group's name.
        /// </summary>
        private bool HasSibling(GroupInfo groupInfo)
        {
            return m_groups.Values.Any(group => group.Id != groupInfo.Id && group.Parent == groupInfo.Parent
                                                && String.Equals(group.Name, groupInfo.Name, StringComparison.OrdinalIgnoreCase));
        }

        public LockId LockGroup(GroupId groupId)
        {
            LockId key = m_groupLocks.Lock(groupId);
            if (null != key)
            {
                Raise(groupId, EWorkstationGroupsEvents.GROUP_LOCKED);
            }
            return key;
        }

        public bool UnlockGroup(LockId key, GroupId groupId)
        {
            bool unlocked = m_groupLocks.Unlock(key, groupId);
            if (unlocked)
            {
                Raise(groupId, EWorkstationGroupsEvents.GROUP_UNLOCKED);
            }
            return unlocked;
        }

        public bool IsGroupLocked(GroupId groupId)
        {
            return m_groupLocks.IsAnyPartLocked(groupId);
        }

        LockId IWorkstationGroupsManager.Lock(GroupId groupId)
        {
            return LockGroup(groupId);
        }

        bool IWorkstationGroupsManager.Unlock(LockId key, GroupId groupId)
        {
            return UnlockGroup(key, groupId);
        }

        bool IWorkstationGroupsManager.IsLocked(GroupId groupId)
        {
            return IsGroupLocked(groupId);
        }

        public void SubscribeGroupEvents(EWorkstationGroupsEvents events, EventHandler<GroupEventArgs> handler)
        {
            lock (m_handlers)
            {
                m_handlers.Add(new KeyValuePair<EWorkstationGroupsEvents, EventHandler<GroupEventArgs>>(events, handler));
            }
        }

        public void UnsubscribeGroupEvents(EventHandler<GroupEventArgs> handler)
        {
            lock (m_handlers)
            {
                m_handlers.RemoveAll(subscriber => subscriber.Value == handler);
            }
        }

        #endregion

        #region Public rules

        public LockId LockRule(RuleId ruleId)
        {
            LockId key = m_ruleLocks.Lock(ruleId);
            if (null != key)
            {
                RaiseRule(ruleId, EWorkstationGroupsEvents.RuleLocked);
            }
            return key;
        }

        public bool UnlockRule(LockId key, RuleId ruleId)
        {
            bool unlocked = m_ruleLocks.Unlock(key, ruleId);
            if (unlocked)
            {
                RaiseRule(ruleId, EWorkstationGroupsEvents.RuleUnlocked);
            }
            return unlocked;
        }

        public bool IsRuleLocked(RuleId ruleId)
        {
            return m_ruleLocks.IsAnyPartLocked(ruleId);
        }

        LockId IWorkstationGroupsManager.Lock(RuleId ruleId)
        {
            return LockRule(ruleId);
        }

        bool IWorkstationGroupsManager.Unlock(LockId key, RuleId ruleId)
        {
            return UnlockRule(key, ruleId);
        }

        public RuleIdCollection GetAllPublicRules()
        {
            RuleIdCollection rules = new RuleIdCollection();
            lock (m_lock)
            {
                rules.AddRange(m_rules.Keys);
            }
            return rules;
        }

        public PublicRule GetPublicRule(RuleId ruleId)
        {
            lock (m_lock)
            {
                PublicRule rule;
                return m_rules.TryGetValue(ruleId, out rule) ? Copy(rule) : null;
            }
        }

        public bool AddPublicRule(PublicRule rule)
        {
            lock (m_lock)
            {
                if (m_rules.ContainsKey(rule.Id) || m_rules.Values.Any(held => String.Equals(held.Name, rule.Name, StringComparison.OrdinalIgnoreCase)))
                {
                    return false;
                }
                m_rules[rule.Id] = Copy(rule);
            }
            RaiseRule(rule.Id, EWorkstationGroupsEvents.RuleAssignedEvents);
            return true;
        }

        /// <summary>
        /// Changes the rule, also in the filters of the groups that use it.
        /// </summary>
        public bool UpdatePublicRule(LockId key, PublicRule rule)
        {
            PublicRule old;
            List<GroupId> users;
            lock (m_lock)
            {
                if (!m_ruleLocks.IsLocked(key, rule.Id) || !m_rules.TryGetValue(rule.Id, out old))
                {
                    return false;
                }
                m_rules[rule.Id] = Copy(rule);
                users = m_groups.Values.Where(group => null != group.Filter && group.Filter.ContainsRule(rule)).Select(group => group.Id).ToList();
                foreach (GroupId user in users)
                {
                    m_groups[user].Filter.RemoveRule(rule);
                    m_groups[user].Filter.AddRule(Copy(rule));
                }
            }
            if (old.Name != rule.Name)
            {
                RaiseRule(rule.Id, EWorkstationGroupsEvents.RuleRenamedEvents);
            }
            RaiseRule(rule.Id, EWorkstationGroupsEvents.RuleChangedEvents);
            users.ForEach(group => Raise(group, EWorkstationGroupsEvents.GROUP_CHANGED));
            Recompute(users);
            return true;
        }

        public bool RemovePublicRule(LockId key, RuleId ruleId)
        {
            lock (m_lock)
            {
                if (!m_ruleLocks.IsLocked(key, ruleId) || !m_rules.Remove(ruleId))
                {
                    return false;
                }
            }
            RaiseRule(ruleId, EWorkstationGroupsEvents.RuleDeletedEvents);
            return true;
        }

        #endregion
    }
}
