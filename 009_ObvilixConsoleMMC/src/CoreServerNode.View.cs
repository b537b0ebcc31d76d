/*
 * Displays a server node's connection state in an MMC message view. Refresh arguments carry a
 * title, message, icon and an optional connect status whose presence means a connection is in
 * progress. The view draws the node's last stored arguments on show and on reload, and a polling
 * loop adds a progress percentage until arguments without a status arrive.
 */
using System;
using System.Threading;
using Obvilix.Common.Loadins;
using Microsoft.ManagementConsole;

namespace Obvilix.Console.MMC
{
    internal class CoreServerRefreshEventArgs : EventArgs
    {
        public CoreServerRefreshEventArgs(string title, string message, MessageViewIcon icon, CoreServiceConnectStatus status)
        {
            Title = title;
            Message = message;
            Icon = icon;
            Status = status;
        }

        public string Title { get; private set; }
        public string Message { get; private set; }
        public MessageViewIcon Icon { get; private set; }

        public CoreServiceConnectStatus Status { get; private set; }
        public Boolean Connecting { get { return Status != null; } }
    }

    /// <summary>
    /// represent a CoreServerNode
    /// </summary>
    internal class CoreServerNodeView : RefreshableMessageView
    {
        public new CoreServerNode ScopeNode
        {
            get { return (CoreServerNode) base.ScopeNode; }
        }

        private System.Threading.Thread ConnectingThread { get; set; }

        protected override void OnShow()
        {
            base.OnShow();
            OnReloadView(ScopeNode, ScopeNode.LastViewRefreshArgs);
        }

        protected override void OnReloadView(object sender, EventArgs e)
        {
            // Only this type raised by the view's own node is drawn directly; anything else goes
            // to the base reload.
            if (e is CoreServerRefreshEventArgs && sender == ScopeNode)
            {
                var args = (CoreServerRefreshEventArgs) e;
                base.Update(args.Title, args.Message, args.Icon);
            }
            else
                base.OnReloadView(sender, e);
        }

        private void WhileConnecting()
        {
            try
            {
                CoreServerRefreshEventArgs args;
                // Re-reads the node's latest arguments each pass, so the loop ends once they carry
                // no status.
                while ((args = ScopeNode.LastViewRefreshArgs).Connecting)
                {
                    var status = args.Status;
                    if (status.TotalWork > 0)
                    {
                        // Scaling by 99 keeps progress below 100%; 5 of 10 gives (int)49.5 = 49.
                        var percent = (int) (status.WorkCompleted*99.0/status.TotalWork);
                        Update(Title, String.Format("{0}... \n\n{1} {2}%", 
                                ScopeNode.LastViewRefreshArgs.Message, 
                                status.Message,
                                percent), IconId);
                    }
                    Thread.Sleep(200);
                }
            }
            finally
            {
                // Runs even if an update throws, redrawing the final arguments and clearing
                // ConnectingThread.
                OnReloadView(ScopeNode, ScopeNode.LastViewRefreshArgs);
                ConnectingThread = null;
            }
        }
    }
}
