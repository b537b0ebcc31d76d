/*
 * Builds a tree of groups that can be saved to disk from a UserSerializedGroupData tree,
 * rebuilding each group's workstation filter through the core service's group factory. The
 * constructor recurses: it fills in the current node, then creates one child node per nested group
 * and passes itself as the parent. The root node holds the master list of rules. Every other node
 * finds its rules by looking them up in that list through GetRootNode. DeserializeFromFile reads a
 * saved tree back through the base class.
 */
using System.Collections.Generic;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Groups;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// Serializable Group Data Used to Save Group and Its Child groups to Disk
    /// </summary>
    [System.Serializable]
    class SerializableGroupData : SerializableData
    {
        #region Constructors (1)

        /// <summary>
        /// Constructs a new SerializableGroupData from the given UserSerializedGroupData and parent node. 
        /// </summary>
        /// <param name="usgd">The UserSerializedGroupdata to serialized</param>
        /// <param name="parentNode">Parent Node</param>
        public SerializableGroupData(UserSerializedGroupData usgd, SerializableGroupData parentNode, CoreServiceClient coreClient)
        {
            m_ParentNode = parentNode;

            // A source with no parent is the root. It has no name, id or filter of its own, and
            // only copies its filter's rules into MasterRulesList, which descendants index into.
            if (usgd.m_Parent == null)
            {
                // Root Node
                m_tracer.Assert(parentNode == null, "null == parentNode");
                MasterRulesList = new List<Rule>(usgd.m_wksFilter.Rules);
                GroupId = null;
            }
            else
            {
                GroupName = usgd.DisplayName;
                GroupId = new GroupId(usgd.m_sGroupName, true);
                Filter = coreClient.GroupsManager.Factory.CreateFilter();

                // Every non-root filter gets a precondition rule with a single bool clause that
                // requires the IsDiscovered status item of CoreLoadinProductId to equal false.
                var isDiscoverdStatusItemId = new StatusItemId(ObvilixCoreConstants.CoreLoadinProductId, "IsDiscovered");
                var clause = coreClient.GroupsManager.Factory.CreateBoolClause(isDiscoverdStatusItemId, EClauseOperations.Equals, false);
                var rule = coreClient.GroupsManager.Factory.CreateRule();
                rule.Add(clause);
                Filter.AddPrecondition(rule);

                // Workstations listed directly on the source group are added to the filter by
                // name.
                if (usgd.Workstations != null && usgd.Workstations.Count > 0)
                {
                    foreach (Common.SerializedWorkstationData swd in usgd.Workstations)
                    {
                        Filter.AddWorkstation(new Common.WorkstationId(swd.m_sName));
                    }
                }

                if (usgd.m_wksFilter != null && !usgd.m_wksFilter.IsEmpty)
                {
                    int ruleIndex = 0;
                    foreach (Rule tmpRule in usgd.m_wksFilter.Rules)
                    {
                        // Rules are not copied from the source filter; each one is replaced by the
                        // equal entry that IndexOf finds in the root's master list. A rule missing
                        // from that list trips the assertion and is then skipped, so the filter
                        // keeps only rules the root knows.
                        List<Rule> masterRulesList = GetRootNode().MasterRulesList;
                        ruleIndex = (masterRulesList != null) ? masterRulesList.IndexOf(tmpRule) : -1;
                        m_tracer.Assert(((ruleIndex >= 0) && (masterRulesList != null) && (ruleIndex < masterRulesList.Count)), "((ruleIndex >= 0) && (ruleIndex < MasterRulesList.Count))");

                        if ((ruleIndex >= 0) && (masterRulesList != null) && (ruleIndex < masterRulesList.Count))
                        {
                            Filter.AddRule(masterRulesList[ruleIndex]);
                        }
                    }
                }
            }

            // Children are built after this node is fully set up, so the root's MasterRulesList is
            // already filled when a child calls GetRootNode. If this loop ran earlier, the first
            // level of children would find the list null and drop all their rules.
            foreach (Common.SerializedGroupData group in usgd.Groups)
            {
                var usgd1 = group as UserSerializedGroupData;
                Children.Add(new SerializableGroupData(usgd1, this, coreClient));
            }
        }

        #endregion Constructors

        #region Properties (5)

        /// <summary>
        /// Gets the children.
        /// </summary>
        /// <value>A list of children.</value>
        public List<SerializableGroupData> Children
        {
            // Created lazily on first access, so Children never returns null.
            get
            {
                if (m_childNodes == null)
                {
                    m_childNodes = new List<SerializableGroupData>();
                }
                return m_childNodes;
            }
        }

        /// <summary>
        /// Gets or sets the filter.
        /// </summary>
        /// <value>Filter associated with this group.</value>
        public WorkstationFilter Filter { get; set; }

        /// <summary>
        /// Gets or sets the group ID.
        /// </summary>
        /// <value>Group ID associated with this group.</value>
        public GroupId GroupId { get; set; }

        /// <summary>
        /// Gets or sets the name of the group.
        /// </summary>
        /// <value>Group's name.</value>
        public string GroupName { get; set; }

        /// <summary>
        /// Gets or sets master Rules List.
        /// </summary>
        /// <value>List of master rules associated with this group.</value>
        public List<Rule> MasterRulesList { get; set; }

        #endregion Properties

        #region Methods (2)

        // Internal Methods (1)

        /// <summary>
        /// De-serializes SerializableGroupData from disk.
        /// </summary>
        /// <param name="filename">File to de-serialize from.</param>
        /// <returns>SerializableGroupData instance.</returns>
        internal static SerializableGroupData DeserializeFromFile(string filename)
        {
            // Returns null when the file is missing, empty or unreadable, or when the stored root
            // object is of another type.
            return DeserializeObject(filename) as SerializableGroupData;
        }

        // Private Methods (1)

        private SerializableGroupData GetRootNode()
        {
            // Walks up the m_ParentNode links; only the root has none.
            if (m_ParentNode == null)
            {
                return this;
            }
            return m_ParentNode.GetRootNode();
        }

        #endregion Methods

        #region Data Members (2)

        /// <summary>
        /// Set only by the constructor; null marks the root.
        /// </summary>
        private SerializableGroupData m_ParentNode;

        private List<SerializableGroupData> m_childNodes;

        #endregion Data Members
    }
}
