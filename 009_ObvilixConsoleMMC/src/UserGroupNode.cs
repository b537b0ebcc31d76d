/*
 * Represents the custom workstation groups in the console tree: one root node built from a server
 * node, and child nodes each bound to a group id. The nodes offer actions to create subgroups,
 * edit filters, rename, paste workstations and delete. Group edits follow a lock, edit, unlock
 * pattern through the groups manager, where Lock returns a null id when the group is already held.
 * The Editing flag marks these edits so OnReadOnlyChanged can add a marker to the display name.
 * Only the root subscribes to workstation-deletion notifications; it visits the group nodes,
 * strips deleted workstations from their filters, publishes filter changes, and unsubscribes when
 * the server disconnects.
 */
using Obvilix.Console.Common;
using Obvilix.Console.DataStore;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Console.SDK.Groups;
using Obvilix.Server.TaskProcessor;
using Microsoft.ManagementConsole;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
namespace Obvilix.Console.MMC
{
  /// <summary>
  /// Scope node that can also be walked with foreach through UserGroupNodeEnumerator, which
  /// OnDeleteFromDatabase uses to visit group nodes from the root.
  /// </summary>
  internal class UserGroupNode : FilteredWorkstationsScopeNode, IEnumerable
  {
    /// <summary>
    /// Filtered data store that only the root constructor creates, used to receive
    /// workstation-deletion notifications; OnCoreServerDisconnected disposes it and sets it to
    /// null.
    /// </summary>
    private ConsoleDataStoreAccessEx_Filter m_dataStoreAccessEx;
    /// <summary>
    /// Kept in a field so the same delegate instance can be passed to UnsubscribeFromNotifications
    /// on disconnect.
    /// </summary>
    private DataStoreAccessHelper.DBChanged m_databaseDeletionHandlerDelegate;
    /// <summary>
    /// OnAction identifies the chosen action by comparing its tag string with these localized
    /// labels, so each action must be built from the same field it is matched against.
    /// </summary>
    private string m_cCreateSubgroupLabel = ConsoleResourceMgr.GetString("tag_ugn_CreateSubgroupActionDisplayName");
    private string m_cAddActiveFilterLabel = ConsoleResourceMgr.GetString("tag_ugn_AddActiveFilter");
    private string m_ViewActiveFilterLabel = ConsoleResourceMgr.GetString("tag_ugn_ViewActiveFilter");
    private string m_cPropertiesLabel = ConsoleResourceMgr.GetString("tag_ugn_Properties");
    private string m_RenameGroupLabel = ConsoleResourceMgr.GetString("tag_sn_RenameAction");
    /// <summary>
    /// True while a lock-based filter edit, rename or delete is running; OnReadOnlyChanged reads it
    /// to decide whether to append the read-only editing marker.
    /// </summary>
    private bool Editing { get; set; }

    public string GroupName => GroupInfo.Name;

    /// <summary>
    /// Setting the filter also refreshes the icon and publishes an Update filter change; the setter
    /// is internal, so only code in this assembly triggers these side effects.
    /// </summary>
    public override WorkstationFilter Filter
    {
      get
      {
        return base.Filter;
      }
      internal set
      {
        // The base value is stored first because SetupUserGroupsIcon reads this.Filter.IsEmpty.
        base.Filter = value;
        SetupUserGroupsIcon();
        PublishFilterChangedEvent(new FilterChangedEventArgs(FilterChangeType.Update));
      }
    }

    /// <summary>
    /// Root constructor: builds the top-level custom groups node with the fixed
    /// CustomWorkstationsGroupId and no result view type, then subscribes to workstation-deletion
    /// notifications.
    /// </summary>
    public UserGroupNode(CoreServerNode serverNode)
      : base(ConsoleNode.WorkstationGroup, serverNode, "ConsoleUI", true, false)
    {
      Tracing.Assert(this.IsRootNode, "IsRootNode must be true for root node ctor");
      SetupIcon(1, 1);
      this.Editing = false;
      this.SetupScopeNode(ConsoleResourceMgr.GetString("tag_ugn_CustomWorkstationGroups"), null, 0, true);
      this.m_groupId = new GroupId(ConsoleConstants.CustomWorkstationsGroupId);
      this.m_dataStoreAccessEx = CoreClient.CreateFilteredDataStore();
      this.m_databaseDeletionHandlerDelegate = new DataStoreAccessHelper.DBChanged(this.OnDeleteFromDatabase);
      // Only WorkstationsDeleted notifications are requested, and they are handled by
      // OnDeleteFromDatabase.
      this.m_dataStoreAccessEx.SubscribeToLksNotifications(this.m_databaseDeletionHandlerDelegate, EnterpiseNotification.WorkstationsDeleted);
    }

    /// <summary>
    /// Child constructor: binds the node to an existing group under parentNode and shows the
    /// filtered workstation list. Refresh is enabled only when configuration allows it, and Paste
    /// and Delete only with modify permission.
    /// </summary>
    public UserGroupNode(CoreServerNode serverNode, UserGroupNode parentNode, string groupName, GroupId groupId)
      : base(ConsoleNode.WorkstationGroup, serverNode, "ConsoleUI", true, true)
    {
      Tracing.Assert(parentNode != null, "null != parentNode");
      this.m_parentNode = parentNode;
      Tracing.Assert(groupName != null, "null != groupName");
      this.m_groupId = groupId;
      this.Editing = false;
      this.SetupIcon(29, 30);
      this.SetupScopeNode(groupName, typeof (FilteredWorkstationsListView), StandardVerbs.Refresh, false);
      // SetupScopeNode enabled Refresh; this clears that bit again when workstation view refresh
      // is turned off in ConsoleConfig.
      if (!ConsoleConfig.EnableWorkstationViewRefresh)
        this.EnabledStandardVerbs &= ~StandardVerbs.Refresh;
      this.UpdatePasteDeleteVerbs();
    }

    /// <summary>
    /// Maps each filter match reason to an image index; Workstation and Subnet share the same
    /// index.
    /// </summary>
    public override Dictionary<FilterMatchReason, int> GetIcons()
    {
      return new Dictionary<FilterMatchReason, int>()
      {
        {
          FilterMatchReason.Workstation,
          53
        },
        {
          FilterMatchReason.DomainOrWorkgroup,
          49
        },
        {
          FilterMatchReason.Subnet,
          53
        }
      };
    }

    public IEnumerator GetEnumerator()
    {
      return new UserGroupNodeEnumerator(this);
    }

    /// <summary>
    /// Returns the parent's children, which include this node, or null for the root because it has
    /// no parent node.
    /// </summary>
    public ScopeNodeCollection GetSiblings()
    {
      if (this.m_parentNode != null)
        return this.m_parentNode.Children;
      return null;
    }

    /// <summary>
    /// The root offers only Create Subgroup, and only with modify permission. A child with modify
    /// permission gets create, add filter and rename, plus the Paste and Delete verbs. Without
    /// permission it gets only the view filter action, which OnAction sends to the same dialog as
    /// add filter.
    /// </summary>
    protected override void RefreshNodeActions()
    {
      base.RefreshNodeActions();
      if (this.IsRootNode)
      {
        if (!this.HasModifyPermission())
          return;
        this.ActionsPaneItems.Add(new ActionSeparator());
        this.ActionsPaneItems.Add(this.GenerateAction(this.m_cCreateSubgroupLabel));
      }
      else
      {
        if (this.HasModifyPermission())
        {
          this.ActionsPaneItems.Add(new ActionSeparator());
          this.ActionsPaneItems.Add(this.GenerateAction(this.m_cCreateSubgroupLabel));
          this.ActionsPaneItems.Add(this.GenerateAction(this.m_cAddActiveFilterLabel));
          this.ActionsPaneItems.Add(this.GenerateAction(this.m_RenameGroupLabel));
          this.UpdatePasteDeleteVerbs();
        }
        else
        {
          this.ActionsPaneItems.Add(new ActionSeparator());
          this.ActionsPaneItems.Add(this.GenerateAction(this.m_ViewActiveFilterLabel));
        }
      }
    }

    /// <summary>
    /// Uses the icon pair 29/30, or 31/32 when the filter has content; the root keeps the icons set
    /// in its constructor.
    /// </summary>
    protected void SetupUserGroupsIcon()
    {
      if (this.IsRootNode)
        return;
      int openImageId = 29;
      int closedImageId = 30;
      if (!this.Filter.IsEmpty)
      {
        openImageId = 31;
        closedImageId = 32;
      }
      this.SetupIcon(openImageId, closedImageId);
    }

    /// <summary>
    /// Dispatch runs under m_lockObj, so the node lock stays held while any modal dialog opened by
    /// the handlers is open; OnDeleteFromDatabase takes the same locks and waits meanwhile.
    /// </summary>
    protected override void OnAction(Microsoft.ManagementConsole.Action action, AsyncStatus status)
    {
      lock (this.m_lockObj)
      {
        // The cast expects every action on this node to carry a CoreConsoleActionTag; non-string
        // tags and unmatched labels go to the base handler.
        CoreConsoleActionTag tag = (CoreConsoleActionTag) action.Tag;
        if (tag.IsString && tag.String == this.m_cCreateSubgroupLabel)
        {
          this.m_tracer.Trace("Create user group selected");
          this.HandleCreateUserGroupAction();
        }
        else if (tag.IsString && (tag.String == this.m_cAddActiveFilterLabel || tag.String == this.m_ViewActiveFilterLabel))
        {
          this.m_tracer.Trace("Add/Edit dynamic filter selected");
          this.HandleAddOrEditDynamicFilterAction();
        }
        else if (tag.IsString && tag.String == this.m_RenameGroupLabel)
        {
          this.m_tracer.Trace("Rename user group node selected");
          this.HandleRenameUserGroupAction();
        }
        else
        {
          base.OnAction(action, status);
        }
      }
    }

    /// <summary>
    /// Deletion runs on a new thread, so OnDelete returns at once while the confirmation dialogs
    /// and server calls proceed; status is not used to report the outcome.
    /// </summary>
    protected override void OnDelete(SyncStatus status)
    {
      new Thread(new ThreadStart(this.DeleteNodeThreadProc)).Start();
    }

    /// <summary>
    /// Reads the source group and workstation ids from the drag data right away, then adjusts the
    /// verb with UpdateVerb by comparing the origin group with this group. The move or copy is
    /// queued on the thread pool and true is returned immediately. Any exception while reading
    /// returns false, so the paste is refused.
    /// </summary>
    protected override bool OnPaste(
      SharedData data,
      DragAndDropVerb pasteType,
      SyncStatus status)
    {
      lock (this.m_lockObj)
      {
        try
        {
          GroupId originGroupId = data.ReadGroupId();
          pasteType = pasteType.UpdateVerb<GroupId>(originGroupId, this.GroupId);
          // The ids are copied into a list so the queued work gets a fixed set instead of reading
          // data after OnPaste has returned.
          List<WorkstationId> pastedWorkstations = data.ReadWorkstations().ToList<WorkstationId>();
          // The queued handler receives the adjusted verb and the captured ids and starts outside
          // this lock block.
          ThreadPool.QueueUserWorkItem(ignore => this.OnPasteHandler(pasteType, originGroupId, pastedWorkstations));
          return true;
        }
        catch (Microsoft.ManagementConsole.Advanced.PrimarySnapInDataException)
        {
          // Refuses the paste without logging for this exception type.
          return false;
        }
        catch (InvalidOperationException ex)
        {
          this.m_tracer.Error("Got InvalidOperationException in UserGroupNode::OnPaste().", ex);
          return false;
        }
        catch (Exception ex)
        {
          Tracing.Error("Method: UserGroupsNode::OnPaste.", ex);
          return false;
        }
      }
    }

    /// <summary>
    /// While an edit holds the group lock, a switch to read-only appends the editing marker to the
    /// display name instead of running the base handling.
    /// </summary>
    protected override void OnReadOnlyChanged()
    {
      if (this.ReadOnly && this.Editing)
        this.DisplayName += ConsoleResourceMgr.GetString("tag_ugn_ReadonlyEditing");
      else
        base.OnReadOnlyChanged();
    }

    /// <summary>
    /// Asks for a name, which IsNameOK checks against this node's children. It then builds a filter
    /// whose precondition rule holds a single clause, IsDiscovered equals false under the core
    /// product id. The group is created under this group's id and added; if AddGroup returns false,
    /// a duplicate-name message is shown.
    /// </summary>
    private void HandleCreateUserGroupAction()
    {
      ConsoleSnapin snapIn = this.ServerNode.SnapIn;
      string caption = ConsoleResourceMgr.GetString("tag_sgn_createTitles");
      string label = ConsoleResourceMgr.GetString("tag_sgn_EnterGroupNameText");
      using (SetGroupName setGroupName = new SetGroupName(caption, label, snapIn, this.CoreClient, new ValidateName(this.IsNameOK)))
      {
        if (DialogResult.OK != snapIn.ShowDialog(setGroupName))
          return;
        // Surrounding spaces are trimmed before the group is created.
        string groupName = setGroupName.textBox_NewGroupName.Text.Trim();
        WorkstationFilter filter = this.CoreClient.GroupsManager.Factory.CreateFilter();
        StatusItemId statusId = new StatusItemId(ObvilixCoreConstants.CoreLoadinProductId, "IsDiscovered");
        Clause clause = this.CoreClient.GroupsManager.Factory.CreateBoolClause(statusId, EClauseOperations.Equals, false);
        Rule rule = this.CoreClient.GroupsManager.Factory.CreateRule();
        ((List<Clause>) rule).Add(clause);
        filter.AddPrecondition(rule);
        GroupInfo groupInfo = this.CoreClient.GroupsManagerReal.CreateGroup(this.GroupId, groupName, filter);
        if (this.CoreClient.GroupsManager.AddGroup(groupInfo))
          return;
        label = string.Format(ConsoleResourceMgr.GetString("tag_sgn_GroupNameAlreadyExists"), groupName);
        this.SnapIn.ShowMessageBox(label, caption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
      }
    }

    /// <summary>
    /// Locks the group and shows the filter dialog. On OK it writes the dialog's filter back and
    /// drops any new public rule that AddPublicRule rejects. Updated and deleted rules are then
    /// each locked, changed and unlocked on their own, and skipped with a trace when their lock is
    /// held. Editing and the group lock are released in finally, including on cancel.
    /// </summary>
    private void HandleAddOrEditDynamicFilterAction()
    {
      ConsoleSnapin snapIn = this.ServerNode.SnapIn;
      this.Editing = true;
      // A null id means the group is already locked elsewhere; on success the edit runs inside a
      // try whose finally unlocks.
      LockId groupIdLock = this.CoreClient.GroupsManager.Lock(this.GroupId);
      if (groupIdLock != (UniqueId) null)
      {
        try
        {
          using (GroupWksFilterDlg groupWksFilterDlg = new GroupWksFilterDlg(this))
          {
            groupWksFilterDlg.StartPosition = FormStartPosition.CenterParent;
            if (DialogResult.OK != snapIn.ShowDialog(groupWksFilterDlg))
              return;
            // GroupInfo is fetched again after the dialog closes, so only the filter is replaced
            // on the stored record.
            GroupInfo groupInfo = this.CoreClient.GroupsManager.GetGroupInfo(this.GroupId);
            groupInfo.Filter = groupWksFilterDlg.ResultFilter;
            string rejectedRuleNames = string.Empty;
            string separator = ", ";
            foreach (PublicRule newRule in groupWksFilterDlg.NewRules)
            {
              if (!this.CoreClient.GroupsManager.AddPublicRule(newRule))
              {
                // Removing the rule here makes SetGroupInfo save a filter without the rejected
                // rule.
                groupInfo.Filter.RemoveRule(newRule);
                rejectedRuleNames = rejectedRuleNames + newRule.Name + separator;
              }
            }
            // The group is saved before rule updates and deletions, so a later failure there
            // leaves the new group filter in place.
            this.CoreClient.GroupsManager.SetGroupInfo(groupIdLock, this.GroupId, groupInfo);
            if (!string.IsNullOrEmpty(rejectedRuleNames))
            {
              // Drops the trailing separator: rejected rules A and B build "A, B, ", which becomes
              // "A, B" after removing 2 characters.
              rejectedRuleNames = rejectedRuleNames.Substring(0, rejectedRuleNames.Length - separator.Length);
              string message = string.Format(ConsoleResourceMgr.GetString("tag_ugn_RulesAlreadyExist"), rejectedRuleNames);
              string caption = ConsoleResourceMgr.GetString("tag_ugn_AddRuleTitle");
              this.CoreClient.ShowMessageBox(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            foreach (PublicRule rulesToUpdate in groupWksFilterDlg.RulesToUpdate)
            {
              LockId ruleIdLock = this.CoreClient.GroupsManager.Lock(rulesToUpdate.Id);
              if (ruleIdLock != (UniqueId) null)
              {
                try
                {
                  this.CoreClient.GroupsManager.UpdatePublicRule(ruleIdLock, rulesToUpdate);
                }
                finally
                {
                  this.CoreClient.GroupsManager.Unlock(ruleIdLock, rulesToUpdate.Id);
                }
              }
              else
                this.m_tracer.Trace("Cannot edit rule because it is locked: " + rulesToUpdate.Id);
            }
            foreach (PublicRule deletedRule in groupWksFilterDlg.DeletedRules)
            {
              LockId ruleIdLock = this.CoreClient.GroupsManager.Lock(deletedRule.Id);
              if (ruleIdLock != (UniqueId) null)
              {
                try
                {
                  this.CoreClient.GroupsManager.RemovePublicRule(ruleIdLock, deletedRule.Id);
                }
                finally
                {
                  this.CoreClient.GroupsManager.Unlock(ruleIdLock, deletedRule.Id);
                }
              }
              else
                this.m_tracer.Trace("Cannot delete rule because it is locked: " + deletedRule.Id);
            }
          }
        }
        finally
        {
          this.Editing = false;
          this.CoreClient.GroupsManager.Unlock(groupIdLock, this.GroupId);
        }
      }
      else
      {
        // Nothing was locked, so no Unlock is needed; only the in-use message is shown.
        this.Editing = false;
        string caption = ConsoleResourceMgr.GetString("tag_ugn_EditGroupInUseTitle");
        snapIn.ShowMessageBox(string.Format(ConsoleResourceMgr.GetString("tag_ugn_EditGroupInUse"), this.GroupName), caption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
      }
    }

    /// <summary>
    /// Locks the group and opens the rename dialog. On OK the display name is changed first, then
    /// CommitGroupChanges saves it and unlocks, and a failed save restores the old name. On cancel
    /// the lock is released here.
    /// </summary>
    private void HandleRenameUserGroupAction()
    {
      this.Editing = true;
      LockId groupIdLock = this.CoreClient.GroupsManager.Lock(this.GroupId);
      if (groupIdLock == (UniqueId) null)
      {
        string caption = ConsoleResourceMgr.GetString("tag_ugn_GroupInUseTitle");
        string message = string.Format(ConsoleResourceMgr.GetString("tag_ugn_GroupInUseMessage"), this.GroupName);
        this.SnapIn.ShowMessageBox(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
      }
      else
      {
        string caption = ConsoleResourceMgr.GetString("tag_sgn_renameTitles");
        string label = ConsoleResourceMgr.GetString("tag_sgn_EnterGroupNameText");
        // Validates with the parent's IsNameOK, so the new name is compared with sibling display
        // names, including this node's current one; renaming "Lab" to "lab" is therefore rejected.
        using (SetGroupName setGroupName = new SetGroupName(this.DisplayName, caption, label, this.ServerNode.SnapIn, this.CoreClient, new ValidateName(((UserGroupNode) this.Parent).IsNameOK)))
        {
          if (DialogResult.OK == this.ServerNode.SnapIn.ShowDialog(setGroupName))
          {
            string newName = setGroupName.TextResult;
            string oldName = this.GroupName;
            // CommitGroupChanges reads DisplayName as the new name, so it must be set before the
            // call.
            this.DisplayName = newName;
            if (!this.CommitGroupChanges(true, groupIdLock))
            {
              this.DisplayName = oldName;
              label = string.Format(ConsoleResourceMgr.GetString("tag_sgn_GroupNameAlreadyExists"), newName);
              this.SnapIn.ShowMessageBox(label, caption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
              return;
            }
          }
          else
          {
            this.CoreClient.GroupsManager.Unlock(groupIdLock, this.GroupId);
          }
        }
      }
      this.Editing = false;
    }

    /// <summary>
    /// Only adds verbs; it never clears Paste or Delete when permission is missing.
    /// </summary>
    private void UpdatePasteDeleteVerbs()
    {
      if (!this.HasModifyPermission())
        return;
      this.EnabledStandardVerbs = this.EnabledStandardVerbs | StandardVerbs.Paste | StandardVerbs.Delete;
    }

    /// <summary>
    /// Checks in order: empty, longer than 255 characters, any character not valid in a file name,
    /// then a case-insensitive match with a child's display name. For example, "Lab" is rejected
    /// when a child "lab" exists. On success error is null.
    /// </summary>
    private bool IsNameOK(string grpName, out string error)
    {
      if (string.IsNullOrEmpty(grpName))
      {
        error = ConsoleResourceMgr.GetString("tag_sgn_GroupNameIsNullOrEmpty");
        return false;
      }
      if (grpName.Length > byte.MaxValue)
      {
        error = ConsoleResourceMgr.GetString("tag_sgn_GroupNameTooLong");
        return false;
      }
      if (grpName.IndexOfAny(Path.GetInvalidFileNameChars()) != -1)
      {
        error = string.Format(ConsoleResourceMgr.GetString("tag_sgn_GroupNameHasBadChar"), grpName);
        return false;
      }
      // Each child is cast to UserGroupNode, so a child of another type throws
      // InvalidCastException.
      foreach (UserGroupNode child in (CollectionBase) this.Children)
      {
        if (child.DisplayName.Equals(grpName, StringComparison.OrdinalIgnoreCase))
        {
          error = string.Format(ConsoleResourceMgr.GetString("tag_sgn_GroupNameAlreadyExists"), grpName);
          return false;
        }
      }
      error = null;
      return true;
    }

    /// <summary>
    /// Reloads the current GroupInfo, copies DisplayName into it when renaming, always copies this
    /// node's filter, then saves with the caller's lock. The finally clears Editing and releases
    /// the lock on every path, so callers must not unlock again.
    /// </summary>
    private bool CommitGroupChanges(bool bRenameGroup, LockId key)
    {
      try
      {
        GroupInfo groupInfo = this.CoreClient.GroupsManager.GetGroupInfo(this.GroupId);
        string name = groupInfo.Name;
        if (bRenameGroup)
          groupInfo.Name = this.DisplayName;
        groupInfo.Filter = this.Filter;
        if (this.CoreClient.GroupsManager.SetGroupInfo(key, this.GroupId, groupInfo))
        {
          Tracing.Trace("Changed committed");
          return true;
        }
        // Reverts the name on the local copy only; the caller restores DisplayName itself.
        groupInfo.Name = name;
        return false;
      }
      finally
      {
        this.Editing = false;
        this.CoreClient.GroupsManager.Unlock(key, this.GroupId);
        Tracing.Trace("Unlocking group");
      }
    }

    private void RenameErrorDelegate(object message)
    {
      MessageBox.Show(message.ToString(), ConsoleResourceMgr.GetString("tag_ugn_ErrorTitle"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
    }

    /// <summary>
    /// Runs on its own thread from OnDelete. It locks the group and asks for confirmation, with a
    /// stronger message if an associated task is scheduled or running. It then checks the
    /// canModifyGroup privilege and removes the group. Future tasks are deleted, and running tasks
    /// are cancelled and then deleted.
    /// </summary>
    private void DeleteNodeThreadProc()
    {
      this.Editing = true;
      // The lock is tried before any dialog; a null key means another edit holds the group, so
      // only an error is shown.
      LockId key = this.CoreClient.GroupsManager.Lock(this.GroupId);
      try
      {
        string caption = ConsoleResourceMgr.GetString("tag_ugn_DeleteGroupQueryTitle");
        string message = string.Format(ConsoleResourceMgr.GetString("tag_ugn_DeleteGroupQuery"), this.GroupName);
        if (key == (UniqueId) null)
        {
          caption = ConsoleResourceMgr.GetString("tag_ugn_DeleteLockedGroupTitle");
          message = string.Format(ConsoleResourceMgr.GetString("tag_ugn_DeleteLockedGroup"), this.GroupName);
          this.SnapIn.ShowMessageBox(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }
        else
        {
          List<TaskStatus> associatedWithGroup = this.CoreClient.TaskProcessorHelper.GetTasksAssociatedWithGroup(this.GroupId);
          foreach (TaskStatus taskStatus in associatedWithGroup)
          {
            // && binds tighter than ||, so a task matches when its tense is future, or when it is
            // present and running.
            if (taskStatus.Tense == ETaskTense.future || taskStatus.Tense == ETaskTense.present && taskStatus.ProcessStatus == ETaskProcessStatus.Running)
            {
              message = ConsoleResourceMgr.GetString("tag_ugn_DeleteGroupWithTasksMessage");
              break;
            }
          }
          // The default button is No (Button2), so pressing Enter does not delete.
          if (this.SnapIn.ShowMessageBox(message, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
          {
            if (!this.CoreClient.DoesCurrentUserHaveCorePrivilege("canModifyGroup"))
            {
              string label = ConsoleResourceMgr.GetString("tag_csn_PermissionDenied");
              this.SnapIn.ShowMessageBox(label, caption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            else
            {
              // Uses the task list read before confirmation; tasks associated after that point are
              // not touched here.
              this.CoreClient.GroupsManager.RemoveGroup(key, this.GroupId);
              foreach (TaskStatus taskStatus in associatedWithGroup)
              {
                if (taskStatus.Tense == ETaskTense.future)
                  this.CoreClient.TaskProcessor.DeleteTask(taskStatus.Id);
                if (taskStatus.Tense == ETaskTense.present && taskStatus.ProcessStatus == ETaskProcessStatus.Running)
                {
                  this.CoreClient.TaskProcessor.CancelTask(taskStatus.Id);
                  this.CoreClient.TaskProcessor.DeleteTask(taskStatus.Id);
                }
              }
            }
          }
        }
      }
      finally
      {
        this.Editing = false;
        this.CoreClient.GroupsManager.Unlock(key, this.GroupId);
      }
    }

    /// <summary>
    /// Handler for the root only: it collects the nodes whose filter really lost a deleted
    /// workstation while holding the node locks. It publishes the Deletion events after releasing
    /// those locks, so listeners run outside them.
    /// </summary>
    private void OnDeleteFromDatabase(object sender, ChangeEventArgs arg)
    {
      this.m_tracer.Assert(this.IsRootNode, "in OnDeleteFromDatabase IsRootNode()");
      List<UserGroupNode> userGroupNodeList = new List<UserGroupNode>();
      lock (this.m_lockObj)
      {
        foreach (UserGroupNode userGroupNode in this)
        {
          lock (userGroupNode.m_lockObj)
          {
            // A null filter is skipped; RemoveWorkstations returning false means the filter had
            // none of the deleted ids, so no event is raised.
            if (userGroupNode.Filter != null && userGroupNode.Filter.RemoveWorkstations(arg.DeletedWks))
              userGroupNodeList.Add(userGroupNode);
          }
        }
      }
      foreach (UserGroupNode userGroupNode in userGroupNodeList)
        userGroupNode.PublishFilterChangedEvent(new FilterChangedEventArgs(FilterChangeType.Deletion));
    }

    /// <summary>
    /// Unsubscribes with the stored delegate and disposes the store; setting the field to null
    /// makes a second disconnect skip this block. Child nodes have no store and go straight to the
    /// base.
    /// </summary>
    protected override void OnCoreServerDisconnected()
    {
      if (this.m_dataStoreAccessEx != null && this.m_databaseDeletionHandlerDelegate != null)
      {
        this.m_dataStoreAccessEx.UnsubscribeFromNotifications(this.m_databaseDeletionHandlerDelegate);
        this.m_dataStoreAccessEx.Dispose();
        this.m_dataStoreAccessEx = null;
      }
      base.OnCoreServerDisconnected();
    }
  }
}
