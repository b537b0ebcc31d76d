/*
 * Lists the workstations that match a group's filter for MMC scope nodes built from discovered
 * data, and refreshes their online status. GetGroupContents reads status data through the group's
 * filter from GroupsManager. OnRefresh first starts an online-status update, then publishes an
 * Update filter event. The update reads the matching workstation ids on the calling thread and
 * does the status check on the thread pool. MakeErrorView moves itself to the snap-in thread
 * before it touches the view.
 */
using System;
using System.Collections.Generic;

using Microsoft.ManagementConsole;

using Obvilix.Console.Common;
using Obvilix.Console.DataStore;
using Obvilix.Console.MMC;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;

namespace Obvilix.Console.MMC
{
    abstract class DiscoveredWorkstationsScopeNode : FilteredWorkstationsScopeNode
    {
        public DiscoveredWorkstationsScopeNode(ConsoleNode nodeType, CoreServerNode serverNode, string moduleName, bool bHidePlus, bool bEnableGroupActions) :
            base(nodeType, serverNode, moduleName, bHidePlus, bEnableGroupActions)
        {
        }

        /// <summary>
        /// Uses the filter stored for GroupId in GroupsManager, not the node's own Filter property,
        /// and returns status data for every workstation that passes it. The data store is disposed
        /// once the result has been read.
        /// </summary>
        protected override StatusDataResult GetGroupContents()
        {
            using (FilteredDataStoreAccess dataStore = CoreClient.CreateFilteredDataStore())
            {
                dataStore.Filter = CoreClient.GroupsManager.GetGroupInfo(GroupId).Filter;
                StatusDataResult statusDataResult = dataStore.GetStatusDataAll();
                return statusDataResult;
            }
        }

        /// <summary>
        /// The online-status work is only queued here, so the Update filter event can be published
        /// before that work has finished.
        /// </summary>
        protected override void OnRefresh(AsyncStatus status)
        {
            UpdateWksOnlineStatus();
            PublishFilterChangedEvent(new FilterChangedEventArgs(FilterChangeType.Update));
        }

        protected void MakeErrorView(string title, string message)
        {
            // Views and scope selection must be changed on the snap-in thread, so a call from any
            // other thread re-invokes this method there with the same arguments and returns.
            if (SnapIn.InvokeRequired)
            {
                SnapIn.Invoke(new Action<string, string>(MakeErrorView), new object[] { title, message });
                return;
            }

            RefreshableMessageView.SetAsView(title, message, MessageViewIcon.Error, this);
            // Selecting the node again makes MMC show the message view that was just set.
            SnapIn.SelectScopeNode(this);
        }

        private void UpdateWksOnlineStatus()
        {
            List<WorkstationId> wksIdList;
            using (FilteredDataStoreAccess dataStore = CoreClient.CreateFilteredDataStore())
            {
                // Uses the node's current Filter, so the ids collected are the workstations this
                // node shows right now.
                dataStore.Filter = Filter;
                wksIdList = dataStore.GetAllWorkstations();
                // The online check runs on the thread pool with its own data store, since
                // dataStore is disposed when this using block ends.
                System.Threading.ThreadPool.QueueUserWorkItem(delegate(object state)
                    {
                        using (FilteredDataStoreAccess wksDataStore = CoreClient.CreateFilteredDataStore())
                        {
                            // The worker applies the same Filter to its new store and passes in
                            // the wksIdList read above, so it checks exactly the ids collected
                            // under that filter.
                            wksDataStore.Filter = Filter;
                            UpdateWksOnlineStatus(wksDataStore, wksIdList);
                        }
                    });
            }
        }
    }
}
