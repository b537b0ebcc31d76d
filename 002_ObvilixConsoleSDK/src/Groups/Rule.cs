using System;
using System.Collections.Generic;

namespace Obvilix.Console.SDK.Groups
{
    /// <summary>
    /// A condition on a workstation's status: it holds when it has clauses and all of them hold.
    /// Rules are equal when their ids are. The clauses are kept in a list of the rule's own (not
    /// a base collection), so that the rule's id and a public rule's name cross the wire with
    /// it; the explicit conversion gives that list itself.
    /// </summary>
    [Serializable]
    public class Rule
    {
        #region Fields

        private readonly RuleId m_id;
        private readonly List<Clause> m_clauses = new List<Clause>();

        #endregion

        #region Construction

        internal Rule() : this(new RuleId())
        {
        }

        internal Rule(RuleId id)
        {
            m_id = id;
        }

        #endregion

        #region Properties

        public RuleId Id
        {
            get { return m_id; }
        }

        public int Count
        {
            get { return m_clauses.Count; }
        }

        #endregion

        #region Methods

        public void Add(Clause clause)
        {
            m_clauses.Add(clause);
        }

        public void AddRange(Rule rule)
        {
            m_clauses.AddRange(rule.m_clauses);
        }

        public void Insert(int index, Clause clause)
        {
            m_clauses.Insert(index, clause);
        }

        public bool Remove(Clause clause)
        {
            return m_clauses.Remove(clause);
        }

        public void Clear()
        {
            m_clauses.Clear();
        }

        public List<Clause>.Enumerator GetEnumerator()
        {
            return m_clauses.GetEnumerator();
        }

        public bool Matches(WorkstationStatus status)
        {
            return m_clauses.Count > 0 && m_clauses.TrueForAll(clause => clause.Matches(status));
        }

        public static explicit operator List<Clause>(Rule rule)
        {
            return rule.m_clauses;
        }

        #endregion

        #region Equality

        public override bool Equals(object obj)
        {
            Rule other = obj as Rule;
            return null != other && other.m_id == m_id;
        }

        public override int GetHashCode()
        {
            return m_id.GetHashCode();
        }

        #endregion
    }

    /// <summary>
    /// A named rule that the groups manager keeps for every group to use; its name is made from
    /// its clauses while GenerateName is set.
    /// </summary>
    [Serializable]
    public class PublicRule : Rule
    {
        internal PublicRule()
        {
            Name = String.Empty;
            GenerateName = true;
        }

        internal PublicRule(RuleId id) : base(id)
        {
            Name = String.Empty;
        }

        public string Name { get; set; }

        public bool GenerateName { get; set; }

        public bool Readonly { get; set; }
    }

    /// <summary>
    /// The ids of the public rules.
    /// </summary>
    [Serializable]
    public class RuleIdCollection : List<RuleId>
    {
    }
}
