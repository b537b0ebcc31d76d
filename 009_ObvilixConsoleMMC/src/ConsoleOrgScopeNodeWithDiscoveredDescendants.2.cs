/*
 * A scope node for the organization subtree that gathers discovered workstations from its children
 * and shows a form view when selected. GetAllDiscoveredDescendants joins the lists returned by
 * each child that implements IScopeNodeWithDiscoveredDescendants. Select replaces the view
 * descriptions with a single CoreFormView before selecting the node.
 */
using System;
using System.Collections.Generic;

using Microsoft.ManagementConsole;

using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Groups;

namespace Obvilix.Console.MMC
{
    internal class ConsoleOrgScopeNodeWithDiscoveredDescendants : ConsoleScopeNode, IScopeNodeWithDiscoveredDescendants
    {
        private string HtmlHelpPage
        {
            // The path is built by plain concatenation, so ConsoleDataDir must end with a path
            // separator.
            get{return ConsoleConfig.ConsoleDataDir + @"Webs\DiscoveredWorkstationHelp.htm";}
        }

        public ConsoleOrgScopeNodeWithDiscoveredDescendants(string nodeName, ConsoleNode nodeType, CoreServerNode serverNode, int imageIndex, int selectedImageIndex)
            : base(nodeType, serverNode, "ConsoleUI")
        {
            DisplayName = nodeName;
            ImageIndex = imageIndex;
            SelectedImageIndex = selectedImageIndex;
        }

        #region IScopeNodeWithDiscoveredDescendants Members

        /// <summary>
        /// Children that do not implement the interface add nothing. The result is empty when no
        /// child contributes, and IDs are appended in child order without removing duplicates.
        /// </summary>
        public List<WorkstationId> GetAllDiscoveredDescendants()
        {
            List<WorkstationId> descendantList = new List<WorkstationId>();
            foreach (ScopeNode node in Children)
            {
                if (node is IScopeNodeWithDiscoveredDescendants)
                {
                    List<WorkstationId> childList = ((IScopeNodeWithDiscoveredDescendants)node).GetAllDiscoveredDescendants();
                    descendantList.AddRange(childList);
                }
            }
            return descendantList;
        }

        #endregion

        internal void Select()
        {

            FormViewDescription viewdescription = new FormViewDescription();
            viewdescription.DisplayName = DisplayName;
            viewdescription.ViewType = typeof(CoreFormView);
            viewdescription.ControlType = typeof(HowToDiscoveryWorkstationsControl);
            // Clearing first leaves exactly one view description, so repeated calls do not stack
            // views.
            ViewDescriptions.Clear();
            ViewDescriptions.Add(viewdescription);
            SnapIn.SelectScopeNode(this);
        }
    }
}
