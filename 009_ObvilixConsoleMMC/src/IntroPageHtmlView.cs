/*
 * Intro page HTML view that adds a Refresh action to the actions pane. When it is invoked, the
 * root node rebuilds its intro page HTML; the reload itself comes from the refreshable base view.
 */
using System;
using System.Text;
 
using Microsoft.ManagementConsole;

using Obvilix.Console.Common;

namespace Obvilix.Console.MMC
{
    class IntroPageHtmlView : RefreshableHtmlView
    {        
        private string refreshPage = ConsoleResourceMgr.GetString("tag_ipv_Refresh");

        protected override void OnInitialize(AsyncStatus status)
        {
            base.OnInitialize(status);
            this.ActionsPaneItems.Add(new Microsoft.ManagementConsole.Action(refreshPage/*DisplayName*/, refreshPage/*Description*/, -1, new CoreConsoleActionTag("refresh")));
        }

        protected override void OnAction(Microsoft.ManagementConsole.Action action, AsyncStatus status)
        {
            CoreConsoleActionTag tag = (CoreConsoleActionTag)action.Tag;
            // The cast requires the view's node to be a ConsoleRootNode. base.OnAction runs for
            // every action, including the refresh.
            if ((tag.IsString) && (tag.String == "refresh"))
            {
                ConsoleRootNode scopeNode = (ConsoleRootNode)this.ScopeNode;
                scopeNode.RefreshHtmlIntoPage(false);
            }

            base.OnAction(action, status);
        }
    }

}
