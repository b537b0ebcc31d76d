using System.Linq;
using Microsoft.ManagementConsole;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Groups;
using Obvilix.Console.DataStore;

namespace Obvilix.Console.MMC
{
    internal class ProductGroupListView : FilteredWorkstationsListView
    {
        public ProductGroupScopeNode ScopeNode { get { return (ProductGroupScopeNode)base.ScopeNode; } }

        /// <summary>
        /// When the group lists visible status items, only those columns are shown and the product
        /// check below is skipped.
        /// </summary>
        protected override bool AddStatusColumn(StatusItemInfo statusItemInfo)
        {
            GroupInfo groupInfo = GetGroupInfo();

            //a list view can only have the columns whose order and visible properties is set.
            if (groupInfo.VisibleStatusItems.Count > 0)
            {
                //then the iterm can only be tracked as a status icon when explicity mentioned in the group info
                return groupInfo.VisibleStatusItems.Contains(statusItemInfo.StatusItemId);
            }

            // Otherwise the column is shown only for core or this group's product items that the
            // base class also accepts.
            return (statusItemInfo.StatusItemId.ProductId == ObvilixCoreConstants.CoreLoadinProductId || statusItemInfo.StatusItemId.ProductId == ScopeNode.Product) && base.AddStatusColumn(statusItemInfo);
        }
        
        protected override void LvSetSelectionStandardVerbs(bool bManaged)
        {
            // Copy and Delete are removed after the base class sets the verbs, so the base cannot
            // turn them back on.
            base.LvSetSelectionStandardVerbs(bManaged);

            // Copy should not be allowed
            SelectionData.EnabledStandardVerbs = SelectionData.EnabledStandardVerbs & (~StandardVerbs.Copy);

            // Delete should not be allowed
            SelectionData.EnabledStandardVerbs = SelectionData.EnabledStandardVerbs & (~StandardVerbs.Delete);
        }

        private GroupInfo GetGroupInfo()
        {
            return CoreClient.GroupsManager.GetGroupInfo(ScopeNode.GroupId);
        }
    }
}
