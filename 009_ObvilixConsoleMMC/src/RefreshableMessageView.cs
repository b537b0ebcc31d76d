/*
 * Message result view that reloads itself when its scope node raises RefreshView, subscribing on
 * init and unsubscribing on shutdown. SetAsView replaces the node's view descriptions with a
 * single message description. ReportNode uses it for the in-progress report display until the HTML
 * report replaces it.
 */
using Microsoft.ManagementConsole;

using Obvilix.Console.Common;
using System;

namespace Obvilix.Console.MMC
{
    internal class RefreshableMessageView : CoreMessageView
    {
        public RefreshableMessageView()
            : base()
        {
        }

        protected override void OnInitialize(AsyncStatus status)
        {
            base.OnInitialize(status);

            (this.ScopeNode as IImplementsRefreshView).RefreshView += new EventHandler(OnReloadView);
        }

        protected override void OnShutdown(SyncStatus status)
        {
            (this.ScopeNode as IImplementsRefreshView).RefreshView -= new EventHandler(OnReloadView);
            base.OnShutdown(status);
        }

        /// <summary>
        /// Virtual, so subclasses can change the reload. By default the node is reselected so the
        /// console picks up a changed default view.
        /// </summary>
        protected virtual void OnReloadView(object sender, EventArgs e)
        {
            // Just refresh the view
            base.SelectScopeNode(this.ScopeNode);
        }

        // This function sets what object should be displayed in this view when the ScopeNode is selected.
        public static void SetAsView(string title, string bodyText, MessageViewIcon icon, ScopeNode nodeToSetView)
        {                       
            MessageViewDescription mvd = new MessageViewDescription();
            mvd.Title = title;
            mvd.BodyText = bodyText;
            mvd.IconId = icon;
            mvd.ViewType = typeof(RefreshableMessageView);
            mvd.DisplayName = title;

            nodeToSetView.ViewDescriptions.Clear();
            nodeToSetView.ViewDescriptions.Add(mvd);
            nodeToSetView.ViewDescriptions.DefaultIndex = 0;
        }
    }
}
