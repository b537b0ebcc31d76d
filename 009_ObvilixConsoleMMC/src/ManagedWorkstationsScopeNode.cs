/*
 * Builds the scope node for the managed-workstations group, whose filter is read from
 * GroupsManager using a fixed group id. Refresh is offered unless the console configuration turns
 * workstation-view refresh off. When at least the configured number of loadins are present,
 * CustomizeForLoadins adds one product-specific child node for each loadin that is not a core
 * loadin.
 */
using System.Collections.Generic;

using Microsoft.ManagementConsole;

using Obvilix.Common.Groups;
using Obvilix.Common.Loadins;

using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Groups;

namespace Obvilix.Console.MMC
{
    class ManagedWorkstationsScopeNode : FilteredWorkstationsScopeNode
    {
        public ManagedWorkstationsScopeNode(ConsoleNode nodeType, CoreServerNode serverNode) :
            base(nodeType, serverNode, ConsoleConstants.ConsoleUI, true, true)
        {
            string displayName = ConsoleResourceMgr.GetString("tag_wn_ManagedWorkstationsNodeName");
            int iconId = 24;

            // GroupId must be assigned before the GetGroupInfo call below, which looks up the
            // filter by it.
            m_groupId = new GroupId(ConsoleConstants.ManagedWorkstationsGroupId);
            SetupIcon(iconId, iconId);
            SetupScopeNode(displayName, typeof(FilteredWorkstationsListView), StandardVerbs.Refresh, false);

            if (!ConsoleConfig.EnableWorkstationViewRefresh)  //##H1
            {
                // Refresh is added by SetupScopeNode and taken off again when the configuration
                // turns workstation-view refresh off.
                EnabledStandardVerbs &= ~StandardVerbs.Refresh;
            }

            GroupInfo groupInfo = CoreClient.GroupsManager.GetGroupInfo(GroupId);
            Filter = groupInfo.Filter; //##B63
        }

        public override Dictionary<FilterMatchReason, int> GetIcons()
        {
            // All three match reasons map to the same icon index.
            return new Dictionary<FilterMatchReason, int>() { 
                {FilterMatchReason.Workstation, 49}, 
                {FilterMatchReason.DomainOrWorkgroup, 49},
                {FilterMatchReason.Subnet, 49}
            };
        }

        public override void CustomizeForLoadins(LoadinManager loadins)
        {
            // The count includes core loadins. For example, with a threshold of 3, five loadins of
            // which two are core gives three product child nodes, while two loadins give none.
            if (loadins.Loadins.Count < ConsoleConfig.MinNumLoadinsForAutoProductSubmenus)
            {
                return;
            }

            Dictionary<string, string> statusItemLabels = new Dictionary<string, string>();
            List<StatusItemInfo> statusItemInfo = new List<StatusItemInfo>();
            // GetStatusItemInfoList fills statusItemLabels through its ref parameter; the label
            // keys are passed on to every product node.
            statusItemInfo.AddRange(ServerNode.GetStatusItemInfoList(ref statusItemLabels).Keys);

            foreach (Loadin loadin in loadins.Loadins)
            {
                if (loadins.IsCoreLoadin(loadin))
                {
                    // Core Loadins have time-tested custom nodes
                    continue;
                }

                // The image index is found by the product id plus ":16x16ProductIcon".
                int iconIndex = SnapIn.GetLoadinImageIndex(loadin.ProductInfo.ProductId + ":16x16ProductIcon");

                Children.Add(new ProductSpecificScopeNode(loadin.ProductInfo.DisplayName, iconIndex, loadin.ProductInfo.ProductId, ServerNode, statusItemLabels.Keys));
            }
        }
    }
}
