/*
 * Walks a scope-node tree by copying it, at construction, into a list in post-order and then
 * stepping through that list by index, so the start node always comes last.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Obvilix.Console.MMC;
using Microsoft.ManagementConsole;

namespace Obvilix.Console.MMC
{
    internal class ConsoleScopeNodeEnumerator : System.Collections.IEnumerator
    {
        private ConsoleScopeNode m_startNode;
        private List<ConsoleScopeNode> m_flattenedNodeList;
        private Int32 m_currNodeIndex;

        public ConsoleScopeNodeEnumerator(ConsoleScopeNode startNode)
        {
            m_startNode = startNode;
            m_flattenedNodeList = new List<ConsoleScopeNode>();

            // With root A, children B and C, and D under B, the list becomes D, B, C, A.
            FlattenNodeTree(m_startNode);

            // Index -1 means the enumerator is before the first item, so MoveNext must be called
            // before Current.
            Reset();
        }

        #region IEnumerator Members

        public void Dispose()
        {
            m_flattenedNodeList = null;
        }

        object IEnumerator.Current { get { return m_flattenedNodeList[m_currNodeIndex]; } }

        public bool MoveNext()
        {
            bool b_RetVal = false;
            // With one node, Count - 1 is 0, so the first call moves to 0 and the second returns
            // false.
            if (m_currNodeIndex < (m_flattenedNodeList.Count - 1))
            {
                ++m_currNodeIndex;
                b_RetVal = true;
            }

            return b_RetVal;
        }

        public void Reset()
        {
            m_currNodeIndex = -1;
        }

        // performs a post-order Depth-First-Search
        private void FlattenNodeTree(ConsoleScopeNode currNode)
        {
            if (currNode.Children != null && currNode.Children.Count > 0)
            {
                foreach (ConsoleScopeNode curr in currNode.Children)
                {
                    FlattenNodeTree(curr);
                }
            }

            m_flattenedNodeList.Add(currNode);
        }

        #endregion
    }
}
