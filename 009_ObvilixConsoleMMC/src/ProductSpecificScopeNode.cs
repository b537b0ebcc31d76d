/*
 * Scope node for one product's workstation group, identified by a GroupId built from the product's
 * Guid. Its filter comes from the GroupsManager entry for that id, and a DbStructChanged filter
 * event is published once the filter is set. The actions pane adds a Properties entry, and
 * choosing it opens the server node's property sheet on the loadins pages, preselecting the first
 * server page of the matching loadin.
 */
using System;
using System.Linq;
using Microsoft.ManagementConsole;
using Microsoft.ManagementConsole.Advanced;
using Obvilix.Console.SDK;
using Obvilix.Console.Common;
using Obvilix.Console.SDK.Groups;
using Obvilix.Console.DataStore;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// Custom node for Loadins, overrides some basic functionality from the WorkstationGroup, which only
    /// uses .Net Console.
    /// </summary>
    internal class ProductSpecificScopeNode : FilteredWorkstationsScopeNode
    {
        public ProductSpecificScopeNode(string sName, int iconIndex, ProductId productId, CoreServerNode serverNode, System.Collections.Generic.Dictionary<string, string>.KeyCollection mapLoadins)
            : base(ConsoleNode.ProductGroup, serverNode, "ConsoleUI", true, true)
        {
            m_tracer.Trace("Constructing ProductSpecificScopeNode for node: " + sName + " ProductId: " + productId.ToString());

            // A new ProductId is built from the argument rather than keeping the caller's
            // instance.
            m_productId = new ProductId(productId);
            m_groupId = new GroupId(productId.Guid);

            SetupIcon(iconIndex, iconIndex);

            SetupScopeNode(sName, typeof(FilteredWorkstationsListView), StandardVerbs.Refresh, false /* provide delete verb */);
            // The Refresh verb offered by SetupScopeNode is removed again when the configuration
            // disables workstation view refresh.
            if (ConsoleConfig.EnableWorkstationViewRefresh == false)
            {
                EnabledStandardVerbs &= ~StandardVerbs.Refresh;
            }

            // The lookup relies on the GroupId assigned above from the product Guid.
            GroupInfo groupInfo = CoreClient.GroupsManager.GetGroupInfo(this.GroupId);

            Filter = groupInfo.Filter;

            PublishFilterChangedEvent(new FilterChangedEventArgs(FilterChangeType.DbStructChanged));
        }

        /// <summary>
        /// Provide an informative icon for standard Loadin WorkstationGroups.
        /// </summary>
        /// <returns></returns>
        public override System.Collections.Generic.Dictionary<FilterMatchReason, int> GetIcons()
        {
            //create default mapping
            int defaultIcon = ImageHelper.computerGrey_WhiteCard;
            
            return new System.Collections.Generic.Dictionary<FilterMatchReason, int>
            {
                {FilterMatchReason.Include, defaultIcon},
                {FilterMatchReason.IncludeExclude, defaultIcon},
                {FilterMatchReason.NoMatch, defaultIcon}
            };
        }

        public ProductId ProductId { get { return m_productId; } }

        protected override void RefreshNodeActions()
        {
            // Clearing first keeps repeated action refreshes from piling up extra separators and
            // Properties entries on top of the base actions.
            ActionsPaneItems.Clear();

            base.RefreshNodeActions();

            //Alert: separators must always be paired with an action,
            ActionsPaneItems.Add(new ActionSeparator());

            // This action's label is what OnAction compares against to recognise a Properties
            // request.
            ActionsPaneItems.Add(GenerateAction(m_cPropertiesLabel));

            ActionsPaneItems.Add(new ActionSeparator());
        }

        protected override void OnAction(Microsoft.ManagementConsole.Action action, AsyncStatus status)
        {
            // Action handling for this node is serialized on m_lockObj, including the call to the
            // base handler.
            lock (m_lockObj)
            {
                CoreConsoleActionTag tag = (CoreConsoleActionTag)action.Tag;
                if (tag.IsString)
                {
                    if (tag.String == m_cPropertiesLabel)
                    {
                        CoreServerNode snapinRootNode = ServerNode;

                        // Adds the loadins category to the pages the server node will show,
                        // leaving the categories already set in place.
                        snapinRootNode.ShowableProperties |= CoreServerNode.PropertyPageCategories.Loadins;

                        foreach (SDK.Loadin loadin in CoreClient.Loadins)
                        {
                            // Only the first loadin whose ProductId matches is used. If it has no
                            // server property pages, the active page title is left as it was.
                            if (loadin.ProductInfo.ProductId.Equals(m_productId))
                            {
                                System.Collections.Generic.IList<CoreServerPropertyPage> cspp = loadin.ServerPropertyPages;
                                if (cspp.Count > 0)
                                {
                                    snapinRootNode.ActivePropertyPageTitle = cspp[0].Title;
                                }
                                break;
                            }
                        }

                        snapinRootNode.ShowPropertySheet(snapinRootNode.DisplayName + " " + ConsoleResourceMgr.GetString("tag_ugn_Properties"));
                        return;
                    }
                }

                // Actions whose tag is not a string, or is a different string, go to the base
                // handler.
                base.OnAction(action, status);
            } // end of lock(m_lockObj)
        }

        #region Private member data

        private ProductId m_productId;

        /// <summary>
        /// Read from resources once per instance; the same resource text is also appended to the
        /// property sheet title.
        /// </summary>
        String m_cPropertiesLabel = ConsoleResourceMgr.GetString("tag_ugn_Properties");

        #endregion
    }
}
