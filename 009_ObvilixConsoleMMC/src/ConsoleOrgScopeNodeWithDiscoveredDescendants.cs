/*
 * Defines an organization node type with no behaviour beyond ConsoleOrgScopeNode; its constructors
 * only pass arguments on. ConsoleOrgScopeNode checks for this type when it initializes a node
 * before adding a sub-organization and when it filters the status-item-to-subnode map by
 * NetworkNeighbourhoodParentNode.
 */
using System;
using Microsoft.ManagementConsole;

using Obvilix.Common.Services;
using Obvilix.Common.Loadins;

using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.DataStore;

using Forms = System.Windows.Forms;

namespace Obvilix.Console.MMC
{
    // for debug messages
    using Trace = Obvilix.Common.Trace;


    internal partial class ConsoleOrgScopeNodeWithDiscoveredDescendants : ConsoleOrgScopeNode
    {
        public ConsoleOrgScopeNodeWithDiscoveredDescendants(String partName, ConsoleNode scopeType, CoreServerNode serverNode)
            : base(partName, scopeType, serverNode)
        {
        }

        /// <summary>
        /// Chains to the three-argument constructor, then sets the normal and selected icon
        /// indexes.
        /// </summary>
        public ConsoleOrgScopeNodeWithDiscoveredDescendants(String partName, ConsoleNode scopeType, CoreServerNode serverNode, int imageIndex, int selectedImageIndex)
            : this(partName, scopeType, serverNode)
        {
            ImageIndex = imageIndex;
            SelectedImageIndex = selectedImageIndex;
        }
    }
}
