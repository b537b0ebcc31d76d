/*
 * Base class for the snap-in's scope nodes. It gives each node a ConsoleNode kind, a new
 * ScopeNodeId and a tracer, and fills the node's actions pane with actions supplied by loadins.
 * When the node's actions are activated, the pane items are rebuilt through the
 * SelectionActionsPrefab and their events are subscribed. When they are deactivated, the items are
 * cleared and the events unsubscribed. OnAction sends help tags to the snap-in's help and loadin
 * scope-node tags to the matching loadin, and passes anything else to the base class. Node removal
 * is marshalled onto the snap-in thread when it is called from another thread.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Groups;
using Microsoft.ManagementConsole;

namespace Obvilix.Console.MMC
{
    internal class ConsoleScopeNodeBase : ScopeNode, IConsoleScopeNode
    {
        ScopeNodeId m_ScopeNodeId;
        ConsoleNode m_nodeType;

        protected Tracing m_tracer;
        protected bool m_bDisposed;

        /// <summary>
        /// Builds the pane's action items from the loadins and holds their event subscriptions
        /// until ClearNodeActions releases them.
        /// </summary>
        protected SelectionActionsPrefab ActionsManager
        { get; set; }

        public ConsoleNode ConsoleNodeType
        {
            get { return m_nodeType; }
        }

        public new ConsoleSnapin SnapIn
        {
            get { return (ConsoleSnapin)base.SnapIn; }
        }

        public ConsoleScopeNodeBase(ConsoleNode nodeType, String moduleName) : this(nodeType, moduleName, false)
        {
            m_ScopeNodeId = new ScopeNodeId();
        }

        public ConsoleScopeNodeBase(ConsoleNode nodeType, String moduleName, bool bHidePlus) : base(bHidePlus)
        {
            m_tracer = new Tracing("CoreConsole", moduleName);
            m_tracer.Assert(ConsoleNode.Invalid != nodeType, "nodeType != ConsoleNode.Invalid");
            m_tracer.Assert((null != moduleName) && (moduleName.Length > 0), "(null != moduleName) && (moduleName.Length > 0)");

            // This dereferences the snap-in's loadin manager and image index lookup, so base
            // SnapIn must be non-null when the constructor runs.
            ActionsManager = new SelectionActionsPrefab(SnapIn.LoadinManager, SnapIn.GetLoadinImageIndex);
            m_ScopeNodeId = new ScopeNodeId();

            m_nodeType = nodeType;

            // Must come after the m_nodeType assignment, because SetupHelp looks up the help
            // context by node kind. Since SetupHelp is virtual, an override runs here, before any
            // derived constructor body has run.
            SetupHelp();

            // Activation rebuilds the actions pane and deactivation clears it.
            // UnsubscribeFromActionEvents detaches both handlers.
            ActionsActivated += HandleActionsActivated;
            ActionsDeactivated += HandleActionsDeactivated;
        }

        public virtual void CustomizeForLoadins(LoadinManager loadins)
        {
        }

        public virtual GroupInfo GroupInfo
        {
            get { return null; }
        }

        public virtual bool HasGroupInfo
        {
            get { return false; }
        }

        public ScopeNodeId ScopeNodeId
        {
            get { return m_ScopeNodeId; }
        }

        public List<IConsoleScopeNode> ScopeNodeChildren
        {
            get
            {
                // Returns null, not an empty list, when the base Children collection is null.
                // Otherwise it keeps only the children that implement IConsoleScopeNode, taken
                // from an array snapshot.
                List<IConsoleScopeNode> consoleNodes = null;
                if (Children != null)
                {
                    var nodes = Children.ToArray();
                    consoleNodes = new List<IConsoleScopeNode>(nodes.Length + 1);
                    foreach (var node in nodes)
                    {
                        if (node is IConsoleScopeNode)
                        {
                            consoleNodes.Add(node as IConsoleScopeNode);
                        }
                    }
                }
                return consoleNodes;
            }
        }

        public IConsoleScopeNode ScopeNodeParent
        {
            get { return (Parent as IConsoleScopeNode); }
        }

        protected virtual void RefreshNodeActions()
        {
            if (m_bDisposed)
                return;

            // Items are built in a separate collection first. The disposed flag is checked again
            // before they are added, so a node disposed in the meantime gets no new items.
            var itemCollection = new ActionsPaneItemCollection();
            lock (itemCollection.SyncRoot)
            {
                ActionsManager.PopulateScopeNodeActionCollection(itemCollection, ConsoleNodeType, null);
                ActionsManager.SubscribeActionInfoEvents(itemCollection);
            }
            if (!m_bDisposed)
            {
                lock (ActionsPaneItems.SyncRoot)
                {
                    ActionsPaneItems.SafeAddRange(itemCollection);
                }
            }
        }

        protected virtual void UnsubscribeFromActionEvents()
        {
            ActionsDeactivated -= HandleActionsDeactivated;
            ActionsActivated -= HandleActionsActivated;
        }

        protected virtual void ClearNodeActions()
        {
            // Pane items are removed before the action info events are unsubscribed, which
            // reverses the order used in RefreshNodeActions.
            lock (ActionsPaneItems.SyncRoot)
            {
                ActionsPaneItems.Clear();
            }
            ActionsManager.UnsubscribeActionInfoEvents();
        }


        protected override void OnAction(Microsoft.ManagementConsole.Action action, AsyncStatus status)
        {
            // The cast throws InvalidCastException if an action's Tag is not a
            // CoreConsoleActionTag, so every action on these nodes must carry one.
            var coreConsoleActionTag = (CoreConsoleActionTag)action.Tag;
            if (coreConsoleActionTag.IsHelpAction)
            {
                SnapIn.ShowHelp(coreConsoleActionTag.String);
                return;
            }

            if (coreConsoleActionTag.IsLoadinScopeNodeAction)
            {
                var actionInfo = coreConsoleActionTag.ActionInfo;
                // Finds the loadin by the action's product id and lets it handle the action, with
                // this node as context.
                var loadin = SnapIn.LoadinManager.FindLoadin(actionInfo.ProductId);
                loadin.HandleProductAction(actionInfo, this);
                return;
            }
            base.OnAction(action, status);
        }

        protected virtual List<Loadin> LoadinInfo
        {
            get
            {
                return SnapIn.Loadins;
            }
        }

        protected virtual void SetupHelp()
        {
            // Only the first loadin's help contexts are used. With no loadins, HelpTopic keeps its
            // default.
            if (LoadinInfo.Count > 0)
            {
                string helpContext = LoadinInfo[0].HelpContexts.GetHelpContext(m_nodeType);
                HelpTopic = helpContext;
            }
        }

        void HandleActionsDeactivated(object sender, EventArgs args)
        {
            try
            {
                // ClearNodeActions takes this same lock again. Monitor locks are reentrant, so
                // nesting them on one thread does not block. Nodes without a parent are left
                // alone, and failures are only logged.
                lock (ActionsPaneItems.SyncRoot)
                {
                    if (Parent != null)
                    {
                        ClearNodeActions();
                    }
                }
            }
            catch (System.Exception e)
            {
                m_tracer.Error("Error deactivating scope node actions for " + DisplayName, e);
            }

        }

        void HandleActionsActivated(object sender, EventArgs args)
        {
            try
            {
                lock (ActionsPaneItems.SyncRoot)
                {
                    // Exceptions while rebuilding the actions are logged rather than rethrown, so
                    // they do not reach the event's caller.
                    RefreshNodeActions();
                }
            }
            catch (System.Exception e)
            {
                m_tracer.Error("Error activating scope node actions for " + DisplayName, e);
            }
        }

        ConsoleScopeNodeBase()
        {
            // Hide no-parameter constructor
        }

        protected void DeleteThisNode()
        {
            try
            {
                // A call from a thread other than the snap-in's is marshalled through Invoke. Any
                // exception is logged and then rethrown to the caller.
                if (SnapIn.InvokeRequired)
                {
                    SnapIn.Invoke(new MmcInvokeDelegate(DeleteThisNodeMethod));
                }
                else
                {
                    DeleteThisNodeMethod();
                }
            }
            catch (Exception ex)
            {
                m_tracer.Error("Got Exception in ConsoleScopeNode.DeleteThisNode()", ex);
                throw ex;
            }
        }

        protected virtual void DeleteThisNodeMethod()
        {
            // Removes the node from its parent's Children, so the node must have a parent.
            Parent.Children.Remove(this);
        }

        #region IConsoleScopeNode Members


        /// <summary>
        /// These explicit implementations expose the base ScopeNode's DisplayName and Tag through
        /// the interface.
        /// </summary>
        string IConsoleScopeNode.DisplayName
        {
            get { return DisplayName; }
        }

        object IConsoleScopeNode.Tag
        {
            get { return Tag; }
        }

        #endregion

        /// <summary>
        /// Parameterless delegate used to pass DeleteThisNodeMethod to SnapIn.Invoke.
        /// </summary>
        public delegate void MmcInvokeDelegate();

    }
}
