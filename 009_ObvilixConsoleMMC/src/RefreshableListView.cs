/*
 * A list view for MMC scope nodes that reacts to refresh events from its node and sorts with an
 * MMCListViewSorter. OnInitialize checks whether the node implements IImplementsRefreshComplete or
 * IImplementsRefreshView, subscribes to whichever it finds and records the result in two flags.
 * OnShutdown reads those flags to unsubscribe from exactly the same events. SetAsView is the
 * static entry point: it makes a node display this view type, or a subclass of it, as the node's
 * only view.
 */
using System;
using System.Windows.Forms;
using Microsoft.ManagementConsole;
using System.ComponentModel;
using Obvilix.Console.Common;

namespace Obvilix.Console.MMC
{
    internal class RefreshableListView : CoreListView
    {
        //cache type (execution cost) 
        private bool m_ScopeNodeImplementsOnRefresh = false;
        private bool m_ScopeNodeImplementsReloadable = false;

        //logger
        private Tracing m_tracer = new Tracing("CoreConsole", "MMC3Snapin");
        protected Tracing Tracer
        {
            get
            {
                return m_tracer;
            }
        }

        /// <summary>
        /// debugLineCount records the last step reached, so the logged error says where
        /// initialization stopped. The exception is logged and swallowed. If a step throws, the
        /// steps after it do not run; for example, the sorter may never be assigned.
        /// </summary>
        protected override void OnInitialize(AsyncStatus status)
        {
            int debugLineCount = 0;
            try
            {
                base.OnInitialize(status);
                debugLineCount = 1;
                if (this.ScopeNode is IImplementsRefreshComplete)
                {
                    m_ScopeNodeImplementsOnRefresh = true;
                    debugLineCount = 2;
                }
                debugLineCount = 3;
                if (m_ScopeNodeImplementsOnRefresh)
                {
                    IImplementsRefreshComplete irc = (IImplementsRefreshComplete)ScopeNode;
                    debugLineCount = 4;
                    irc.RefreshComplete += new EventHandler(this.OnScopeRefreshCompleted);
                    debugLineCount = 5;
                }
                else
                {
                    debugLineCount = 6;
                }

                debugLineCount = 7;
                if (this.ScopeNode is IImplementsRefreshView)
                {
                    debugLineCount = 8;
                    m_ScopeNodeImplementsReloadable = true;
                }
                debugLineCount = 9;
                if (m_ScopeNodeImplementsReloadable)
                {
                    debugLineCount = 10;
                    IImplementsRefreshView irc = (IImplementsRefreshView)ScopeNode;
                    debugLineCount = 11;
                    irc.RefreshView += new EventHandler(this.OnReloadView);
                }

                debugLineCount = 12;
                // Sorter is assigned only here, through the private setter.
                this.Sorter = new MMCListViewSorter();
                debugLineCount = 13;
            }
            catch (Exception ex)
            {
                string sMessage = "Got exception in RefreshableListview.OnInitialize";
                sMessage = sMessage + " Exception at debugLineCount: " + debugLineCount.ToString();
                m_tracer.Error(sMessage, ex);
            }
        }

        /// <summary>
        /// Hides the base Sorter with a typed version. The cast throws InvalidCastException if the
        /// base holds a sorter of another type.
        /// </summary>
        new public MMCListViewSorter Sorter
        {
            get
            {
                return (MMCListViewSorter)base.Sorter;
            }
            private set
            {
                base.Sorter = value;
            }
        }

        /// <summary>
        /// A new delegate removes the earlier subscription because .NET delegates compare equal
        /// when their target and method match. Unsubscribing before base.OnShutdown keeps the node
        /// from holding a reference to this view afterwards.
        /// </summary>
        protected override void OnShutdown(SyncStatus status)
        {
            if (m_ScopeNodeImplementsOnRefresh)
            {
                ((IImplementsRefreshComplete)ScopeNode).RefreshComplete -=
                    new EventHandler(this.OnScopeRefreshCompleted);
            }
            
            if (m_ScopeNodeImplementsReloadable)
            {
                ((IImplementsRefreshView)ScopeNode).RefreshView -=
                    new EventHandler(this.OnReloadView);
            }
            base.OnShutdown(status);
        }

        /// <summary>
        /// An empty hook raised by the node's RefreshComplete event. Subclasses override it to
        /// react once a refresh finishes.
        /// </summary>
        protected virtual void OnScopeRefreshCompleted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Handles the node's RefreshView event, which is attached in OnInitialize only when the
        /// node implements IImplementsRefreshView.
        /// </summary>
        public void OnReloadView(object sender, EventArgs e)
        {
            base.SelectScopeNode(ScopeNode);
        }

        /// <summary>
        /// The assertion accepts RefreshableListView itself or any subclass of it. Every existing
        /// view description is cleared, so the node ends up with exactly one view, which is the
        /// default at index 0.
        /// </summary>
        public static void SetAsView(string displayName, MmcListViewOptions options, Type listType, ScopeNode nodeToSetView)
        {
            Tracing tracer = new Tracing("CoreConsole", "MMC3Snapin");
            tracer.Assert(listType.IsSubclassOf(typeof(RefreshableListView)) || listType == typeof(RefreshableListView),
                "SetAsView");

            MmcListViewDescription viewDescription = new MmcListViewDescription();

            viewDescription.DisplayName = displayName;
            viewDescription.Options = options;
            viewDescription.ViewType = listType;

            nodeToSetView.ViewDescriptions.Clear();
            nodeToSetView.ViewDescriptions.Add(viewDescription);
            nodeToSetView.ViewDescriptions.DefaultIndex = 0;
        }

    }
}
