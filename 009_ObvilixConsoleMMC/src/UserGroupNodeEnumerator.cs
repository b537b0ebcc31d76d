/*
 * Enumerates a UserGroupNode and all its descendants from a list built once in the constructor, so
 * later changes to the tree are not seen. The list is in post-order: children, in their own order,
 * come before their parent, and the start node comes last. For example, a root R with child A
 * (which has child A1) and child B yields A1, A, B, R.
 */
namespace Obvilix.Console.MMC {
    using System;
    using System.Collections;
    using System.Collections.Generic;

    class UserGroupNodeEnumerator : IEnumerator {
        #region Constructors (1)

        public UserGroupNodeEnumerator(UserGroupNode startNode) {
            this.m_startNode = startNode;
            this.m_flattenedNodeList = new List<UserGroupNode>();
            this.FlattenNodeTree(this.m_startNode);
            this.Reset();
        }

        #endregion Constructors

        #region Properties (1)

        object IEnumerator.Current {
            // Before the first MoveNext the index is -1, so reading Current at that point throws
            // from the list indexer.
            get { return this.m_flattenedNodeList[this.m_currNodeIndex]; }
        }

        #endregion Properties

        #region Methods (4)

        // Public Methods (3) 

        public void Dispose() {
            this.m_flattenedNodeList = null;
        }

        public bool MoveNext() {
            bool retVal = false;
            // At the end the index stays on the last node, so Current keeps returning that node
            // after MoveNext returns false.
            if (this.m_currNodeIndex < (this.m_flattenedNodeList.Count - 1)) {
                this.m_currNodeIndex++;
                retVal = true;
            }
            return retVal;
        }

        public void Reset() {
            this.m_currNodeIndex = -1;
        }

        // Private Methods (1) 

        private void FlattenNodeTree(UserGroupNode currNode) {
            if ((currNode.Children != null) && (currNode.Children.Count > 0)) {
                foreach (UserGroupNode childNode in currNode.Children) {
                    this.FlattenNodeTree(childNode);
                }
            }
            this.m_flattenedNodeList.Add(currNode);
        }

        #endregion Methods

        #region Data Members (3)

        private UserGroupNode m_startNode;

        // Iteration
        private int m_currNodeIndex;

        private List<UserGroupNode> m_flattenedNodeList;

        #endregion Data Members
    }
}
