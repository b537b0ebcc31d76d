using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.ManagementConsole;
using Obvilix.Console.Common;
using Obvilix.Console.MMC;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Console.SDK.Groups;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// The console half of a load-in: its settings, icons, help, status columns, property pages
    /// and how it handles the actions the console offers for it. The console creates each load-in
    /// once for itself and once for every Core Server connection, which it hands as the load-in's
    /// owner console.
    /// </summary>
    public abstract partial class Loadin
    {
        #region Construction

        protected Loadin()
        {
            Tracer = new Tracing("Loadin", GetType().Name);
        }

        /// <param name="localeToUse">The culture of the load-in's texts.</param>
        /// <param name="allowUI">False where no one sees the load-in's dialogs (the Core Server).</param>
        protected Loadin(CultureInfo localeToUse, bool allowUI)
            : this()
        {
        }

        #endregion

        #region Console half

        protected Tracing Tracer { get; private set; }

        /// <summary>The console connection, once Initialize(ICoreConsole) has run.</summary>
        protected ICoreConsole OwnerConsole { get; private set; }

        public abstract ConsoleLoadinConfiguration ConsoleConfiguration { get; set; }

        public abstract HelpContexts HelpContexts { get; }

        /// <summary>The load-in's help file; empty when it has none.</summary>
        public virtual string HelpFilepath
        {
            get { return String.Empty; }
        }

        /// <summary>The product's icon in several sizes, tagged "16x16", "32x32", ...</summary>
        public abstract IEnumerable<IconInfo> ProductIcons { get; }

        /// <summary>The icons of the product's actions and groups, tagged as they name them.</summary>
        public virtual IEnumerable<IconInfo> ActionIcons
        {
            get { return new IconInfo[0]; }
        }

        /// <summary>The product's columns in the console's workstation lists.</summary>
        public abstract IList<StatusItemInfo> StatusInfo { get; }

        /// <summary>The alerts the product raises, each configurable on the server's alert pages.</summary>
        public virtual IList<AlertModel> AlertModels
        {
            get { return new List<AlertModel>(); }
        }

        /// <summary>The product's property pages, for the server node and for the console.</summary>
        protected virtual IList<CorePropertyPage> PropertyPages
        {
            get { return new List<CorePropertyPage>(); }
        }

        public IList<CoreServerPropertyPage> ServerPropertyPages
        {
            get { return PropertyPages.OfType<CoreServerPropertyPage>().ToList(); }
        }

        public IList<CoreConsolePropertyPage> ConsolePropertyPages
        {
            get { return PropertyPages.OfType<CoreConsolePropertyPage>().ToList(); }
        }

        public virtual void Initialize(ICoreConsole ownerConsole)
        {
            OwnerConsole = ownerConsole;
        }

        /// <summary>
        /// The product's actions offered on a kind of scope node: those that list the node, and
        /// of them the requested ones when actions are requested.
        /// </summary>
        public virtual IList<ActionInfo> GetScopeNodeActions(ConsoleNode nodeType, IList<ActionId> requestedActions)
        {
            return Actions.Where(a => a.ConsoleNodes.Contains(nodeType) && (null == requestedActions || requestedActions.Contains(a.ActionId))).ToList();
        }

        /// <summary>
        /// The actions offered on a group's scope node; the product's scope node actions unless it
        /// tells groups apart.
        /// </summary>
        public virtual IList<ActionInfo> GetScopeNodeActions(ConsoleNode nodeType, IList<ActionId> requestedActions, GroupId group)
        {
            return GetScopeNodeActions(nodeType, requestedActions);
        }

        /// <summary>
        /// The actions for the selected workstations themselves: the product's selected-workstation
        /// actions that fit workstations with an agent (managed) or without one (unmanaged).
        /// </summary>
        public virtual IList<ActionInfo> GetSelectedWorkstationActions(StatusDataResult workstationStatus, bool managed, bool unmanaged)
        {
            ActionAttributes wanted = (managed ? ActionAttributes.WorkstationManaged : ActionAttributes.None)
                                      | (unmanaged ? ActionAttributes.WorkstationUnmanaged : ActionAttributes.None);
            return Actions.Where(a => a.ActionMenu == ActionMenu.ManagedSelectedWorkstationAction && (a.Attributes & wanted) != ActionAttributes.None).ToList();
        }

        /// <summary>
        /// Runs one of the product's actions on the workstations: a task of the action, run now or
        /// as the tense says.
        /// </summary>
        public virtual void HandleWorkstationAction(ActionInfo actionInfo, TaskWorkstations selectedWorkstations, ETaskTense tense)
        {
            TaskActionParams parameters = new TaskActionParams(actionInfo.ActionId);
            parameters.TaskName = actionInfo.DisplayName;
            Task task = OwnerConsole.TaskProcessor.Factory.CreateTask(parameters, selectedWorkstations, tense);
            OwnerConsole.TaskProcessor.EnqueueTask(task);
        }

        /// <summary>Runs an action of the product's own scope nodes.</summary>
        public virtual void HandleProductAction(ActionId actionId)
        {
        }

        /// <summary>Runs an action of the product's own scope nodes, chosen on the node.</summary>
        public void HandleProductAction(ActionInfo actionInfo, ScopeNode node)
        {
            HandleProductAction(actionInfo.ActionId);
        }

        /// <summary>Runs an action on one of the reports of the console.</summary>
        public virtual void HandleReportAction(ActionId actionId, ReportInfo reportInfo)
        {
        }

        /// <summary>Makes one of the product's reports about the workstations.</summary>
        public virtual void GenerateReport(ActionId reportType, List<WorkstationInfo> selectedWorkstations)
        {
        }

        /// <summary>The text of one of the product's events.</summary>
        public virtual string GetEventDescription(int eventId)
        {
            return String.Empty;
        }

        /// <summary>
        /// The text of a status column for a workstation: its value, or the column's text for no
        /// value.
        /// </summary>
        public virtual string GetStatusItemDisplayString(StatusItemInfo columnInfo, WorkstationStatus workstationStatus)
        {
            StatusItem item = workstationStatus[columnInfo.StatusItemId];
            return null == item || null == item.Value || item.Value is DBNull ? columnInfo.NoValueDisplayString : item.Value.ToString();
        }

        #endregion
    }
}
