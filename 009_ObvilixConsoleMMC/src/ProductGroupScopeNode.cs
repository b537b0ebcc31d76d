using System;
using System.Linq;
using System.Threading;
using System.Collections.Generic;
using Microsoft.ManagementConsole;
using Microsoft.ManagementConsole.Advanced;
using Obvilix.Console.SDK;
using Obvilix.Console.Common;
using Obvilix.Console.SDK.Groups;
using Obvilix.Console.SDK.Datastore;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// Custom node for Loadins, overrides some basic functionality from the WorkstationGroup, which only uses .Net
    /// Console.
    /// </summary>
    internal class ProductGroupScopeNode : FilteredWorkstationsScopeNode
    {
        /// <summary>
        /// Fallback icon for workstations, used when a product image is missing or resolves to
        /// index 0.
        /// </summary>
        private int WorkstationIcon { get; set; }

        public ProductId Product { get; private set; }

        private Dictionary<FilterMatchReason, string> m_FilterMatchReasonIcons = new Dictionary<FilterMatchReason, string>();

        public ProductGroupScopeNode(GroupInfo info, ProductId productId, CoreServerNode serverNode, FilteredWorkstationsScopeNode parent)
            : base(ConsoleNode.ProductGroup, serverNode, "ConsoleUI", true, true)
        {
            m_groupId = info.Id;
            Product = productId;

            m_FilterMatchReasonIcons = info.FilterMatchIcons;

            if (!String.IsNullOrEmpty(info.GroupIconTag))
            {
                // Without a group icon tag, the node keeps the icon set by the base class.
                int imageIndex = serverNode.SnapIn.GetLoadinImageIndex(productId, info.GroupIconTag);
                SetupIcon(imageIndex, imageIndex);
            }
            
            //The default value is ImageHelper.computerGrey_WhiteCard
            WorkstationIcon = ImageHelper.computerGrey_WhiteCard;
            if (!String.IsNullOrEmpty(info.WorkstationIconTag))
            {
                WorkstationIcon = serverNode.SnapIn.GetLoadinImageIndex(productId, info.WorkstationIconTag);
            }

            SetupScopeNode(info.Name, typeof(ProductGroupListView), StandardVerbs.None, true);
            Filter = info.Filter;

            // Enable the paste action.
            this.UpdatePasteVerb();
        }

        /// <summary>
        /// Provide an informative icon for standard Loadin WorkstationGroups.
        /// </summary>
        /// <returns></returns>
        public override System.Collections.Generic.Dictionary<FilterMatchReason, int> GetIcons()
        {
            //m_FilterMatchReasonIcons - will have the mapping only if the LoadinUI has implemented IFilterMatchIconHandler.
            // so by default basic mapping is created
            Dictionary<FilterMatchReason, int> iconMap = new Dictionary<FilterMatchReason, int>();

            // A custom map is used only when it covers at least three match reasons; otherwise the
            // default mapping below is used.
            if (m_FilterMatchReasonIcons.Count >= 3)
            {
                int iconToBeUsed = 0;
                foreach (FilterMatchReason filterMatchReason in m_FilterMatchReasonIcons.Keys)
                {
                    string imageTag = m_FilterMatchReasonIcons[filterMatchReason];
                    if (!String.IsNullOrEmpty(imageTag))
                    {
                        iconToBeUsed = ServerNode.SnapIn.GetLoadinImageIndex(Product, imageTag);
                        // An image index of 0 is treated as "not found" and replaced by the
                        // workstation icon.
                        if (0 == iconToBeUsed)
                        {
                            iconToBeUsed = WorkstationIcon;
                        }

                        iconMap.Add(filterMatchReason, iconToBeUsed);
                    }
                }

                //if DynamicImageHandling is implemented by LoadinUI atleastMin number of loadins with right images.
                //will be added, else default map will be used. In a case LoadinUI has implemented DynamicImageHandling 
                //but through some coding/images were not available - we dont revert to default.
                if (iconMap.Count >= 3)
                {
                    return iconMap;
                }
            }

            //create default mapping
            iconMap.Clear();
            iconMap.Add(FilterMatchReason.Include, WorkstationIcon);
            iconMap.Add(FilterMatchReason.IncludeExclude, WorkstationIcon);
            iconMap.Add(FilterMatchReason.NoMatch, WorkstationIcon);
            return iconMap;
        }

        /// <summary>
        /// Handles the post-action scope node updating.
        /// </summary>
        protected override void RefreshNodeActions()
        {
            base.RefreshNodeActions();

            // Update paste verb.
            this.UpdatePasteVerb();
        }

        #region GroupsManager

        public override bool HasModifyPermission()
        {
            // A group with no drag-and-drop privilege is never editable.
            if (GroupInfo.DragAndDropPrivilege == null)
                return false;
            string loggedInUser = CoreClient.MembershipManagerProxy.GetLoggedInServiceUserName();
            // The user must be active and also hold the group's privilege.
            return CoreClient.MembershipManagerProxy.IsActive(loggedInUser) &&
                   CoreClient.DoesUserHavePrivilege(loggedInUser, GroupInfo.DragAndDropPrivilege);
        }

        /// <summary>
        /// Handles paste events.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="pasteType"></param>
        /// <param name="status"></param>
        /// <returns>Returns true if the paste action was handled successfully.</returns>
        protected override bool OnPaste(SharedData data, DragAndDropVerb pasteType, SyncStatus status)
        {
            GroupId currGroupId;
            List<WorkstationId> currWorkstations;

            try
            {
                currGroupId = data.ReadGroupId();
                // Paste is triggered from a drag action if the groupid exists.
                pasteType = pasteType.UpdateVerb<GroupId>(currGroupId, GroupId);
                currWorkstations = data.ReadWorkstations().ToList();

                //Perform the move.

                //
                // Workstation move can take a while so we use the thread pool to do the work.
                //
                ThreadPool.QueueUserWorkItem(
                    (ignored) => 
                    {
                        OnPasteHandler(pasteType, currGroupId, currWorkstations);
                    });

                return true;
            }
            catch (PrimarySnapInDataException)
            {
                // Returning false tells the console the paste was not handled.
                return false;
            }
            catch (InvalidOperationException e)
            {
                m_tracer.Error("Got InvalidOperationException in ProductGroupScopeNode.OnPaste().", e);
                return false;
            }
            catch (Exception ex)
            {
                Tracing.Error("Method: ProductGroupScopeNode.OnPaste.", ex);
                return false;
            }
        }

        /// <summary>
        /// Enables/Disables the paste verb based on the user's permissions.
        /// </summary>
        void UpdatePasteVerb()
        {
            // Called on construction and after every action refresh, so the paste verb follows
            // permission changes.
            if (HasModifyPermission())
            {
                EnabledStandardVerbs |= StandardVerbs.Paste;
            }
            else
            {
                EnabledStandardVerbs &= ~StandardVerbs.Paste;
            }
        }

        #endregion
    }
}
