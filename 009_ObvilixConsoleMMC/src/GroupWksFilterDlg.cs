/*
 * Lets the user choose which public rules make up a workstation group's filter and add, edit or
 * delete rules, working on a clone of the node's filter. The constructor clones the filter,
 * subscribes OnRuleEvent to the GroupsManager's rule events, and fills the checkbox list with
 * every public rule, checking those in the clone. Button handlers and checkbox changes alter only
 * FilterCopy and the three pending lists, which the caller reads through ResultFilter, NewRules,
 * DeletedRules and RulesToUpdate once the dialog closes. Rule events from the server keep the list
 * items, LockedRules and the pending lists in step while the dialog is open.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Obvilix.Console.SDK.Groups;
using Microsoft.ManagementConsole;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using System.Linq;

namespace Obvilix.Console.MMC
{
    internal partial class GroupWksFilterDlg : CoreForm
    {
        /// <summary>
        /// Rules created in this dialog. Deleting one of these only drops it from here, so it is
        /// never recorded as deleted.
        /// </summary>
        private List<PublicRule> m_rulesToAdd = new List<PublicRule>();
        /// <summary>
        /// Rules that existed before this dialog and that the user chose to remove.
        /// </summary>
        private List<PublicRule> m_rulesToDelete = new List<PublicRule>();
        /// <summary>
        /// Rules replaced through the edit dialog; each rule Id is added at most once.
        /// </summary>
        private List<PublicRule> m_rulesToUpdate = new List<PublicRule>();
        private List<string> m_grpNamesList = new List<string>();
        /// <summary>
        /// Group whose filter is being edited; its CoreClient, ServerNode and RootNode supply the
        /// services, snap-in and sibling groups used below.
        /// </summary>
        private UserGroupNode m_nodeUnderEdit;
        /// <summary>
        /// Set after an edit puts a new list item in place, so the following unlock event does not
        /// overwrite that item's text; the unlock handler clears it again.
        /// </summary>
        private bool m_bRuleNameChanged;
        /// <summary>
        /// Worked out once in the constructor from the privilege and the active state, and then
        /// read by the selection and checkbox handlers.
        /// </summary>
        private bool m_bAllowUserToModifyGroup = false;
        /// 
        /// The dialog lists all the available rules, picking out according to 
        /// the parameter filter.
        /// 
        public GroupWksFilterDlg(UserGroupNode nodeUnderEdit)
        {
            // The controls must exist before the title, label and list are filled in below.
            InitializeComponent();
            Tracer = new Tracing(
                "CoreConsole",
                "GroupFilterDlg");

            m_nodeUnderEdit = nodeUnderEdit;
            // Cloning keeps the node's own filter unchanged; only ResultFilter carries the user's
            // choices out of the dialog.
            FilterCopy = (nodeUnderEdit.Filter).Clone ();

            Text = string.Format(ConsoleResourceMgr.GetString("tag_gwfd_DialogTitleFormatString"),
               m_nodeUnderEdit.DisplayName);
            m_TextLabel.Text = string.Format(ConsoleResourceMgr.GetString("tag_gwfd_DialogIntroFormatString"),
                m_nodeUnderEdit.DisplayName);

            LockedRules = new List<PublicRule>();
            GroupsManager = nodeUnderEdit.CoreClient.GroupsManagerReal;
            // Combines the flags so that one subscription delivers assign, rename, lock, change
            // and delete events to OnRuleEvent.
            EWorkstationGroupsEvents allEvents = EWorkstationGroupsEvents.RuleAssignedEvents;
            allEvents |= EWorkstationGroupsEvents.RuleRenamedEvents;
            allEvents |= EWorkstationGroupsEvents.RuleLockedEvents;
            allEvents |= EWorkstationGroupsEvents.RuleChangedEvents;
            allEvents |= EWorkstationGroupsEvents.RuleDeletedEvents;

            GroupsManager.SubscribeRuleEvents(allEvents, OnRuleEvent);

            //
            // Populate the rule listview from the group's filter.
            //
            RuleIdCollection ruleCol =
               GroupsManager.GetAllPublicRules();   

            foreach (RuleId id in ruleCol)
            {
                PublicRule rule = GroupsManager.GetPublicRule(id);
                // A rule with no name that asks for a generated one takes its description as its
                // name. That name is written back under a short lock; if no lock is obtained, or
                // the lock or update throws, the name stays only on this local rule object.
                if (rule.Name.Length == 0 && rule.GenerateName)
                {
                    rule.Name = rule.GetDescription(Tracer, m_nodeUnderEdit.ServerNode);
                    LockId lockId = null;
                    try
                    {
                        lockId = GroupsManager.Lock(rule.Id);
                        if (lockId != null)
                        {
                            GroupsManager.UpdatePublicRule(lockId, rule);
                        }
                    }
                    catch (Exception) { }
                    finally
                    {
                        if (lockId != null)
                        {
                            // Released only when a lock was obtained, whether or not the update
                            // succeeded.
                            GroupsManager.Unlock(lockId, rule.Id); 
                        }
                    }
                }

                // Rules already locked when the dialog opens are listed read-only, and the
                // selection handler disables Edit and Delete for them.
                if (GroupsManager.IsLocked(rule.Id))
                {
                    LockedRules.Add(rule);
                }
                ListViewItem item = AddRule(rule);

                if (GroupsManager.IsLocked(rule.Id))
                {
                    item.Text += ConsoleResourceMgr.GetString("tag_ugn_Readonly");
                }
                                   
                // Setting Checked raises ItemCheck, but OnItemCheck finds that the copy already
                // matches, so the filter does not change.
                item.Checked = FilterCopy.ContainsRule(rule);                   
            }                       
            string loggedInUserName = nodeUnderEdit.CoreClient.MembershipManagerProxy.GetLoggedInServiceUserName();
            var isLoggedInUserActive = nodeUnderEdit.CoreClient.MembershipManagerProxy.IsActive(loggedInUserName);
            bool hasCanModifyGroupPrivilege= false;
            // SingleOrDefault gives null when no privilege has this name, which leaves the user
            // without modify rights, and it throws if more than one has it.
            var canModifyGroupPrivilege = nodeUnderEdit.CoreClient.LoadinManager.CoreLoadin.ProductPrivileges.SingleOrDefault(i => i.Name == "canModifyGroup");
            if (canModifyGroupPrivilege != null)
            {
                hasCanModifyGroupPrivilege = nodeUnderEdit.CoreClient.DoesUserHavePrivilege(loggedInUserName, canModifyGroupPrivilege);
            }

            // The user needs both the privilege and an active account; this flag also decides
            // whether checkbox clicks are accepted.
            m_bAllowUserToModifyGroup = hasCanModifyGroupPrivilege && isLoggedInUserActive;
            m_btnAddRule.Enabled = m_bAllowUserToModifyGroup;
            m_btnDeleteRule.Enabled = m_bAllowUserToModifyGroup;
            m_btnEditRule.Enabled = m_bAllowUserToModifyGroup;

        }
        //
        // Indicates changes since OK button pressed.
        //
        public List<PublicRule> DeletedRules
        {
            // Read by the caller after the dialog closes. Only rules that existed before the
            // dialog opened end up here.
            get { return m_rulesToDelete; }
        }

        public List<PublicRule> NewRules
        {
            // Rules created here and still present when the dialog closed.
            get { return m_rulesToAdd; }
        }

        public List<PublicRule> RulesToUpdate
        {
            // Replacement rule objects from the edit dialog, kept current by change events.
            get { return m_rulesToUpdate; }
        }

        public WorkstationFilter ResultFilter
        {
            // The cloned filter with every checkbox, add and delete applied; the node's filter is
            // untouched until the caller applies this.
            get { return FilterCopy; }
        }

        private GroupsManager GroupsManager { get; set; }

        protected Tracing Tracer { get; set; }
        
        private List<PublicRule> LockedRules { get; set; }

        private PublicRule EditedRule { get; set; }

        /// <summary>
        /// Tracks the list checkboxes: the check handler, add and delete all keep it matching the
        /// checked items.
        /// </summary>
        private WorkstationFilter FilterCopy { get; set; }

        private void m_btnAddRule_Click(object sender, EventArgs e)
        {
            // Rights are checked again with the server on each click. If the check fails, the user
            // sees the error and then the whole dialog closes.
            if (CheckUserHasSufficientRightsAndDisplayErrorIfNot() == false)
            {
               Close();
               return;  
            }

            // A null rule asks the definition dialog to create a new one.
            RuleDefDlg dlg = new RuleDefDlg(null, m_nodeUnderEdit.ServerNode, this);
            if (DialogResult.OK == dlg.ShowDialog())
            {
                PublicRule newRule = dlg.GetRule();
                ListViewItem item = AddRule(newRule);

                m_rulesToAdd.Add(newRule);
                // The new rule is added to the copy before it is checked, so the ItemCheck raised
                // by the next line changes nothing.
                FilterCopy.AddRule(newRule);
                item.Checked = true;
                item.Selected = true;
            }
        }

        private void m_btnEditRule_Click(object sender, System.EventArgs e)
        {
            if (CheckUserHasSufficientRightsAndDisplayErrorIfNot() == false)
            {
               Close();
               return;  
            }

            if (m_RulesListview.SelectedIndices.Count > 0)
            {
                m_bRuleNameChanged = false;
                int iPosition = m_RulesListview.SelectedIndices[0];
                PublicRule selectedRule = GetRule(iPosition);
                // Saved so the rule object can be put back to these values if the user declines
                // the replace confirmation.
                string originalName = selectedRule.Name;
                bool originalGenerateName = selectedRule.GenerateName;
                bool originalReadonly = selectedRule.Readonly;
                // Lets a lock event for this rule during editing show the editing suffix rather
                // than the plain read-only one.
                EditedRule = selectedRule;

                LockId lockId = GroupsManager.Lock(selectedRule.Id);
                try
                {
                    // No lock means another session holds the rule, so editing is refused. The
                    // finally block still runs on this return.
                    if (lockId == null)
                    {
                        EditedRule = null;

                        string formattedString = string.Format(
                           ConsoleResourceMgr.GetString("tag_ugn_EditLockedRule"),
                           selectedRule.Name);

                        string title = ConsoleResourceMgr.GetString("tag_ugn_EditLockedRuleTitle");

                        m_nodeUnderEdit.CoreClient.ShowMessageBox(formattedString, title, MessageBoxButtons.OK,
                           MessageBoxIcon.Information);
                        return;
                    }

                    RuleDefDlg ruleDefDlg = new RuleDefDlg(selectedRule, m_nodeUnderEdit.ServerNode, this);                    

                    if (DialogResult.OK == m_nodeUnderEdit.ServerNode.SnapIn.ShowDialog(ruleDefDlg))
                    {
                        bool isCurrent = false;
                        // In replace mode, the removal only takes the list item out after the user
                        // confirms; the pending lists and the filter are left alone. isCurrent
                        // receives whether the copy holds the rule, so the new item keeps its
                        // check state.
                        if (RemoveRuleDefAtPos(iPosition, ref isCurrent, true) == true)
                        {
                            PublicRule rule = ruleDefDlg.GetRule();

                            bool ruleNotFound = true;
                            // Matching by Id stops repeated edits of the same rule from queuing
                            // more than one update.
                            foreach (PublicRule publicRule in m_rulesToUpdate)
                            {
                                if (publicRule.Id.Equals(rule.Id))
                                {
                                    ruleNotFound = false;
                                    break;
                                }
                            }

                            if (ruleNotFound == true)
                            {
                                m_rulesToUpdate.Add(rule);
                            }

                            // Inserted at the same index so the rule keeps its place in the list.
                            ListViewItem item = m_RulesListview.Items.Insert(iPosition, rule.Name);
                            item.Tag = rule;
                            item.Checked = isCurrent;
                            // The Unlock in the finally block can raise an unlock event, and this
                            // flag stops that event from resetting the new item's text.
                            m_bRuleNameChanged = true;
                        }
                        else
                        {
                            selectedRule.Name = originalName;
                            selectedRule.GenerateName = originalGenerateName;
                            selectedRule.Readonly = originalReadonly;
                        }
                    }
                }
                finally
                {
                    EditedRule = null;
                    // Runs on every path out of the try, including the refused-lock return.
                    GroupsManager.Unlock(lockId, selectedRule.Id);
                }
            }
        }

        private void m_btnDeleteRule_Click(object sender, System.EventArgs e)
        {
            // Same rights check as Add: on failure the dialog closes.
            if (CheckUserHasSufficientRightsAndDisplayErrorIfNot() == false)
            {
               Close();
               return;  
            }

            if (m_RulesListview.SelectedIndices.Count > 0)
            {
                bool isCurrent = false;
                // Non-replace mode updates NewRules or DeletedRules and the filter copy as well as
                // the list, if the user confirms.
                RemoveRuleDefAtPos(m_RulesListview.SelectedIndices[0], ref isCurrent, false);
            }
        }

        /// <summary>
        /// Returns true when the service client is null, so the action is allowed after the
        /// assertion. Otherwise it asks the server whether the current user has the group-modify
        /// privilege, and shows an error box when the answer is no.
        /// </summary>
        private bool CheckUserHasSufficientRightsAndDisplayErrorIfNot()
        {
           bool bHasSufficientRights = true;
           CoreServiceClient server = m_nodeUnderEdit.CoreClient; 

           Tracer.Assert(server != null, "null != coreServiceClient");
           if (server != null)
           {
              bHasSufficientRights = server.DoesCurrentUserHaveCorePrivilege(
                 "canModifyGroup");

              if (bHasSufficientRights == false)
              {
                 bHasSufficientRights = false; 

                 string strMessageBoxText = ConsoleResourceMgr.GetString("tag_csn_PermissionDenied");
                 string strCaption = ConsoleResourceMgr.GetString("tag_ErrorMsgBoxTitle");

                 server.ShowMessageBox(
                    strMessageBoxText,
                    strCaption, 
                    MessageBoxButtons.OK, 
                    MessageBoxIcon.Error);
              }                                       
           }

           return bHasSufficientRights;
        }

        /// <summary>
        /// Also called with null arguments after lock events, to refresh the button state and the
        /// description.
        /// </summary>
        private void OnRulesListSelectionChanged(object sender, System.EventArgs e)
        {
            bool enabled = (m_RulesListview.SelectedIndices.Count > 0) && m_bAllowUserToModifyGroup;
            m_btnEditRule.Enabled = enabled;
            m_btnDeleteRule.Enabled = enabled;

            if (enabled == true)
            {
                int iSelIndex = m_RulesListview.SelectedIndices[0];
                if (iSelIndex >= 0)
                {
                    PublicRule selectedRule = GetRule(iSelIndex);
                    m_DescriptionText.Text = selectedRule.GetDescription(Tracer, m_nodeUnderEdit.ServerNode);

                    // A rule locked elsewhere keeps Edit and Delete disabled even when the user
                    // has modify rights.
                    m_btnEditRule.Enabled = !LockedRules.Contains(selectedRule);
                    m_btnDeleteRule.Enabled = !LockedRules.Contains(selectedRule);
                }
            }
            else
            {
                m_DescriptionText.Text = string.Empty;
            }
        }

        /// <summary>
        /// Asks the user to confirm removing or replacing the rule at iPos, naming every group
        /// whose filter uses it, and returns true on Yes. bCurrent reports whether the edited copy
        /// contains the rule. In remove mode it also updates NewRules or DeletedRules and the
        /// filter copy; in both modes the list item goes away.
        /// </summary>
        private bool RemoveRuleDefAtPos(int iPos, ref bool bCurrent, bool bReplace)
        {
            PublicRule rule = GetRule(iPos);
            bCurrent = FilterCopy.ContainsRule(rule);
            List<string> grpNamesList = new List<string>();
            // The edited group is skipped here because its membership comes from FilterCopy, not
            // from its saved filter.
            foreach (UserGroupNode node in m_nodeUnderEdit.RootNode)
            {
                if (node.Filter != null && ((node.Filter).ContainsRule(rule)) == true)
                {
                    if (m_nodeUnderEdit != node)
                    {
                        grpNamesList.Add(node.DisplayName);
                    }
                }
            }
            
            string strMessageBoxText = "";
            if (grpNamesList.Count > 0 || bCurrent == true)
            {
                // The count picks the singular or plural intro. For example, with other groups A
                // and B and the rule also in the current group, the count is 3, so the plural text
                // gets 'A', 'B', and the current group's name in quotes, followed by a full stop.
                // With only group A, the count is 1, so the singular text gets 'A'. followed by a
                // full stop.
                strMessageBoxText = ((grpNamesList.Count + (bCurrent ? 1 : 0)) == 1) ? ConsoleResourceMgr.GetString("tag_af_RuleInGroup") : ConsoleResourceMgr.GetString("tag_af_RuleInGroups");
               for (int i = 0; i < grpNamesList.Count; i++)
                {                    
                    strMessageBoxText += "'";
                    strMessageBoxText += grpNamesList[i];
                    // A comma follows every name except the last one, and the current group's
                    // name, when present, always comes last.
                    if (i < grpNamesList.Count - 1 || bCurrent == true)
                    {
                        strMessageBoxText += "', ";
                    }
                    else
                    {
                        strMessageBoxText += "'";
                    }
                }
                if (bCurrent == true)
                {
                    // The current group is named by GroupName, while the other groups are named by
                    // DisplayName.
                    strMessageBoxText += "'" + m_nodeUnderEdit.GroupName + "'";
                }
                strMessageBoxText += ".\r\n\r\n";
            }
            
            
            strMessageBoxText += (bReplace == false) ? ConsoleResourceMgr.GetString("tag_af_SureRemove") : ConsoleResourceMgr.GetString("tag_af_SureReplace");            
            bool retValue = (DialogResult.Yes == m_nodeUnderEdit.ServerNode.SnapIn.ShowMessageBox(strMessageBoxText, ConsoleResourceMgr.GetString("tag_wipc_RemoteUacNotDisabledWarning_Title"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning));

            if (retValue == true)
            {
                if (bReplace == false)
                {
                    // A rule created in this session is dropped from NewRules rather than queued
                    // for deletion.
                    if (NewRules.Contains(rule))
                    {
                        NewRules.Remove(rule);
                    }
                    else
                    {
                        m_rulesToDelete.Add(rule);  
                    }

                    if (FilterCopy.ContainsRule(rule))
                    {
                        FilterCopy.RemoveRule(rule); 
                    }
                }

                // Removed in both modes; in replace mode the edit handler inserts the new item at
                // this same index.
                m_RulesListview.Items.RemoveAt(iPos);
            }

            return retValue;
        }

        private void OnItemCheck(object sender, ItemCheckEventArgs e)
        {
            // When the user lacks modify rights, a click that comes while the list has focus is
            // undone. Checks set from code, which happen when the list usually has no focus, still
            // reach the filter logic below.
            if (m_bAllowUserToModifyGroup == false && m_RulesListview.Focused)
            {
                e.NewValue = e.CurrentValue;
                return; 
            }

            int iCurrent = e.Index;
            if (iCurrent >= 0 && iCurrent < m_RulesListview.Items.Count)
            {
                PublicRule rule = GetRule(iCurrent);

                // The filter is changed only when it differs from the new state, so checks set
                // from code that already match do nothing.
                if (e.NewValue == CheckState.Checked && !FilterCopy.ContainsRule(rule))
                {
                    //
                    // Item has been checked
                    //
                    FilterCopy.AddRule(rule);
                }
                else if (e.NewValue == CheckState.Unchecked && FilterCopy.ContainsRule(rule))
                {
                    //
                    // Item has been unchecked
                    //
                    FilterCopy.RemoveRule(rule);
                }
            }
        }

        private void m_btnOK_Click(object sender, EventArgs e)
        {
        }
        
        private PublicRule GetRule(int position)
        {
            // Each item's Tag holds its PublicRule. Tags are set when items are added or inserted,
            // and replaced on change events.
            return (PublicRule)m_RulesListview.Items[position].Tag;
        }
        // Add rule to the list view
        private ListViewItem AddRule(PublicRule rule)
        {
            ListViewItem ret = m_RulesListview.Items.Add(rule.Name);
            ret.Tag = rule;
            return ret;
        }
        /// <summary>
        /// Finds the list item by rule Id. An added event for an unlisted rule appends it; any
        /// other event for an unlisted rule is ignored. The event flags are tested one after
        /// another, so one event can act on several of them.
        /// </summary>
        private void OnRuleEvent(object sender, RuleEventArgs args)
        {
            ListViewItem item = FindListItem(args.AffectedRule);

            if (args.IsAddedEvent && item == null)
            {
                item = AddRule(args.AffectedRule);
            }

            if (args.IsAddedEvent == false && item == null)
            {
                return;
            }
            if (args.IsRenamedEvent)
            {
                item.Name = args.AffectedRule.Name;
            }
            if (args.IsLockedEvent)
            {
                if (args.AffectedRule.Equals(EditedRule))
                {
                    // Locks taken by this dialog's own edit are marked differently from locks held
                    // elsewhere.
                    item.Text += ConsoleResourceMgr.GetString("tag_ugn_ReadonlyEditing");
                }
                else
                {
                    item.Text += ConsoleResourceMgr.GetString("tag_ugn_Readonly");
                }
                // Adding the rule here disables Edit and Delete through the selection refresh that
                // follows.
                LockedRules.Add(args.AffectedRule);
                OnRulesListSelectionChanged(null, null);
            }
            if (args.IsUnlockedEvent)
            {
                LockedRules.Remove(args.AffectedRule);
                // Skipped right after an edit replaced the item, because the event's rule can
                // still carry the old name.
                if (!m_bRuleNameChanged)
                {
                    item.Text = args.AffectedRule.Name;
                }
                m_bRuleNameChanged = false;
                OnRulesListSelectionChanged(null, null);
            }
            if (args.IsChangedEvent)
            {
                // The item now carries the server's updated rule object.
                item.Tag = args.AffectedRule;

                // Remove followed by Add puts the event's object in place of the matching entry,
                // so the caller later saves the latest version; the entry moves to the end of the
                // list.
                if (m_rulesToAdd.Contains(args.AffectedRule))
                {
                    m_rulesToAdd.Remove(args.AffectedRule);
                    m_rulesToAdd.Add(args.AffectedRule);
                }
                if (m_rulesToUpdate.Contains(args.AffectedRule))
                {
                    m_rulesToUpdate.Remove(args.AffectedRule);
                    m_rulesToUpdate.Add(args.AffectedRule);
                }
            }
            if (args.IsDeletedEvent)
            {
                // The rule no longer exists, so any pending delete or update for it is dropped as
                // well.
                m_RulesListview.Items.Remove(item);

                if (m_rulesToDelete.Contains(args.AffectedRule))
                {
                    m_rulesToDelete.Remove(args.AffectedRule);
                }
                if (m_rulesToUpdate.Contains(args.AffectedRule))
                {
                    m_rulesToUpdate.Remove(args.AffectedRule);
                }
            }            
        }

        // Search the list view for a rule
        private ListViewItem FindListItem(PublicRule rule)
        {
            // Linear search that matches by rule Id, so it still finds an item whose Tag holds an
            // older object for the same rule; returns null when none matches.
            foreach (ListViewItem item in m_RulesListview.Items)
            {
                if (((PublicRule)item.Tag).Id == rule.Id)
                {
                    return item; 
                }
            }
            return null;
        }
    }
}
