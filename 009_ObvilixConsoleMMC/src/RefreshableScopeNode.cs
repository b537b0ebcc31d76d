using System;
using System.Threading;
using Microsoft.ManagementConsole;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC
{
    /// <Summary>
    /// RefreshableScopeNode is an abstract class that simplifies updating
    /// a scope node based on external events.  The most common reason for
    /// updating a scope node is to reflect a state change in the server with
    /// which it is associated.
    /// RefreshableScopeNode provides the scope node a way to indicate to the
    /// Snap-in, and thus MMC, that it has been refreshed (refreshing usually)
    /// causes a change in the size of the result pane.
    /// RefreshableScopeNode fires two public events.  
    /// The "RefreshViewEvent" is an indication that the contents of the results view
    /// have changed.  Users of this class should reset the stats and contents of 
    /// any result pane views associated with this scope node.
    /// The "RefreshCompleteEvent" is an indication that the refreshing operation
    /// has finished and the caller can activate menu items, result view verbs, etc.
    /// </Summary>
    internal class RefreshableScopeNode : ConsoleScopeNode, IImplementsRefreshView, IImplementsRefreshComplete
    {
        #region MemberVariables

        /// <summary>
        /// Cycles 0..9 and is reported as a step out of 10, so the progress wraps around instead of
        /// reaching the end.
        /// </summary>
        private int m_progressIncrement;

        private AsyncStatus m_NodeRefreshAsyncStatus;

        private CustomStatus m_NodeRefreshCustomStatus;

        private bool m_bRequiresStatusCallOnExpand;

        private bool m_bNodeHasBeenExpanded;

        private EventManager m_refreshViewThreadSafeEvent = new EventManager();

        private EventManager m_refreshCompleteThreadSafeEvent = new EventManager();

        // cache of ScopeNode DisplayName while refreshing to indicate this node is refreshing.
        private String m_prevScopeNodeLabel = "";

        protected bool m_bAmRefreshing;

        protected object m_refreshableScopeNodeSynchObj = new object();

        #endregion

        #region CoreNode Operations

        #region Construction

        public RefreshableScopeNode(ConsoleNode nodeType, CoreServerNode serverNode, string moduleName) :
            this(nodeType, serverNode, moduleName, false)
		{ 
		}

        public RefreshableScopeNode(ConsoleNode nodeType, CoreServerNode serverNode, string moduleName, bool bHidePlus) :
            base(nodeType, serverNode, moduleName, bHidePlus)
        {
            InitializeScopeNode();
        }

        #endregion

        #region Properties

        public event EventHandler RefreshView
        {
            add
            {
                m_refreshViewThreadSafeEvent.Handlers += value;
            }
            remove
            {
                m_refreshViewThreadSafeEvent.Handlers -= value;
            }
        }

        #endregion

        #region IImplementsRefreshView and IImplementsRefreshCompleteMembers

        public event EventHandler RefreshComplete
        {
            add
            {
                m_refreshCompleteThreadSafeEvent.Handlers += value;
            }
            remove
            {
                m_refreshCompleteThreadSafeEvent.Handlers -= value;
            }
        }
		#endregion

        #region Java-esque method overrides
        #endregion

        #endregion

        #region CoreScopeNode Operations

        #region Java-esque method overrides
        /// <summary>
        /// If a refresh began before the first expand, its status was deferred. It starts now on
        /// the expand's AsyncStatus, with an empty title.
        /// </summary>
        protected override void OnExpand(AsyncStatus status)
        {
            m_tracer.Trace("in OnExpand");
            base.OnExpand(status);
            m_bNodeHasBeenExpanded = true;
            if (m_bRequiresStatusCallOnExpand)
            {
                m_bRequiresStatusCallOnExpand = false;
                StartRefreshAsyncStatus(status,"");
            }
        }
        #endregion

        protected delegate Boolean BeginScopeNodeRefreshDelegate(AsyncStatus status, String scopeNodeLabel, String statusMessage);
        /// <summary>
        /// Returns false and changes nothing if a refresh is already under way. EndScopeNodeRefresh
        /// resets the state unconditionally, so only a caller that got true here should call it.
        /// </summary>
        protected bool BeginScopeNodeRefresh(AsyncStatus status, String scopeNodeLabel, String statusMessage)
        {
            Boolean success = false;

            try
            {
                m_tracer.Trace("in BeginScopeNodeRefresh");
                if (SnapIn.InvokeRequired)
                {
                    // Runs on the snap-in thread so the flag, DisplayName and verbs change there,
                    // and hands the result back to a caller on another thread.
                    return (Boolean)SnapIn.Invoke(new BeginScopeNodeRefreshDelegate(BeginScopeNodeRefresh), new object[] { status, scopeNodeLabel, statusMessage });
                }
                else
                {
                    // Marking the node as refreshing is synchronized to prevent a race
                    // condition between the UI thread executing
                    // BeginScopeNodeRefresh() and an event handler thread.
                    lock (m_refreshableScopeNodeSynchObj)
                    {
                        success = ! m_bAmRefreshing;
                        if (success)
                        {
                            // set "is refreshing" state
                            m_bAmRefreshing = true;
                            m_progressIncrement = 0;
                            // toggle off Snap-in resource
                            // we can refresh contents only once at time --
                            // we can rename only when we are not refreshing displayed data
                            this.EnabledStandardVerbs &= ~StandardVerbs.Rename;

                            // DisplayName now shows the refresh label. EndScopeNodeRefresh
                            // restores the saved name, so a rename made during the refresh would
                            // be lost, which is why Rename is turned off above.
                            m_prevScopeNodeLabel = this.DisplayName;
                            this.DisplayName = scopeNodeLabel;

                            StartRefreshAsyncStatus(status, statusMessage);
                        }

                    }

                }
            }
            catch (Exception exc)
            {
                m_tracer.Error("Got exception in BeginScopeNodeRefresh()", exc);
                throw exc;
            }

            return success;
        }

        protected delegate void IncrementRefreshProgressDelegate(string progressText);
        protected void IncrementRefreshProgress(string progressText)
        {
            try
            {
                if (SnapIn.InvokeRequired)
                {
                    SnapIn.Invoke(new IncrementRefreshProgressDelegate(IncrementRefreshProgress), new object[] { progressText });
                }
                else
                {
                    // Calls made outside a refresh are ignored because m_bAmRefreshing is false.
                    lock (m_refreshableScopeNodeSynchObj)
                    {
                            
                        // ignore the request if we have been disabled
                        if (m_bAmRefreshing)
                        {
                            // For example, the tenth call after a start takes the value from 9
                            // back to 0.
                            m_progressIncrement = (m_progressIncrement + 1) % 10;

                            // Before the node has been expanded neither status object exists, so
                            // nothing is reported.
                            if (m_NodeRefreshAsyncStatus != null)
                            {
                                m_NodeRefreshAsyncStatus.ReportProgress(m_progressIncrement, 10, progressText);
                            }

                            if (m_NodeRefreshCustomStatus != null)
                            {
                                m_tracer.Trace(String.Format("Custom Status: Updating progress on '{0}' node to '{1}'",
                                    this.DisplayName,
                                    progressText));
                                m_NodeRefreshCustomStatus.ReportProgress(m_progressIncrement, 10, progressText);
                            }
                        }
                    }
                }
            }
            catch (ThreadAbortException threadAbortException)
            {
                // The runtime raises a ThreadAbortException again at the end of this catch block,
                // so it is only traced here.
                m_tracer.Trace("Got Exception in IncrementRefreshProgress(). Exception message: " + threadAbortException.Message);
            }
            catch (Exception exc)
            {
                m_tracer.Error("Got Exception in IncrementRefreshProgress()", exc);
                throw exc;
            }
        }


        protected delegate void EndScopeNodeRefreshDelegate(string refreshDoneMsg);
        ////
        // enables Snap-in resources.
        protected void EndScopeNodeRefresh(string refreshDoneMsg)
        {
            m_tracer.Trace("Entered EndScopeNodeRefresh. RefreshDoneMsg = " + refreshDoneMsg);
            try
            {
                if (SnapIn.InvokeRequired)
                {
                    SnapIn.Invoke(new EndScopeNodeRefreshDelegate(EndScopeNodeRefresh), new object[] { refreshDoneMsg });
                }
                else
                {
                    m_tracer.Assert(refreshDoneMsg != null, "EndScopeNodeRefresh");
                    // A null message is only asserted against, then replaced by an empty string.
                    if (refreshDoneMsg == null) refreshDoneMsg = "";

                    lock (m_refreshableScopeNodeSynchObj)
                    {
                            // Clears a pending expand request so that a later first expand does
                            // not start a status for a refresh that is already over.
                            m_bRequiresStatusCallOnExpand = false;

                            if (m_NodeRefreshAsyncStatus != null)
                            {
                                // Completing here closes the status that EnableManualCompletion
                                // kept open after OnExpand returned.
                                m_NodeRefreshAsyncStatus.Complete(refreshDoneMsg, true);
                                m_NodeRefreshAsyncStatus = null;
                            }

                            if (m_NodeRefreshCustomStatus != null)
                            {
                                m_NodeRefreshCustomStatus.Complete(refreshDoneMsg, true);
                                m_NodeRefreshCustomStatus = null;
                            }

                            m_tracer.Assert(m_bAmRefreshing, "RefreshableScopeNode is not refreshing but should be");

                            m_bAmRefreshing = false;

                            this.DisplayName = m_prevScopeNodeLabel;

                            // enable Snap-in resource
                            this.EnabledStandardVerbs |= StandardVerbs.Rename;
                    }
                }
            }
            catch (Exception exc)
            {
                // A ThreadAbortException is neither logged nor rethrown here, and the runtime
                // re-raises it after this block.
                if (exc is ThreadAbortException == false)
                {
                    m_tracer.Error("Got Exception in EndScopeNodeRefresh", exc);
                    throw exc;
                }
            }
        }
        #endregion

        #region Java inspired methods

        protected void FireRefreshViewEvent()
        {
            m_refreshViewThreadSafeEvent.FireEvent(this);
        }

        protected void FireRefreshCompleteEvent()
        {
            m_refreshCompleteThreadSafeEvent.FireEvent(this);
        }

        private delegate void StartRefreshAsyncStatusDelegate(AsyncStatus status, String statusMessage);

        private void StartRefreshAsyncStatus(AsyncStatus status, string statusMessage)
        {
            try
            {
                if (SnapIn.InvokeRequired)
                {
                    SnapIn.Invoke(new StartRefreshAsyncStatusDelegate(StartRefreshAsyncStatus), new object[] { status, statusMessage });
                }
                else
                {
                    // A status can only be shown once the node has been expanded. Before that only
                    // the flag is set, and OnExpand starts the status later.
                    if (m_bNodeHasBeenExpanded)
                    {
                        // No need to lock here if only used locally.
                        if (status != null)
                        {
                            // Manual completion keeps the status open after OnExpand returns,
                            // until EndScopeNodeRefresh completes it.
                            status.EnableManualCompletion(); 
                            status.Title = statusMessage;
                            m_NodeRefreshAsyncStatus = status;

                            m_progressIncrement = 0;
                        }
                        else if (m_NodeRefreshCustomStatus == null)
                        {
                            // With no AsyncStatus, a CustomStatus is created only when none is
                            // running, so repeated calls reuse the same one.
                            m_NodeRefreshCustomStatus = new CustomStatus();
                            m_NodeRefreshCustomStatus.Title = statusMessage;
                            m_NodeRefreshCustomStatus.Start(this);
                            m_progressIncrement = 0;
                        }
                    }
                    else
                    {
                        m_bRequiresStatusCallOnExpand = true;
                    }
                }
            }
            catch (Exception exc)
            {
                m_tracer.Error("Got Exception in StartRefreshAsyncStatus.", exc);
                throw exc;
            }
        }

        #endregion

        #region Private Stuff

        #endregion

        #region Construction
        /// <summary>
        /// Marks the node as refreshing so the assertion in EndScopeNodeRefresh holds, then lets
        /// that method reset it to idle. The current name is saved so the restore leaves it
        /// unchanged, and Rename ends up enabled. The node has not been expanded yet, so no status
        /// is involved.
        /// </summary>
        private void InitializeScopeNode()
        {
            // in case it throws, initialize state 
            m_bAmRefreshing = true;

            m_prevScopeNodeLabel = this.DisplayName;

            // call this function to reset the refreshing state and enable the node's verbs.
            EndScopeNodeRefresh("");
        }
        #endregion

    }
}
