/*
 * Builds the management console action pane for selected workstations and scope nodes from the
 * actions each loaded loadin offers. The actions are filtered by the caller's visibility flags,
 * the workstation status and the current user's privileges. The public populate methods first
 * gather ActionInfo lists per menu. They then turn each ActionInfo into a pane Action and place it
 * in a group tree keyed by slash-separated submenu paths, adding separators, a schedule group and
 * a reports group. GetAction reuses one pane action per ActionInfo through a cache that lives as
 * long as this object. After a pane is filled, SubscribeActionInfoEvents hooks change events that
 * keep each pane action's enabled, checked and bulleted state in step with its ActionInfo until
 * UnsubscribeActionInfoEvents detaches them.
 */
using Obvilix.Common.Loadins;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Obvilix.Console.SDK;
using Microsoft.ManagementConsole;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Console.Common;
using Obvilix.Console.SDK.Groups;

namespace Obvilix.Console.MMC
{
    // Class to populate the Action Pane of the selection
    internal class SelectionActionsPrefab
    {
        /// <summary>
        /// Supplies the image index for an action's normalized icon tag; it is called for every
        /// action built here, scheduled copies included.
        /// </summary>
        public delegate int GetLoadinImageIndexCallback(string normalizedTag);
        /// <summary>
        /// Null when the LoadinManager-only constructor is used; Connected is then false, the user
        /// name is empty and every privilege check passes.
        /// </summary>
        private CoreServiceClient CoreClient { get; set; }
        private LoadinManager LoadinManager { get; set; }
        /// <summary>
        /// Cache of pane actions keyed by ActionInfo, so repeated population reuses the same Action
        /// instances; nothing here removes entries.
        /// </summary>
        private Dictionary<ActionInfo, Microsoft.ManagementConsole.Action> DynamicActions { get; set; }

        private bool Connected
        {
            get { return CoreClient != null && CoreClient.Connected; }
        }
        private GetLoadinImageIndexCallback m_getImageIndexCallback;

        /// <summary>
        /// Root collection last passed to SubscribeActionInfoEvents; the change handlers search it
        /// to find the pane action for a changed ActionInfo.
        /// </summary>
        private ActionsPaneItemCollection ActionsPane { get; set; }
        /// <summary>
        /// ActionInfos whose change events are currently hooked, kept so
        /// UnsubscribeActionInfoEvents can detach exactly those.
        /// </summary>
        private Dictionary<ActionInfo, Microsoft.ManagementConsole.Action> ActionSubscriptions { get; set; }

        /// <summary>
        /// Creates empty caches; with no core client set, no connection or privilege checks apply.
        /// </summary>
        public SelectionActionsPrefab(LoadinManager loadinManager, GetLoadinImageIndexCallback getImageIndexCallback)
        {
            LoadinManager = loadinManager;
            m_getImageIndexCallback = getImageIndexCallback;
            DynamicActions = new Dictionary<ActionInfo, Microsoft.ManagementConsole.Action>();
            ActionSubscriptions = new Dictionary<ActionInfo, Microsoft.ManagementConsole.Action>();
        }

        /// <summary>
        /// Takes the loadin manager from the client, then keeps the client for connection,
        /// membership and privilege queries.
        /// </summary>
        public SelectionActionsPrefab(CoreServiceClient coreClient, GetLoadinImageIndexCallback getImageIndexCallback)
            : this(coreClient.LoadinManager, getImageIndexCallback)
        {
            CoreClient = coreClient;
        }

        /// <summary>
        /// Builds into a temporary collection and only then clears and refills the target under its
        /// SyncRoot lock, so the lock covers the swap rather than the whole build. When
        /// productToExcludeAllActionsExceptReport is given, that loadin contributes report actions
        /// only; parentActionsPaneItems receives the reports and places core actions under a fixed
        /// submenu.
        /// </summary>
        public void PopulateSelectionActionCollection(ActionsPaneItemCollection actionCollection, VisibleActionFlags flags, StatusDataResult workstationStatus, Obvilix.Console.Common.ProductId productToExcludeAllActionsExceptReport = null, ActionsPaneItemCollection parentActionsPaneItems = null)
        {
            string currentUser = GetCurrentUserName();
            Dictionary<ActionMenu, List<ActionInfo>> actions = BuildSelectedWorkstationActionMap(currentUser, flags, workstationStatus, null, productToExcludeAllActionsExceptReport);
            ActionsPaneItemCollection tempCollection = new ActionsPaneItemCollection();
            PopulateSelectedWorkstationActionCollection(tempCollection, flags, actions, parentActionsPaneItems);
            lock (actionCollection.SyncRoot)
            {
                actionCollection.Clear();
                actionCollection.AddRange(tempCollection.ToArray());
            }
        }
        /// <summary>
        /// Adds the loadins' scope node actions first. Then, for a group node whose id is a GUID,
        /// it adds the workstation actions of the loadin whose product id equals that GUID, leaving
        /// out its report menu.
        /// </summary>
        public void PopulateScopeNodeActionCollection(ActionsPaneItemCollection actionCollection, Obvilix.Console.SDK.ConsoleNode nodeType, IList<ActionId> givenActions, GroupId group, StatusDataResult workstationStatus = null, VisibleActionFlags flags = VisibleActionFlags.None)
        {
            string currentUser = GetCurrentUserName();
            List<ActionInfo> actions = BuildScopeNodeActionList(currentUser, nodeType, givenActions, group);
            if (actions.Count > 0)
            {
                // A separator is inserted only when the collection already holds more than one
                // item; with exactly one existing item the new block follows it directly.
                if (actionCollection.Count > 1)
                {
                    actionCollection.Add(new ActionSeparator());
                }
                AddDynamicScopeNodeActions(actions, actionCollection);
                // The trailing separator closes the scope node block whether or not workstation
                // actions follow.
                actionCollection.Add(new ActionSeparator());
            }

            // Check if the request is for the selected workstation(s)
            if (nodeType == Obvilix.Console.SDK.ConsoleNode.Group && group.isGuid)
            {
                // Workstation actions need both a status and at least one visibility flag; with
                // flags None nothing more is added.
                if (workstationStatus != null && flags != VisibleActionFlags.None)
                {
                    // The GUID is passed as productToIncludeAllActions, so only a loadin whose
                    // product id matches it contributes to the map.
                    ProductId workstationId = new ProductId(group.guid);
                    Dictionary<ActionMenu, List<ActionInfo>> actionsMap = BuildSelectedWorkstationActionMap(currentUser, flags, workstationStatus, workstationId);
                    foreach (KeyValuePair<ActionMenu, List<ActionInfo>> kvp in actionsMap)
                    {
                        if (kvp.Key != ActionMenu.ReportAction &&
                            kvp.Key != ActionMenu.UnmanagedWorkstationAction &&
                            kvp.Value != null && kvp.Value.Count > 0)
                        {
                            // Passing true tags these with LoadinAction instead of
                            // LoadinScopeNodeAction.
                            AddDynamicScopeNodeActions(kvp.Value, actionCollection, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Overload with no group, status or flags, so only the loadins' scope node actions are
        /// added.
        /// </summary>
        public void PopulateScopeNodeActionCollection(ActionsPaneItemCollection actionCollection, Obvilix.Console.SDK.ConsoleNode nodeType, IList<ActionId> givenActions)
        {
            PopulateScopeNodeActionCollection(actionCollection, nodeType, givenActions, null, null, VisibleActionFlags.None);
        }

        /// <summary>
        /// Returns an empty string when disconnected; DoesUserHavePrivilege ignores the user in
        /// that state, so the empty name is never checked.
        /// </summary>
        private string GetCurrentUserName()
        {
            if (Connected)
            {
                return CoreClient.MembershipManagerProxy.GetLoggedInServiceUserName();
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Adds a placeholder core action under a fixed submenu path, so that submenu's group is
        /// created and appended to the top-level collection at this point in the pane order.
        /// Top-level groups take their place when first created, so later core actions sharing the
        /// path land in the group already placed here. The caller removes the placeholder
        /// afterwards. Returns true in every case; the action and group come back through the out
        /// parameters, with the group null if none exists for the path.
        /// </summary>
        private bool AddTempCoreAction(Dictionary<string, ActionGroup> groups, ActionsPaneItemCollection actionCollection, out Microsoft.ManagementConsole.Action action, out ActionGroup group)
        {
            var TempActionId = "{3EF859CB-DCDA-4DC1-852D-3B6FD91D436D}";
            Obvilix.Console.SDK.ActionId TempActionSDKId = new Obvilix.Console.SDK.ActionId(Obvilix.Console.SDK.ObvilixCoreConstants.CoreLoadinProductId, TempActionId);
            Privilege TempPrivilege = new Privilege(ObvilixCoreConstants.CoreLoadinProductId, "TempPrivilege", "Temp Privilege");

            List<ConsoleNode> list = new List<ConsoleNode>();
            ReportAttributes attributes = ReportAttributes.None;

            Obvilix.Console.SDK.ActionInfo TempActionInfo = new Obvilix.Console.SDK.ActionInfo(Obvilix.Console.SDK.ObvilixCoreConstants.CoreLoadinProductId, TempActionSDKId, "Temp", "Temp", Obvilix.Console.SDK.ActionMenu.ManagedSelectedWorkstationAction, ActionAttributes.SeparateLoadinActions, new ActionBehaviour(), list, attributes, "", TempPrivilege);
            TempActionInfo.SetSubmenuPath("Obvilix Core");

            int imageIndex;
            GetAction(TempActionInfo, EActionFlags.LoadinAction, out imageIndex, out action);
            // The menu is ManagedSelectedWorkstationAction and the product is the core, so the
            // path is the fixed submenu with no reports or product prefix.
            var path = BuildImmediateActionPath(TempActionInfo);
            this.BuildDynamicGroupPath(path, imageIndex, groups, actionCollection);
            if (groups.TryGetValue(path, out group))
            {
                AppendAction(TempActionInfo, action, group.Items);
            }

            return true;
        }

        /// <summary>
        /// Fills the pane in a fixed order: selected workstation actions, a separator, the
        /// placeholder, general workstation actions, the schedule group, configuration actions, the
        /// reports group and the remove-from-database action. Each block is gated by its
        /// VisibleActionFlags bits. The groups dictionary is shared across blocks, so actions with
        /// the same submenu path end up in one group. Every menu indexed below must be a key of the
        /// map built by BuildSelectedWorkstationActionMap.
        /// </summary>
        private void PopulateSelectedWorkstationActionCollection(ActionsPaneItemCollection actionCollection, VisibleActionFlags flags, Dictionary<ActionMenu, List<ActionInfo>> actions, ActionsPaneItemCollection parentActionsPaneItems = null)
        {
            actionCollection.Clear();

            string currentUser = GetCurrentUserName();

            Dictionary<string, ActionGroup> groups = new Dictionary<string, ActionGroup>();

            // Seeded so that report actions, whose paths start with "%reports%", nest under this
            // group. BuildDynamicGroupPath never adds a '%' group at the top level, so this group
            // is added below only when it holds at least one action.
            groups["%reports%"] = new ActionGroup(ConsoleResourceMgr.GetString("tag_wlv_ActionGenerateReportDisplayName"), ConsoleResourceMgr.GetString("tag_wlv_ActionGenerateReportDescription"), 27);

            Microsoft.ManagementConsole.Action action = null;
            ActionGroup actionGroup = null;

            // Must run before any action is placed, because the submenu path decides which group
            // each core action joins.
            SetSubMenuPathForCoreActions(actions, parentActionsPaneItems);

            // managed selected workstation actions and groups
            if (HasActionFlag(flags, VisibleActionFlags.BasicMenu))
            {
                AddDynamicActions(actions[ActionMenu.ManagedSelectedWorkstationAction], groups, actionCollection);

                // insert a separator after the selected workstation actions
                if (actions[ActionMenu.ManagedSelectedWorkstationAction].Count > 0 && parentActionsPaneItems == null)
                {
                    actionCollection.Add(new ActionSeparator());
                }

                // The placeholder goes between the two managed blocks, fixing the core submenu's
                // position before the general workstation actions are added.
                AddTempCoreAction(groups, actionCollection, out action, out actionGroup);

                AddDynamicActions(actions[ActionMenu.ManagedWorkstationAction], groups, actionCollection);
            }

            if (HasActionFlag(flags, VisibleActionFlags.ScheduledMenu))
            {
                AddScheduledActions(actions, actionCollection);
            }

            // configuration actions
            if (HasActionFlag(flags, VisibleActionFlags.ConfigurationMenu))
            {
                // until we care enough to make a control panel for WOL settings: not available on groups.
                if (HasActionFlag(flags, VisibleActionFlags.WOLEmailAction) &&
                    HasActionFlag(flags, VisibleActionFlags.ManagedActions) &&
                    !HasActionFlag(flags, VisibleActionFlags.GroupActions) &&
                    Connected &&
                    CoreClient.Configuration.Core.OSVersion.Major > 5 &&
                    CoreClient.Configuration.Core.WebConsole.Enable)
                {
                    var str = ConsoleResourceMgr.GetString("tag_wlv_ActionSendWOLEmail");
                    Microsoft.ManagementConsole.Action wolEmailAction = new Microsoft.ManagementConsole.Action(str, str, 7, new CoreConsoleActionTag("SendWOLEmail", EActionFlags.ConsoleAction));
                    actionCollection.SafeAdd(wolEmailAction);
                }

                // Passing true makes configuration actions insert a separator at each change of
                // product, in a group that already holds actions.
                AddDynamicActions(actions[ActionMenu.ConfigurationAction], groups, actionCollection, true);
                if (HasActionFlag(flags, VisibleActionFlags.AdvancedConfigurationMenu))
                {
                    AddDynamicActions(actions[ActionMenu.ManagedSingleWorkstationAdvancedConfigurationAction], groups, actionCollection, true);
                }
            }

            // remove the temporary product placeholder action
            if (action != null && actionGroup != null && actionGroup.Items.Contains(action))
            {
                actionGroup.Items.Remove(action);
                if (actionGroup.Items.Count == 0 && actionCollection.Contains(actionGroup))
                {
                    actionCollection.Remove(actionGroup);
                }
            }

            if (HasActionFlag(flags, VisibleActionFlags.ReportsMenu))
            {
                // With a parent collection, report actions and the reports group go to the parent
                // instead of this collection.
                ActionsPaneItemCollection actionPaneCollection = parentActionsPaneItems == null ? actionCollection : parentActionsPaneItems;
                // report actions
                AddDynamicActions(actions[ActionMenu.ReportAction], groups, actionPaneCollection);
                // The Report menu will be added only if at least one report action is available
                if (CountActionsInDecendents(groups["%reports%"]) > 0)
                {
                    actionPaneCollection.Add(new ActionSeparator());
                    actionPaneCollection.SafeAdd(groups["%reports%"]);
                }
            }

            if (HasActionFlag(flags, VisibleActionFlags.RemoveFromDatabaseAction))
            {
                // This separator is added even when the action itself is not, for example when
                // disconnected or when the user lacks the privilege.
                actionCollection.Add(new ActionSeparator());
                if (Connected)
                {
                    // Single throws unless the core loadin declares exactly one privilege with
                    // this name.
                    Privilege removePrivilege = CoreClient.LoadinManager.CoreLoadin.ProductPrivileges.Single(item => item.Name == "canRemoveFromDatabase");
                    if (CoreClient.DoesUserHavePrivilege(currentUser, new Privilege[] { removePrivilege }))
                    {
                        Microsoft.ManagementConsole.Action removeAction = new Microsoft.ManagementConsole.Action(ConsoleResourceMgr.GetString("tag_wlv_ActionRemoveFromDbDisplayName"), ConsoleResourceMgr.GetString("tag_wlv_ActionRemoveFromDbDescription"), 7, new CoreConsoleActionTag("RemoveFromDatabase", EActionFlags.ConsoleAction));
                        actionCollection.SafeAdd(removeAction);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the submenu path of every core action in the selected workstation menu. When nested
        /// under a parent pane, the path is the fixed core submenu; otherwise it is empty, which
        /// keeps those actions at the top level of the pane.
        /// </summary>
        private static void SetSubMenuPathForCoreActions(Dictionary<ActionMenu, List<ActionInfo>> actions, ActionsPaneItemCollection parentActionsPaneItems)
        {
            string path = string.Empty;
            if (parentActionsPaneItems != null)
            {
                //Set the Core action submenu path to "Obvilix Core"
                path = "Obvilix Core";
            }

            // All Core Actions
            foreach (ActionInfo actionNone in actions[ActionMenu.ManagedSelectedWorkstationAction].Where(actionNone => actionNone.ProductId.Equals(ObvilixCoreConstants.CoreLoadinProductId)))
            {
                actionNone.SetSubmenuPath(path);
            }
        }

        /// <summary>
        /// Collects each loadin's scope node actions, using the group overload only when a group is
        /// given. It keeps those the user may run and skips any already collected by ActionInfo
        /// equality, so an action offered twice appears once, in first-seen order.
        /// </summary>
        private List<ActionInfo> BuildScopeNodeActionList(string currentUser, Obvilix.Console.SDK.ConsoleNode nodeType, IList<ActionId> givenActions, GroupId group)
        {
            List<ActionInfo> actions = new List<ActionInfo>();

            foreach (Loadin loadin in LoadinManager.Loadins)
            {
                IList<ActionInfo> loadinActions;
                if (group == null)
                {
                    loadinActions = loadin.GetScopeNodeActions(nodeType, givenActions);
                }
                else
                {
                    loadinActions = loadin.GetScopeNodeActions(nodeType, givenActions, group);
                }
                if (loadinActions != null)
                {
                    foreach (ActionInfo action in loadinActions)
                    {
                        if (DoesUserHavePrivilege(currentUser, action.RequiredPrivileges) &&
                            !actions.Contains(action))
                        {
                            actions.Add(action);
                        }
                    }
                }
            }
            return actions;
        }

        /// <summary>
        /// Builds one list per menu for the selection. Dynamic actions come from each loadin's
        /// status-based query and pass with privilege and no duplicate. Static actions from
        /// loadin.Actions must also match the managed state and the group or single attributes.
        /// productToIncludeAllActions limits input to one loadin, and
        /// productToExcludeAllActionsExceptReport keeps only that loadin's report actions.
        /// </summary>
        private Dictionary<ActionMenu, List<ActionInfo>> BuildSelectedWorkstationActionMap(string currentUser, VisibleActionFlags flags, Obvilix.Console.SDK.Datastore.StatusDataResult workstationStatus, Obvilix.Console.Common.ProductId productToIncludeAllActions = null, Obvilix.Console.Common.ProductId productToExcludeAllActionsExceptReport = null)
        {
            // Dynamic actions are computed from the status, so requesting them without a status
            // throws.
            if (HasActionFlag(flags, VisibleActionFlags.DynamicActions) && workstationStatus == null)
            {
                throw new ArgumentException();
            }

            // Any bit of the mask counts here, unlike HasActionFlag, which needs all bits.
            bool managed = (flags & VisibleActionFlags.ManagedActions) != 0;
            bool unmanaged = (flags & VisibleActionFlags.UnmanagedActions) != 0;

            // Only these five menus exist as keys; AppendActionsList indexes by an action's own
            // menu, so an action with any other menu value throws KeyNotFoundException.
            Dictionary<ActionMenu, List<ActionInfo>> actions = new Dictionary<ActionMenu, List<ActionInfo>>
            {
                [ActionMenu.ManagedSelectedWorkstationAction] = new List<ActionInfo>(),
                [ActionMenu.ManagedWorkstationAction] = new List<ActionInfo>(),
                [ActionMenu.ConfigurationAction] = new List<ActionInfo>(),
                [ActionMenu.ManagedSingleWorkstationAdvancedConfigurationAction] = new List<ActionInfo>(),
                [ActionMenu.ReportAction] = new List<ActionInfo>()
            };

            // critera delegate
            AppendActionRuleDelegate AppendActionRule = delegate (ActionInfo action, List<ActionInfo> target)
            {
                // Rule for dynamic actions: the user holds the required privileges and the action
                // is not already in the target list.
                return (DoesUserHavePrivilege(currentUser, action.RequiredPrivileges) &&
                !target.Contains(action));
            };

            // Static actions of this product id get a separate attribute test further down when
            // its loadin reports version 4.0.
            ProductId powerSaveProductId = new ProductId("{93b64489-596e-4822-9c53-c072becb3085}");
            Loadin powerSaveLoadin = LoadinManager.FindLoadin(powerSaveProductId);

            ActionAttributes desiredPowerSaveAttributes = ActionAttributes.None;
            bool multiServerReportsActions = HasActionFlag(flags, VisibleActionFlags.MultiServerReportActions);
            // The group attribute applies when GroupActions or multi-server reports are requested,
            // or when the status holds more than one workstation; otherwise the single attribute
            // applies. For example, two rows in workstationStatus.Data give WorkstationGroup, and
            // desiredAttributes becomes WorkstationGroup | ShowAlways.
            desiredPowerSaveAttributes |= (HasActionFlag(flags, VisibleActionFlags.GroupActions) ||
                                           multiServerReportsActions || workstationStatus.Data.Count > 1) ? ActionAttributes.WorkstationGroup : ActionAttributes.WorkstationSelectedSingle;
            ActionAttributes desiredAttributes = desiredPowerSaveAttributes | ActionAttributes.ShowAlways;
            // Scratch copies the static rule uses to restore the captured desired attributes after
            // each call.
            ActionAttributes previousPowerSaveAttributes = ActionAttributes.None;
            ActionAttributes previousAttributes = ActionAttributes.None;

            // A static action must share at least one of these bits to pass.
            ActionAttributes desiredManagedAttributes = ActionAttributes.None;
            desiredManagedAttributes |= managed ? ActionAttributes.WorkstationManaged : ActionAttributes.None;
            desiredManagedAttributes |= unmanaged ? ActionAttributes.WorkstationUnmanaged : ActionAttributes.None;

            // critera delegate for the static actions of a loadin
            AppendActionRuleDelegate AppendSingleActionRule = delegate (ActionInfo action, List<ActionInfo> target)
            {
                // Base test: in multi-server mode it drops actions marked
                // MultipleSingleServerAction. It never accepts a static action for the selected
                // workstation menu, and it needs a shared managed or unmanaged bit, the privileges
                // and no duplicate.
                bool result = !(multiServerReportsActions && (action.ReportAttributes & ReportAttributes.MultipleSingleServerAction) == ReportAttributes.MultipleSingleServerAction)
                            && action.ActionMenu != ActionMenu.ManagedSelectedWorkstationAction
                            && ((action.Attributes & desiredManagedAttributes) > ActionAttributes.None)
                            && DoesUserHavePrivilege(currentUser, action.RequiredPrivileges)
                            && !target.Contains(action);

                var noneSelectedOption = false;
                // An action qualifies only when it carries every bit of
                // NonSelectionValidAction_MMC.
                if ((action.Attributes & ObvilixCoreConstants.NonSelectionValidAction_MMC) == ObvilixCoreConstants.NonSelectionValidAction_MMC)
                {
                    noneSelectedOption = true;
                }

                // Such actions pass only in multi-server mode or with exactly two status rows.
                // With three rows, for example, onlySelectedOption is false and the action is
                // rejected; other actions are unaffected.
                var onlySelectedOption = multiServerReportsActions || !noneSelectedOption || workstationStatus.Data.Count == 2;

                // The delegate writes to the captured outer variables, so they are saved here and
                // restored before returning; otherwise one action's change would apply to every
                // later action.
                previousAttributes = desiredAttributes;
                previousPowerSaveAttributes = desiredPowerSaveAttributes;

                // Allow unfreeze to work if there is only one workstation selected
                // Problem with alter menu capability checking for multiple selected unfreeze 
                if (noneSelectedOption)
                {
                    // For these actions the test requires NonSelectionValidAction_MMC instead of
                    // WorkstationGroup. For example, WorkstationGroup | ShowAlways becomes
                    // ShowAlways | NonSelectionValidAction_MMC.
                    desiredAttributes &= ~ActionAttributes.WorkstationGroup;
                    desiredPowerSaveAttributes &= ~ActionAttributes.WorkstationGroup;
                    desiredAttributes |= ObvilixCoreConstants.NonSelectionValidAction_MMC;
                    desiredPowerSaveAttributes |= ObvilixCoreConstants.NonSelectionValidAction_MMC;
                }

                // Fix to let Set thawed work on one WS selected from multiple WS selected
                if (action.ActionId.ProductId == powerSaveProductId && powerSaveLoadin.ProductInfo.Version.Major == 4 && powerSaveLoadin.ProductInfo.Version.Minor == 0)
                {
                    result = result && onlySelectedOption && (action.Attributes & desiredPowerSaveAttributes) == desiredPowerSaveAttributes;
                }
                else
                {
                    result = result && onlySelectedOption && (action.Attributes & desiredAttributes) == desiredAttributes;
                }

                desiredAttributes = previousAttributes;
                desiredPowerSaveAttributes = previousPowerSaveAttributes;

                return result;
            };

            // The excluded product gives only report actions, dynamic ones through the dynamic
            // rule and static ones through the static rule. Any other loadin gives everything when
            // no include filter is set or its id matches.
            foreach (Loadin loadin in LoadinManager.Loadins)
            {
                if (productToExcludeAllActionsExceptReport != null && productToExcludeAllActionsExceptReport.Equals(loadin.ProductInfo.ProductId))
                {
                    if (HasActionFlag(flags, VisibleActionFlags.DynamicActions))
                    {
                        IList<ActionInfo> dynamicActions = loadin.GetSelectedWorkstationActions(workstationStatus, managed, unmanaged);
                        if (dynamicActions != null && dynamicActions.Count > 0)
                        {
                            IEnumerable<Obvilix.Console.SDK.ActionInfo> dynamicReportActions = dynamicActions.Where(a => a.ActionMenu == ActionMenu.ReportAction);
                            if (dynamicReportActions != null && dynamicReportActions.Count() > 0)
                            {
                                AppendActionsList(dynamicReportActions.ToList(), actions, AppendActionRule);
                            }
                        }
                    }
                    if (HasActionFlag(flags, VisibleActionFlags.StaticActions))
                    {
                        IEnumerable<Obvilix.Console.SDK.ActionInfo> staticReportActions = loadin.Actions.Where(a => a.ActionMenu == ActionMenu.ReportAction);
                        if (staticReportActions != null && staticReportActions.Count() > 0)
                        {
                            AppendActionsList(staticReportActions.ToList(), actions, AppendSingleActionRule);
                        }
                    }
                }
                else if (productToIncludeAllActions == null || productToIncludeAllActions.Equals(loadin.ProductInfo.ProductId))
                {
                    if (HasActionFlag(flags, VisibleActionFlags.DynamicActions))
                    {
                        IList<ActionInfo> dynamicActionsList = loadin.GetSelectedWorkstationActions(workstationStatus, managed, unmanaged);

                        // For the core loadin in a group actions menu, the get-status and
                        // remote-connect actions are removed from the dynamic list, each only when
                        // exactly one is present; Remove changes the list the loadin returned.
                        if (loadin.ProductInfo.ProductId.Equals(ObvilixCoreConstants.CoreLoadinProductId) && dynamicActionsList != null)
                        {
                            var getStatusActions = dynamicActionsList.Where(cuurActioninfo => cuurActioninfo.ActionId == CoreLoadinConstants.getStatusActionId);

                            if (HasActionFlag(flags, VisibleActionFlags.GroupActionsMenu) && getStatusActions.Count() == 1)
                            {
                                // The query is lazy; First() evaluates it before Remove changes
                                // the list.
                                dynamicActionsList.Remove(getStatusActions.First());
                            }

                            var remoteActions = dynamicActionsList.Where(cuurActioninfo => cuurActioninfo.ActionId == CoreLoadinConstants.remoteConnectActionId);

                            if (HasActionFlag(flags, VisibleActionFlags.GroupActionsMenu) && remoteActions.Count() == 1)
                            {
                                dynamicActionsList.Remove(remoteActions.First());
                            }
                        }

                        AppendActionsList(dynamicActionsList, actions, AppendActionRule);
                    }
                    if (HasActionFlag(flags, VisibleActionFlags.StaticActions))
                    {
                        AppendActionsList(loadin.Actions, actions, AppendSingleActionRule);
                    }
                }

            }
            return actions;
        }

        /// <summary>
        /// When disconnected there is no check at all, so every action passes whatever the user
        /// name.
        /// </summary>
        private bool DoesUserHavePrivilege(string user, List<Privilege> privileges)
        {
            return (!Connected || CoreClient.DoesUserHavePrivilege(user, privileges));
        }

        /// <summary>
        /// Puts each accepted action into the list for its own ActionMenu; a null source adds
        /// nothing. The rule receives the target list so it can reject duplicates.
        /// </summary>
        private void AppendActionsList(ICollection<ActionInfo> source, Dictionary<ActionMenu, List<ActionInfo>> target, AppendActionRuleDelegate addActionRule)
        {
            if (source != null)
            {
                foreach (ActionInfo action in source)
                {
                    List<ActionInfo> targetActionList = target[action.ActionMenu];
                    if (addActionRule(action, targetActionList))
                    {
                        targetActionList.Add(action);
                    }
                }
            }
        }

        /// <summary>
        /// True only when every bit of flag is set, so a composite flag passes only when all of its
        /// bits are present, and None always passes.
        /// </summary>
        private bool HasActionFlag(VisibleActionFlags flags, VisibleActionFlags flag)
        {
            return (flags & flag) == flag;
        }

        /// <summary>
        /// The image index is looked up on every call, but each Action is created once per
        /// ActionInfo and cached, so flags given on later calls have no effect. Checked, bulleted
        /// and enabled are refreshed from the ActionInfo every time. Report actions also get
        /// ReportAction at creation, so LoadinAction becomes LoadinAction | ReportAction.
        /// </summary>
        private void GetAction(Obvilix.Console.SDK.ActionInfo actionInfo, EActionFlags flags, out int imageIndex, out Microsoft.ManagementConsole.Action action)
        {
            imageIndex = m_getImageIndexCallback(actionInfo.NormalizedIconTag);
            // cache here
            if (!DynamicActions.TryGetValue(actionInfo, out action))
            {
                // Give report actions Core Report privilges
                if (actionInfo.ActionMenu == ActionMenu.ReportAction)
                {
                    flags |= EActionFlags.ReportAction;
                }

                action = new Microsoft.ManagementConsole.Action(actionInfo.DisplayName, actionInfo.Description, imageIndex, new CoreConsoleActionTag(actionInfo, flags));
                DynamicActions[actionInfo] = action;
            }
            action.Checked = actionInfo.Checked;
            action.Bulleted = actionInfo.Bulleted;
            action.Enabled = actionInfo.Enabled;
        }

        /// <summary>
        /// Ensures the groups on the path exist, then appends the action to the innermost group; an
        /// empty path has no group, so the action goes straight into the pane collection.
        /// </summary>
        private void AddActionToGroup(Obvilix.Console.SDK.ActionInfo actionInfo, Microsoft.ManagementConsole.Action action, string path, int imageIndex, Dictionary<string, ActionGroup> groups, ActionsPaneItemCollection actionsPaneItems)
        {
            BuildDynamicGroupPath(path, imageIndex, groups, actionsPaneItems);
            ActionGroup agroup;
            if (groups.TryGetValue(path, out agroup))
            {
                AppendAction(actionInfo, action, agroup.Items);
            }
            else
            {
                AppendAction(actionInfo, action, actionsPaneItems);
            }
        }

        /// <summary>
        /// The distinct product count decides, through UseLoadinProductSubmenus, whether actions
        /// get per-product submenus.
        /// </summary>
        private void AddDynamicScopeNodeActions(List<Obvilix.Console.SDK.ActionInfo> actions, ActionsPaneItemCollection actionsPaneItems, bool bIsNotAScopeNodeAction = false)
        {
            Dictionary<string, ActionGroup> groups = new Dictionary<string, ActionGroup>();
            HashSet<ProductId> products = new HashSet<ProductId>();
            // The predicate adds each product id the first time it is seen and counts only that
            // hit, so ids A, A, B give 2.
            int loadinCount = actions.Count(info => !products.Contains(info.ProductId) && products.Add(info.ProductId));

            Microsoft.ManagementConsole.Action action;
            int imageIndex;
            // Scope node actions are tagged LoadinScopeNodeAction; workstation actions shown on a
            // scope node use LoadinAction.
            EActionFlags extraEActionFlags = EActionFlags.LoadinScopeNodeAction;
            if (bIsNotAScopeNodeAction)
            {
                extraEActionFlags = EActionFlags.LoadinAction;
            }
            foreach (Obvilix.Console.SDK.ActionInfo iaction in actions)
            {
                GetAction(iaction, extraEActionFlags, out imageIndex, out action);
                String path = BuildBaseActionPath(iaction, loadinCount);
                AddActionToGroup(iaction, action, path, imageIndex, groups, actionsPaneItems);
            }
        }

        /// <summary>
        /// Places actions carrying SeparateLoadinActions into their submenu group, creating groups
        /// as needed, or into the pane itself when the path is empty. prevAction is the previous
        /// action in the list, not in the group, so the separators follow list order.
        /// </summary>
        private void AddDynamicActions(List<Obvilix.Console.SDK.ActionInfo> actions, Dictionary<string, ActionGroup> groups, ActionsPaneItemCollection actionsPaneItems, bool bAreConfigureActions = false)
        {
            Microsoft.ManagementConsole.Action action;
            Obvilix.Console.SDK.ActionInfo prevAction = null;

            foreach (Obvilix.Console.SDK.ActionInfo iaction in actions)
            {
                int imageIndex;
                GetAction(iaction, EActionFlags.LoadinAction, out imageIndex, out action);

                if ((iaction.Attributes & ActionAttributes.SeparateLoadinActions) == ActionAttributes.SeparateLoadinActions)
                {
                    ActionGroup agroup;
                    String path = BuildImmediateActionPath(iaction);
                    BuildDynamicGroupPath(path, imageIndex, groups, actionsPaneItems);
                    if (groups.TryGetValue(path, out agroup))
                    {
                        // Without per-product submenus, several products share a group, so a
                        // separator marks each change of product.
                        if (!ConsoleConfig.UseLoadinProductSubmenus(LoadinManager.Loadins.Count) && prevAction != null && prevAction.ProductId != iaction.ProductId)
                        {
                            agroup.Items.Add(new ActionSeparator());
                        }

                        // Configuration blocks add a separator at the first action and at each
                        // product change, but only when the group already holds an action. For
                        // example, products A, A, B into a non-empty group put a separator before
                        // the first A and one before B. With the rule above, B can get two.
                        if (bAreConfigureActions)
                        {
                            if (prevAction == null || prevAction.ProductId != iaction.ProductId)
                            {
                                if (CountActionsInDecendents(agroup) > 0)
                                {
                                    agroup.Items.Add(new ActionSeparator());
                                }
                            }
                        }

                        AppendAction(iaction, action, agroup.Items);
                    }
                    else
                    {
                        AppendAction(iaction, action, actionsPaneItems);
                    }
                }
                prevAction = iaction;
            }
        }

        /// <summary>
        /// The Schedule menu: the selected workstations' actions again, each run as a scheduled
        /// task.
        /// </summary>
        private void AddScheduledActions(Dictionary<ActionMenu, List<ActionInfo>> actions, ActionsPaneItemCollection actionCollection)
        {
            ActionGroup scheduleGroup = new ActionGroup(ConsoleResourceMgr.GetString("tag_wlv_ActionScheduleDisplayName"), ConsoleResourceMgr.GetString("tag_wlv_ActionScheduleDescription"), (int)ConsoleImage.scheduleAction);
            foreach (ActionInfo info in actions[ActionMenu.ManagedSelectedWorkstationAction].Concat(actions[ActionMenu.ManagedWorkstationAction]))
            {
                // These Action objects are built fresh on every call rather than taken from the
                // cache, because their tag carries ScheduledAction.
                scheduleGroup.Items.SafeAdd(new Microsoft.ManagementConsole.Action(info.DisplayName, info.Description, m_getImageIndexCallback(info.NormalizedIconTag), new CoreConsoleActionTag(info, EActionFlags.ScheduledAction)));
            }
            // The schedule group is added only when it received at least one action.
            if (scheduleGroup.Items.Count > 0)
            {
                actionCollection.SafeAdd(scheduleGroup);
            }
        }

        /// <summary>
        /// BeginGroup puts a separator before the action and EndGroup puts one after it; both can
        /// apply to one action.
        /// </summary>
        private void AppendAction(Obvilix.Console.SDK.ActionInfo info, Microsoft.ManagementConsole.Action action, ActionsPaneItemCollection collection)
        {
            if ((info.Attributes & ActionAttributes.BeginGroup) == ActionAttributes.BeginGroup)
            {
                collection.Add(new ActionSeparator());
            }

            collection.SafeAdd(action);

            if ((info.Attributes & ActionAttributes.EndGroup) == ActionAttributes.EndGroup)
            {
                collection.Add(new ActionSeparator());
            }
        }

        /// <summary>
        /// For example, ("Tools", "Reports") gives "Reports/Tools", and ("", "Reports") gives
        /// "Reports".
        /// </summary>
        private string PrependPathIfNotEmpty(string original, string prefix)
        {
            if (string.IsNullOrEmpty(original))
            {
                return prefix;
            }
            else
            {
                return prefix + "/" + original;
            }
        }

        /// <summary>
        /// Starts from the action's own submenu path. When product submenus are used for
        /// loadinCount and the action is not from the core, it prefixes the loadin's display name,
        /// so "Tools" from a loadin shown as "Backup" becomes "Backup/Tools". Core actions keep
        /// their own path.
        /// </summary>
        private string BuildBaseActionPath(Obvilix.Console.SDK.ActionInfo actionInfo, int loadinCount)
        {
            String path = actionInfo.SubmenuPath;
            if (ConsoleConfig.UseLoadinProductSubmenus(loadinCount) && actionInfo.ActionId.ProductId != LoadinManager.CoreLoadin.ProductInfo.ProductId)
            {
                path = PrependPathIfNotEmpty(path, LoadinManager.FindLoadin(actionInfo.ProductId).ProductInfo.DisplayName);
            }
            return path;
        }

        /// <summary>
        /// Uses the total loadin count and adds the "%reports%" root for report actions, so
        /// "Backup/Tools" becomes "%reports%/Backup/Tools".
        /// </summary>
        private string BuildImmediateActionPath(Obvilix.Console.SDK.ActionInfo actionInfo)
        {
            String path = BuildBaseActionPath(actionInfo, LoadinManager.Loadins.Count);
            if (actionInfo.ActionMenu == ActionMenu.ReportAction)
            {
                path = PrependPathIfNotEmpty(path, "%reports%");
            }
            return path;
        }

        /// <summary>
        /// Creates every missing group along a slash-separated path, keyed by its full prefix and
        /// nested under the previous one; new groups take the given image index. Only the first
        /// segment goes into the pane collection, and not when it starts with '%'. For example,
        /// "%reports%/Backup/Tools" reuses the seeded "%reports%" group, creates "%reports%/Backup"
        /// inside it and "%reports%/Backup/Tools" inside that. An empty or already known path does
        /// nothing.
        /// </summary>
        private void BuildDynamicGroupPath(string path, int imageIndex, Dictionary<string, ActionGroup> groups, ActionsPaneItemCollection actionsPaneItems)
        {
            if (!string.IsNullOrEmpty(path) && !groups.ContainsKey(path))
            {
                ActionGroup agroup = null;
                ActionGroup parent = null;

                String totalpath = string.Empty;
                string[] subnames = path.Split('/');
                for (int pathIndex = 0; pathIndex < subnames.Length; pathIndex++)
                {
                    if (pathIndex == 0)
                    {
                        totalpath = subnames[pathIndex];
                    }
                    else
                    {
                        // agroup still holds the previous segment's group, found or created in the
                        // prior pass.
                        parent = agroup;
                        totalpath = totalpath + "/" + subnames[pathIndex];
                    }

                    // check to see if the group is already known
                    if (!groups.TryGetValue(totalpath, out agroup))
                    {
                        agroup = new ActionGroup(subnames[pathIndex], string.Empty, imageIndex, parent);
                        groups[totalpath] = agroup;
                        if (parent != null)
                        {
                            parent.Items.SafeAdd(groups[totalpath]);
                        }
                    }

                    // This also adds an existing first-level group that this pane collection does
                    // not yet hold, when a new deeper path passes through it.
                    if (pathIndex == 0 && !actionsPaneItems.Contains(agroup) && totalpath[0] != '%')
                    {
                        actionsPaneItems.SafeAdd(agroup);
                    }
                }
            }
        }

        /// <summary>
        /// Counts Action leaves at any depth; separators and empty groups count zero, so a group
        /// holding only separators reads as empty.
        /// </summary>
        private int CountActionsInDecendents(ActionGroup ActionsGroup)
        {
            int numberOfActions = 0;
            if (ActionsGroup.Items != null && ActionsGroup.Items.Count > 0)
            {
                foreach (ActionsPaneItem actionOrAGroup in ActionsGroup.Items)
                {
                    if (actionOrAGroup is Microsoft.ManagementConsole.Action)
                    {
                        numberOfActions++;
                    }
                    else if (actionOrAGroup is ActionGroup)
                    {
                        numberOfActions += CountActionsInDecendents(actionOrAGroup as ActionGroup);
                    }
                }
            }
            return numberOfActions;
        }

        /// <summary>
        /// Writes the pane tree to the tracer, indenting by three more spaces for each group level.
        /// </summary>
        public void PrintCollection(Tracing tracer, ActionsPaneItemCollection collection)
        {
            tracer.Trace("Collection:");
            PrintCollection(tracer, collection, 3);
        }

        private void PrintCollection(Tracing tracer, ActionsPaneItemCollection collection, int indent)
        {
            string indentStr = string.Empty;
            for (int index = 0; index < indent; index++)
            {
                indentStr = indentStr + " ";
            }
            foreach (ActionsPaneItem item in collection)
            {
                if (item is ActionGroup)
                {
                    ActionGroup ag = (ActionGroup)item;
                    tracer.Trace(string.Format("{0} Group: {1}", indentStr, ag.DisplayName));
                    PrintCollection(tracer, ag.Items, indent + 3);
                }
                else if (item is Microsoft.ManagementConsole.Action)
                {
                    Microsoft.ManagementConsole.Action a = (Microsoft.ManagementConsole.Action)item;
                    tracer.Trace(string.Format("{0} Action: {1}", indentStr, a.DisplayName));
                }
                else if (item is ActionSeparator)
                {
                    // Separators are written without indentation.
                    tracer.Trace("Seperator");
                }
            }
        }

        /// <summary>
        /// Walks the tree depth-first and hooks the three change events of each loadin action's
        /// ActionInfo. It records each hooked ActionInfo and keeps this collection as the root the
        /// handlers search. Handlers are added, not replaced, so calling this twice without
        /// UnsubscribeActionInfoEvents in between attaches each handler twice.
        /// </summary>
        public void SubscribeActionInfoEvents(ActionsPaneItemCollection actionCollection)
        {
            foreach (ActionsPaneItem item in actionCollection)
            {
                if (item is Microsoft.ManagementConsole.Action)
                {
                    Microsoft.ManagementConsole.Action action = (Microsoft.ManagementConsole.Action)item;

                    if (action.Tag is CoreConsoleActionTag && ((CoreConsoleActionTag)action.Tag).IsLoadinAction)
                    {
                        CoreConsoleActionTag actionTag = ((CoreConsoleActionTag)action.Tag);
                        actionTag.ActionInfo.OnEnableChanged += ActionEnabledHandler;
                        actionTag.ActionInfo.OnBulletedChanged += ActionBulletedHandler;
                        actionTag.ActionInfo.OnCheckedChanged += ActionCheckedHandler;
                        ActionSubscriptions[actionTag.ActionInfo] = action;
                    }
                }
                else if (item is ActionGroup)
                {
                    // recurse into the group action
                    ActionGroup ag = (ActionGroup)item;
                    SubscribeActionInfoEvents(ag.Items);
                }
            }
            ActionsPane = actionCollection;
        }

        /// <summary>
        /// Detaches the handlers from every recorded ActionInfo and forgets them; ActionsPane keeps
        /// its last root.
        /// </summary>
        public void UnsubscribeActionInfoEvents()
        {
            foreach (KeyValuePair<ActionInfo, Microsoft.ManagementConsole.Action> kvp in ActionSubscriptions)
            {
                kvp.Key.OnBulletedChanged -= ActionBulletedHandler;
                kvp.Key.OnCheckedChanged -= ActionCheckedHandler;
                kvp.Key.OnEnableChanged -= ActionEnabledHandler;
            }
            ActionSubscriptions.Clear();
        }

        /// <summary>
        /// Depth-first search by ActionInfo equality among loadin actions, entering each group
        /// before later siblings. On success, parent is the collection that directly holds the
        /// match, which the bulleted handler uses to find siblings.
        /// </summary>
        private bool FindAction(ActionInfo info, ActionsPaneItemCollection actionCollection, out Microsoft.ManagementConsole.Action action, out ActionsPaneItemCollection parent)
        {
            parent = actionCollection;
            foreach (ActionsPaneItem item in actionCollection)
            {
                if (item is ActionGroup)
                {
                    ActionGroup ag = (ActionGroup)item;
                    if (FindAction(info, ag.Items, out action, out parent))
                    {
                        return true;
                    }
                }
                else if (item is Microsoft.ManagementConsole.Action)
                {
                    action = (Microsoft.ManagementConsole.Action)item;
                    if (action.Tag is CoreConsoleActionTag && ((CoreConsoleActionTag)action.Tag).IsLoadinAction && ((CoreConsoleActionTag)action.Tag).ActionInfo.Equals(info))
                    {
                        parent = actionCollection;
                        return true;
                    }
                }
            }
            action = null;
            return false;
        }

        /// <summary>
        /// Copies the new enabled state onto the matching pane action; nothing happens when the
        /// action is not in the current pane.
        /// </summary>
        private void ActionEnabledHandler(ActionInfo actionInfo)
        {
            Microsoft.ManagementConsole.Action action;
            ActionsPaneItemCollection parent;
            if (FindAction(actionInfo, ActionsPane, out action, out parent))
            {
                action.Enabled = actionInfo.Enabled;
            }
        }

        /// <summary>
        /// Bullets act like a radio choice within one collection. When an action becomes bulleted,
        /// every other loadin action in the same collection is unbulleted on both its ActionInfo
        /// and its pane action. A cleared bullet is not copied to the pane here.
        /// </summary>
        private void ActionBulletedHandler(ActionInfo actionInfo)
        {
            Microsoft.ManagementConsole.Action action;
            ActionsPaneItemCollection parent;
            if (FindAction(actionInfo, ActionsPane, out action, out parent) && actionInfo.Bulleted)
            {
                // reset the other actions
                foreach (ActionsPaneItem apitem in parent)
                {
                    if (apitem is Microsoft.ManagementConsole.Action && apitem != action)
                    {
                        Microsoft.ManagementConsole.Action siblingAction = (Microsoft.ManagementConsole.Action)apitem;
                        if (siblingAction.Tag is CoreConsoleActionTag && ((CoreConsoleActionTag)siblingAction.Tag).IsLoadinAction)
                        {
                            ((CoreConsoleActionTag)siblingAction.Tag).ActionInfo.Bulleted = false;
                            siblingAction.Bulleted = false;
                        }
                    }
                }
                action.Bulleted = actionInfo.Bulleted;
            }
        }

        /// <summary>
        /// Copies the new checked state onto the matching pane action; nothing happens when the
        /// action is not in the current pane.
        /// </summary>
        private void ActionCheckedHandler(ActionInfo actionInfo)
        {
            Microsoft.ManagementConsole.Action action;
            ActionsPaneItemCollection parent;
            if (FindAction(actionInfo, ActionsPane, out action, out parent))
            {
                action.Checked = actionInfo.Checked;
            }
        }

        /// <summary>
        /// Acceptance test used by AppendActionsList; it receives the menu's current list so it can
        /// reject duplicates.
        /// </summary>
        private delegate bool AppendActionRuleDelegate(Obvilix.Console.SDK.ActionInfo action, List<Obvilix.Console.SDK.ActionInfo> target);
    }
}
