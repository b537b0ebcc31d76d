/*
 * Shows one task's workstations as an MMC scope node, filtered by node type (all, active, pending,
 * failed or succeeded), and lets the user re-run a finished task. The constructor reads the task
 * status from CoreClient.TaskProcessor, then sets the enabled verbs, the counted display name and
 * the workstation list view. UpdateActions re-reads the status and refreshes both the name and the
 * actions pane. RefreshNodeActions adds a re-run action through GetReExecuteActions, and OnAction
 * turns that action's tag into a new immediate task that it enqueues. The node type and TaskId set
 * in the constructor decide which counts, actions and workstation lists are used.
 */
using System;
using System.Text;
using Microsoft.ManagementConsole;
using System.Diagnostics;
using Obvilix.Console.SDK;
using Action = Microsoft.ManagementConsole.Action;
using Obvilix.Console.Common;
using Obvilix.Server.TaskProcessor;

namespace Obvilix.Console.MMC
{
    //===============================================================================
    //
    // CLASS:   TaskStatusNode 
    //
    // PURPOSE: TaskStatusNode is the base class that holds a specific Task's status
    //          In a tree it typically has 4 child nodes, one for each
    //          TaskWorkstationStatus - "All", "Pending", "Succeeded" and "Failed
    //
    //===============================================================================
    internal class TaskStatusNode : TaskNodeBase
    {

        #region public methods
        //------------------------------------------------------------------------------
        //
        // Public Methods
        //
        //------------------------------------------------------------------------------

        // CTOR for task status node
        //
        public TaskStatusNode(
            CoreServerNode      serverNode,
            string              dispName,
            ConsoleSnapin.SmallIcon icon,
            TaskId              taskId,
            ETaskNodeType       eNodeType,
            string              manualSection) : base( serverNode )
        {
            // The node type is set only here; it later picks the workstation count in the name and
            // which re-run action is offered.
            m_nodeType = eNodeType;
            TaskId = taskId;
            DisplayName = dispName;
            ImageIndex = (int)(icon);
            SelectedImageIndex = (int)(icon);

            // This one status snapshot drives both the verb choices below and the initial display
            // name.
            TaskStatus status = CoreClient.TaskProcessor.GetTaskStatus(taskId);
            // Only the "all" node of a scheduled task can get any verbs; every other node type or
            // tense ends with StandardVerbs.None.
            if (eNodeType == ETaskNodeType.all)
            {
                if (status.Tense == ETaskTense.ETense_Scheduled)
                {
                    //
                    // Enable the standard verb only for users allowed to modify the task
                    // and remove the drag and drop action
                    //
                    if (status.WorkstationsSummary.GroupId == null)
                    {
                        // For a modifying user, the assignment replaces whatever verbs the base
                        // class enabled, leaving Delete as the only one.
                        if (DoesCurrentUserCanModifyTask(taskId))
                        {
                            EnabledStandardVerbs = StandardVerbs.Delete;
                        }
                        else
                        {
                            // Using &= ~ keeps the other verbs the base class enabled and removes
                            // only Properties.
                            EnabledStandardVerbs &= ~StandardVerbs.Properties;
                        }
                        // Drag and drop is turned off whether or not the user may modify the task,
                        // as long as the task has no group.
                        DefaultDragAndDropVerb = DragAndDropVerb.None;
                    }
                    else
                    {
                        // ENT-20944 - Disable all of the verbs for task scheduled on dynamic groups.
                        EnabledStandardVerbs = StandardVerbs.None;
                    }
                }
                else
                {
                    EnabledStandardVerbs = StandardVerbs.None;
                }
            }
            else
            {
                EnabledStandardVerbs = StandardVerbs.None;
            }

            // The name depends on live counts, so UpdateActions calls this same method again
            // later.
            UpdateNodeDisplayName(status);

            MmcListViewDescription viewDescription = new MmcListViewDescription();
            viewDescription.DisplayName = ConsoleResourceMgr.GetString("tag_tsn_ListViewDisplayName");
            // The node's Id is appended to the localized title to form the language-independent
            // name of this node's view.
            viewDescription.LanguageIndependentName = viewDescription.DisplayName + Id.ToString();
            viewDescription.Options = MmcListViewOptions.SingleSelect;
            // This is the only view description added, so DefaultIndex 0 selects it.
            viewDescription.ViewType = typeof(TaskStatusWorkstationListview);
            ViewDescriptions.Add(viewDescription);
            ViewDescriptions.DefaultIndex = 0;
        }

        /// <summary>
        /// Refreshes after the task status changes. A null status skips both steps, leaving the old
        /// name and actions in place.
        /// </summary>
        public void UpdateActions()
        {
            TaskStatus taskStatus = CoreClient.TaskProcessor.GetTaskStatus(TaskId);

            if (taskStatus != null)
            {
                UpdateNodeDisplayName(taskStatus);
                RefreshNodeActions();
            }
        }

        /// <summary>
        /// Picks a count and a resource key from the node type. Any other type, such as summary,
        /// leaves the count at 0 and the key empty.
        /// </summary>
        public void UpdateNodeDisplayName(TaskStatus status)
        {
            string workstationCountString = string.Empty;
            string name = string.Empty;

            int iWorkstations = 0;
            switch (m_nodeType)
            {
                case ETaskNodeType.all:
                    iWorkstations = status.WorkstationsSummary.TotalWorkstations;
                    name = "tag_tn_AllWorkstations";
                    break;
                case ETaskNodeType.active:
                    iWorkstations = status.WorkstationsSummary.ActiveWorkstations;
                    name = "tag_tn_Active";
                    break;
                case ETaskNodeType.pending:
                    iWorkstations = status.WorkstationsSummary.PendingWorkstations;
                    name = "tag_tn_Pending";
                    break;
                case ETaskNodeType.failed:
                    // The failed count includes workstations that could not run. For example, 3
                    // failed plus 2 cannot-run shows a count of 5.
                    iWorkstations = status.WorkstationsSummary.FailedWorkstations + status.WorkstationsSummary.CannotRunWorkstations;
                    name = "tag_tn_Failed";
                    break;
                case ETaskNodeType.succeeded:
                    iWorkstations = status.WorkstationsSummary.SucceededWorkstations;
                    name = "tag_tn_Succeeded";
                    break;
            }

            // if the task is scheduled we  show no workstations count
            string workstationsString = string.Empty;
            // The suffix appears only for a positive count on a task that is not scheduled. For
            // example, a past task with count 1 gets "(1 " plus the singular word plus ")", while
            // a count of 0 leaves the suffix empty.
            if (iWorkstations > 0 && status.Tense != ETaskTense.ETense_Scheduled)
            {
                string sWorkstations = (iWorkstations == 1) ? "tag_tn_Workstation" : "tag_tn_Workstations";
                workstationsString = string.Format("({0} {1})", iWorkstations, ConsoleResourceMgr.GetString(sWorkstations));
            }

            // combine the node Name with the workstation count
            workstationCountString = string.Format(
                ConsoleResourceMgr.GetString(name),
                workstationsString);

            // The localized name is used as a format string, so the suffix shows only where that
            // string places {0}. An empty result keeps the existing display name.
            if (!string.IsNullOrEmpty(workstationCountString))
            {
                DisplayName = workstationCountString;
            }
        }
        #endregion public methods


        #region protected methods

        //------------------------------------------------------------------------------
        //
        // Protected Methods
        //
        //------------------------------------------------------------------------------

        protected override void RefreshNodeActions()
        {
            // The outer test excludes now and scheduled tasks, and the inner test requires the
            // past tense. Only past tasks therefore get re-run actions; every other tense goes
            // straight to the base refresh.
            TaskStatus status = CoreClient.TaskProcessor.GetTaskStatus(TaskId);

            if (status.Tense != ETaskTense.ETense_Now &&
                status.Tense != ETaskTense.ETense_Scheduled)
            {
                if (status.Tense == ETaskTense.ETense_Past)
                {
                    //
                    // Add re-execute Actions only to be added to the tasks in past.
                    //
                    if (m_nodeType == ETaskNodeType.all || m_nodeType == ETaskNodeType.summary)
                    {
                        GetReExecuteActions(ETaskNodeType.summary, status);
                    }
                    else if (m_nodeType == ETaskNodeType.succeeded)
                    {
                        GetReExecuteActions(ETaskNodeType.succeeded, status);
                    }
                    else if (m_nodeType == ETaskNodeType.failed)
                    {
                        GetReExecuteActions(ETaskNodeType.failed, status);
                    }
                }
            }
            // Runs for every tense and node type, after any re-run action has been added.
            base.RefreshNodeActions();
        }

        // test if the current user has the priveleges required to modify this task
        private  bool DoesCurrentUserCanModifyTask(TaskId taskId)
        {
            // A holder of the canModifyTask privilege passes without further checks. Anyone else
            // must be both active and the task's owner.
            if (!CoreClient.DoesCurrentUserHaveCorePrivilege("canModifyTask"))
            {
                TaskStatus taskStatus = CoreClient.TaskProcessor.GetTaskStatus(taskId);

                string loggedInUser = CoreClient.MembershipManagerProxy.GetLoggedInServiceUserName();
                bool loggedInUserActive = CoreClient.MembershipManagerProxy.IsActive(loggedInUser);
                // Owner names are compared case-insensitively using the current culture.
                bool ownerMatchesLoggedInUser = loggedInUser.Equals(taskStatus.Owner.Name, StringComparison.CurrentCultureIgnoreCase);

                //
                // Check if the current user is the owner of the task and if so user can modify the task
                //                
                if (!loggedInUserActive || !ownerMatchesLoggedInUser)
                {
                    return false;
                }
            }
            return true;
        }

        // Helper Function which enable re-run actions
        private void GetReExecuteActions(ETaskNodeType taskNodeType, TaskStatus taskStatus)
        {
            // The assert records this method's precondition; RefreshNodeActions calls it only for
            // past-tense tasks.
            m_tracer.Assert(taskStatus.Tense == ETaskTense.ETense_Past, "ReExecuteActions can only be done on actions already performed.");
            // Clearing first prevents duplicate entries on repeated refreshes. It also means a
            // user without modify rights ends up with no items from this method.
            ActionsPaneItems.Clear();

            if (!DoesCurrentUserCanModifyTask(taskStatus.Id))
            {
                return;
            }

            // Each branch returns without adding an action when its own count is zero. For
            // example, a succeeded node with 0 succeeded workstations offers no retry.
            if (taskNodeType == ETaskNodeType.succeeded)
            {
                if (taskStatus.WorkstationsSummary.SucceededWorkstations == 0)
                {
                    return;
                }

                // String displayed when "Retry All" is clicked for succeeded workstations.
                string actionName = string.Format(ConsoleResourceMgr.GetString("tag_mmc_baseTaskSummaryView_reExecuteTaskAction"),
                                                  taskStatus.WorkstationsSummary.SucceededWorkstations);

                string description = ConsoleResourceMgr.GetString("tag_mmc_baseTaskSummaryView_retrySucceededDescription");

                // The tag string "ReRunSuccess" is what OnAction matches on, so the two must stay
                // identical.
                ActionsPaneItems.Add(
                    new Action(
                        actionName,
                        description,              // description
                        -1,
                        new CoreConsoleActionTag("ReRunSuccess")
                    )
                );
            }

            else if (taskNodeType == ETaskNodeType.failed)
            {
                // This check counts only FailedWorkstations, not CannotRunWorkstations. So 0
                // failed plus 2 cannot-run shows a count of 2 in the name but adds no retry
                // action.
                if (taskStatus.WorkstationsSummary.FailedWorkstations == 0)
                {
                    return;
                }

                // String displayed when "Retry All" is clicked for Failed workstations.
                string actionName = string.Format(ConsoleResourceMgr.GetString("tag_mmc_baseTaskSummaryView_reExecuteTaskAction"),
                                                  taskStatus.WorkstationsSummary.FailedWorkstations);

                string description = ConsoleResourceMgr.GetString("tag_mmc_baseTaskSummaryView_retryFailedDescription");

                // "ReRunFail" must match the string OnAction tests.
                ActionsPaneItems.Add(
                    new Action(
                        actionName,
                        description,              // description
                        -1,
                        new CoreConsoleActionTag("ReRunFail")
                    )
                );
            }

            else if (taskNodeType == ETaskNodeType.summary || taskNodeType == ETaskNodeType.all)
            {
                // The action name is formatted with the total count. For example, 12 workstations
                // puts 12 into the shared re-execute resource string.
                if (taskStatus.WorkstationsSummary.TotalWorkstations == 0)
                {
                    return;
                }

                // String displayed when "Retry All" is clicked for all workstations in task.
                string actionName = string.Format(ConsoleResourceMgr.GetString("tag_mmc_baseTaskSummaryView_reExecuteTaskAction"),
                                                  taskStatus.WorkstationsSummary.TotalWorkstations);

                string description = ConsoleResourceMgr.GetString("tag_mmc_baseTaskSummaryView_retryAllDescription");

                // "ReRunAll" must match the string OnAction tests.
                ActionsPaneItems.Add(
                    new Action(
                        actionName,
                        description,              // description
                        -1,
                        new CoreConsoleActionTag("ReRunAll")
                    )
                );
            }
            else
            {
                // Reached for node types other than succeeded, failed, summary and all;
                // RefreshNodeActions never passes those.
                throw new ArgumentException("GetReExecuteActions(): cannot be passed a task tense in the present, future, or is invalid");
            }
        }

        #endregion protected methods


        #region protected methods

        //------------------------------------------------------------------------------
        // Method:      OnAction
        // Comment:     Implements the actions that are accessed by a right click
        //              on the Task Status Node.  After the base class has handled
        //              the action, the task is re-run now on all, the failed or
        //              the succeeded workstations.
        //------------------------------------------------------------------------------
        protected override void OnAction(Microsoft.ManagementConsole.Action action, AsyncStatus status)
        {
            // Runs when the user picks an action on this node; re-run requests reach this method
            // through their tags.
            TaskProcessorHelper taskHelper = CoreClient.TaskProcessorHelper;

            // The task status is read before the cache is marked dirty. The workstation lists read
            // afterwards are then recalculated rather than taken from the cache.
            TaskStatus taskStatus = taskHelper.GetTaskStatus(TaskId);

            //
            // Mark the cache as dirty so that 
            // the task status is recalculated
            //
            taskHelper.MarkCacheDirty(TaskId);
            
            // Supplies the All, Failed and Succeeded lists that the re-run branches turn into new
            // targets.
            TaskWorkstations taskWorkstations = taskHelper.GetTaskWorkstationsStatus(TaskId);

            // The base class handles the action first; the re-run checks below run afterwards for
            // every action.
            base.OnAction(action, status);

            // This cast requires every action reaching here to carry a CoreConsoleActionTag; any
            // other tag type would throw.
            CoreConsoleActionTag actionTag = (CoreConsoleActionTag) action.Tag;

            // Rerun all
            if (actionTag.IsString && actionTag.String == "ReRunAll")
            {
                m_tracer.Trace("Rerun for all workstations");

                // Targets every workstation of the original task with its action parameters,
                // running it now (ETense_Now).
                TaskWorkstations workstations = SnapIn.GetWorkstationList(taskWorkstations.All);
                Obvilix.Console.SDK.Task newTask = taskHelper.Factory.CreateTask(
                    taskStatus.TaskActionParams.Clone(),
                    workstations,
                    ETaskTense.ETense_Now
                );
                // If the factory returns null, nothing is enqueued and the handler simply ends.
                if (newTask == null)
                    return;
                taskHelper.EnqueueTask(newTask);
            }

            // Rerun failed workstations
            if (actionTag.IsString && actionTag.String == "ReRunFail")
            {
                m_tracer.Trace("Rerun for failed workstations");

                // Same sequence as above, but targeting only the workstations listed as failed.
                TaskWorkstations workstations = SnapIn.GetWorkstationList(taskWorkstations.Failed);
                Obvilix.Console.SDK.Task newTask = taskHelper.Factory.CreateTask(
                    taskStatus.TaskActionParams.Clone(),
                    workstations,
                    ETaskTense.ETense_Now
                );
                if (newTask == null)
                    return;
                taskHelper.EnqueueTask(newTask);
            }

            // Rerun succeeded workstations
            if (actionTag.IsString && actionTag.String == "ReRunSuccess")
            {
                m_tracer.Trace("Rerun for successful workstations");

                // Same sequence again, targeting the succeeded list. The three tags differ, so at
                // most one branch runs per action.
                TaskWorkstations workstations = SnapIn.GetWorkstationList(taskWorkstations.Succeeded);
                Obvilix.Console.SDK.Task newTask = taskHelper.Factory.CreateTask(
                    taskStatus.TaskActionParams.Clone(),
                    workstations,
                    ETaskTense.ETense_Now
                );
                if (newTask == null)
                    return;
                taskHelper.EnqueueTask(newTask);
            }
        } // OnAction


        #endregion protected methods
    } // class TaskStatusNode
} // end namespace
