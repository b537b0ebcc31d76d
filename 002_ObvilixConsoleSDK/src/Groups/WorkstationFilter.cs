using System;
using System.Collections.Generic;
using System.Linq;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK.Groups
{
    /// <summary>
    /// Why a filter takes in a workstation; a view shows each reason with its own icon.
    /// </summary>
    [Serializable]
    public enum FilterMatchReason
    {
        NoMatch = 0,

        /// <summary>The workstation was put into the group by hand.</summary>
        Workstation = 1,

        DomainOrWorkgroup = 2,
        Subnet = 3,

        /// <summary>The workstation meets one of the filter's rules.</summary>
        Include = 4,

        IncludeExclude = 5
    }

    /// <summary>
    /// Decides a group's workstations from their status: a workstation belongs to the group when
    /// it meets every precondition and either was put into the group by hand or meets any of the
    /// filter's rules.
    /// </summary>
    [Serializable]
    public class WorkstationFilter
    {
        #region Fields

        private readonly List<Rule> m_preconditions = new List<Rule>();
        private readonly List<Rule> m_rules = new List<Rule>();
        private readonly List<WorkstationId> m_workstations = new List<WorkstationId>();

        #endregion

        #region Properties

        public IEnumerable<Rule> Rules
        {
            get { return m_rules.AsReadOnly(); }
        }

        /// <summary>
        /// True when the filter has no rules; the preconditions and the workstations put in by
        /// hand do not count.
        /// </summary>
        public bool IsEmpty
        {
            get { return 0 == m_rules.Count; }
        }

        #endregion

        #region Rules

        public void AddPrecondition(Rule rule)
        {
            m_preconditions.Add(rule);
        }

        public void AddRule(Rule rule)
        {
            m_rules.Add(rule);
        }

        /// <summary>
        /// Removes the rule with the same id.
        /// </summary>
        public void RemoveRule(Rule rule)
        {
            m_rules.RemoveAll(held => held.Equals(rule));
        }

        public bool ContainsRule(Rule rule)
        {
            return m_rules.Contains(rule);
        }

        #endregion

        #region Workstations

        public void AddWorkstation(WorkstationId workstation)
        {
            if (!m_workstations.Contains(workstation))
            {
                m_workstations.Add(workstation);
            }
        }

        public void AddWorkstations(IEnumerable<WorkstationId> workstations)
        {
            foreach (WorkstationId workstation in workstations)
            {
                AddWorkstation(workstation);
            }
        }

        /// <summary>
        /// True when any of the workstations had been put in by hand.
        /// </summary>
        public bool RemoveWorkstations(IEnumerable<WorkstationId> workstations)
        {
            bool removed = false;
            foreach (WorkstationId workstation in workstations)
            {
                removed |= m_workstations.Remove(workstation);
            }
            return removed;
        }

        #endregion

        #region Evaluation

        public FilterMatchReason GetMatchReason(WorkstationStatus status)
        {
            if (!m_preconditions.TrueForAll(rule => rule.Matches(status)))
            {
                return FilterMatchReason.NoMatch;
            }
            if (m_workstations.Contains(status.WorkstationId))
            {
                return FilterMatchReason.Workstation;
            }
            return m_rules.Exists(rule => rule.Matches(status)) ? FilterMatchReason.Include : FilterMatchReason.NoMatch;
        }

        /// <summary>The statuses of the workstations that the filter takes in, in the given order.</summary>
        public List<WorkstationStatus> Evaluate(IEnumerable<WorkstationStatus> statuses)
        {
            return statuses.Where(status => null != status && GetMatchReason(status) != FilterMatchReason.NoMatch).ToList();
        }

        /// <summary>
        /// A filter with the same rules and workstations, whose lists change apart from this one's.
        /// </summary>
        public WorkstationFilter Clone()
        {
            WorkstationFilter copy = new WorkstationFilter();
            copy.m_preconditions.AddRange(m_preconditions);
            copy.m_rules.AddRange(m_rules);
            copy.m_workstations.AddRange(m_workstations);
            return copy;
        }

        #endregion
    }
}
