/*
 * Tracks which workstation ids from a snapshot of result nodes have been reported since the
 * tracker was created. Every id starts untouched, TouchNode marks a known id, and
 * GetUntouchedNodes returns the rest. For example, a snapshot of A, B and C with A and C touched
 * yields [B].
 */
using System.Collections.Generic;
using Obvilix.Console.Common;
using Microsoft.ManagementConsole;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// This class keeps track of the nodes that it's been notified about
    /// </summary>
    internal class NodeTouchedTracker
    {
        public NodeTouchedTracker(Dictionary<WorkstationId, Microsoft.ManagementConsole.ResultNode> currentNodes)
        {
            CreateNewUntouchedList(currentNodes);
        }

        private void CreateNewUntouchedList(Dictionary<WorkstationId, Microsoft.ManagementConsole.ResultNode> currentNodes)
        {
            nodesTouched = new Dictionary<WorkstationId, bool>();
            foreach (var node in currentNodes)
            {
                nodesTouched[node.Key] = false;
            }
        }

        public void TouchNode(WorkstationId wksId)
        {
            // Ids that were not in the snapshot are ignored, so newly seen workstations are never
            // reported as untouched.
            if (nodesTouched.ContainsKey(wksId))
            {
                nodesTouched[wksId] = true;
            }
        }

        public List<WorkstationId> GetUntouchedNodes()
        {
            var deletedNodes = new List<WorkstationId>();
            foreach (var node in nodesTouched)
            {
                if (!nodesTouched[node.Key])
                {
                    deletedNodes.Add(node.Key);
                }
            }

            return deletedNodes;
        }

        private Dictionary<WorkstationId, bool> nodesTouched = null;
    }
}
