/*
 * HTML result view tied to its scope node's RefreshView event. When the node fires the event, the
 * view reselects the node so it redraws. On init it subscribes and registers with the snap-in, and
 * on shutdown it unsubscribes. SetAsView installs this view type as the node's only view
 * description.
 */
using Microsoft.ManagementConsole;

using Obvilix.Console.Common;
using System;

namespace Obvilix.Console.MMC
{
    internal class RefreshableHtmlView : CoreHtmlView
    {

        protected override void OnInitialize(AsyncStatus status)
        {
            base.OnInitialize(status);

            (this.ScopeNode as IImplementsRefreshView).RefreshView += new EventHandler(OnReloadView);

            (this.ScopeNode.SnapIn as ConsoleSnapin).RegisterScopeNodeHtmlView(this);
        }

        /// <summary>
        /// The new delegate removes the earlier one because delegates with the same target and
        /// method compare equal.
        /// </summary>
        protected override void OnShutdown(SyncStatus status)
        {
            (this.ScopeNode as IImplementsRefreshView).RefreshView -= new EventHandler(OnReloadView);
            base.OnShutdown(status);
        }

        /// <summary>
        /// Reselecting the node makes the console show the node's current default view description
        /// again.
        /// </summary>
        public void OnReloadView(object sender, EventArgs e)
        {
            // Just refresh the view
            base.SelectScopeNode(this.ScopeNode);
        }

        // This function sets what object should be displayed in this view when the ScopeNode is selected.
        public static void SetAsView(string displayName, string fullHtmlFilePath, ScopeNode nodeToSetView)
        {
            SetAsViewType(displayName, fullHtmlFilePath, nodeToSetView, typeof(RefreshableHtmlView));
        }

        /// <summary>
        /// Protected static, so derived views can install their own type with the same
        /// single-description setup.
        /// </summary>
        protected static void SetAsViewType(string displayName, string fullHtmlFilePath, ScopeNode nodeToSetView, Type viewType)
        {
            HtmlViewDescription hvd = new HtmlViewDescription();
            hvd.DisplayName = displayName;
            // new Uri needs an absolute path or URI, such as a full file path; a relative path
            // throws.
            hvd.Url = new Uri(fullHtmlFilePath);

            hvd.ViewType = viewType;

            // The lock keeps Clear, Add and setting DefaultIndex together against other code
            // locking the same collection. Index 0 is the only entry.
            lock (nodeToSetView.ViewDescriptions)
            {
                nodeToSetView.ViewDescriptions.Clear();
                nodeToSetView.ViewDescriptions.Add(hvd);
                nodeToSetView.ViewDescriptions.DefaultIndex = 0;
            }
        }
    }
}
