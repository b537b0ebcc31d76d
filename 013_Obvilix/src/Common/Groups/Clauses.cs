using System;
using System.Collections.Generic;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Groups;

namespace Obvilix.Common.Groups
{
    /// <summary>
    /// Compares a true/false item; a workstation without the item counts as false.
    /// </summary>
    [Serializable]
    public class BoolClause : Clause
    {
        private readonly bool m_compareValue;

        public BoolClause(StatusItemId statusItem, EClauseOperations operation, bool compareValue)
            : base(statusItem, operation)
        {
            m_compareValue = compareValue;
        }

        public override object CompareValue
        {
            get { return m_compareValue; }
        }

        public override bool Matches(WorkstationStatus status)
        {
            StatusItem item = status[StatusItem];
            return Operation == EClauseOperations.IsNull ? base.Matches(status)
                : Test((null == item || item.IsNull()) ? false : item.Value);
        }

        protected override int Compare(object value)
        {
            return Convert.ToBoolean(value).CompareTo(m_compareValue);
        }
    }

    /// <summary>
    /// Compares a whole-number item (numbers, flags, enumerations).
    /// </summary>
    [Serializable]
    public class IntClause : Clause
    {
        private readonly long m_compareValue;

        public IntClause(StatusItemId statusItem, EClauseOperations operation, long compareValue)
            : base(statusItem, operation)
        {
            m_compareValue = compareValue;
        }

        public override object CompareValue
        {
            get { return m_compareValue; }
        }

        protected override int Compare(object value)
        {
            return Convert.ToInt64(value).CompareTo(m_compareValue);
        }
    }

    /// <summary>
    /// Compares a text item by the clause's compare options.
    /// </summary>
    [Serializable]
    public class StringClause : Clause
    {
        private readonly string m_compareValue;
        private readonly EStringCompareOptions m_options;

        public StringClause(StatusItemId statusItem, EClauseOperations operation, string compareValue, EStringCompareOptions options)
            : base(statusItem, operation)
        {
            m_compareValue = compareValue ?? String.Empty;
            m_options = options;
        }

        public override object CompareValue
        {
            get { return m_compareValue; }
        }

        public EStringCompareOptions Options
        {
            get { return m_options; }
        }

        private StringComparison Comparison
        {
            get { return m_options == EStringCompareOptions.CaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase; }
        }

        protected override bool Test(object value)
        {
            if (Operation != EClauseOperations.StartsWith)
            {
                return base.Test(value);
            }
            string text = value.ToString();
            return m_options == EStringCompareOptions.JustContainsString
                ? text.IndexOf(m_compareValue, Comparison) >= 0
                : text.StartsWith(m_compareValue, Comparison);
        }

        protected override int Compare(object value)
        {
            return String.Compare(value.ToString(), m_compareValue, Comparison);
        }
    }

    /// <summary>
    /// Compares a version item ("major.minor.hotfix.build.revision").
    /// </summary>
    [Serializable]
    public class VersionClause : Clause
    {
        private readonly VersionNumber m_compareValue;

        public VersionClause(StatusItemId statusItem, EClauseOperations operation, VersionNumber compareValue)
            : base(statusItem, operation)
        {
            m_compareValue = compareValue;
        }

        public override object CompareValue
        {
            get { return m_compareValue; }
        }

        protected override int Compare(object value)
        {
            VersionNumber version = value as VersionNumber ?? new VersionNumber(value.ToString());
            return version.CompareTo(m_compareValue);
        }
    }

    /// <summary>
    /// Compares the day of a date item with a fixed day, or with today moved by RelativeTime
    /// when UseRelativeTime is set; the time of day does not count.
    /// </summary>
    [Serializable]
    public class DateTimeClause : Clause
    {
        private readonly DateTime m_compareValue;

        public DateTimeClause(StatusItemId statusItem, EClauseOperations operation, DateTime compareValue)
            : base(statusItem, operation)
        {
            m_compareValue = compareValue;
        }

        public DateTimeClause(StatusItemId statusItem, EClauseOperations operation, TimeSpan relativeTime)
            : base(statusItem, operation)
        {
            UseRelativeTime = true;
            RelativeTime = relativeTime;
        }

        public bool UseRelativeTime { get; private set; }

        public TimeSpan RelativeTime { get; private set; }

        public override object CompareValue
        {
            get { return UseRelativeTime ? DateTime.Today + RelativeTime : m_compareValue; }
        }

        protected override int Compare(object value)
        {
            return Convert.ToDateTime(value).Date.CompareTo(((DateTime)CompareValue).Date);
        }
    }

    /// <summary>
    /// Holds for the workstations that report any status of a product; StatusItem names the
    /// product (its item name is empty).
    /// </summary>
    [Serializable]
    public class ProductClause : Clause
    {
        public ProductClause(ProductId productId)
            : base(new StatusItemId(productId, String.Empty), EClauseOperations.Equals)
        {
        }

        public override object CompareValue
        {
            get { return StatusItem.ProductId; }
        }

        public override bool Matches(WorkstationStatus status)
        {
            return status.StatusItems.Exists(item => item.ProductId == StatusItem.ProductId && !item.IsNull());
        }

        protected override int Compare(object value)
        {
            return 0;
        }
    }

    /// <summary>
    /// Holds for the listed workstations (those found in a directory).
    /// </summary>
    [Serializable]
    public class DiscoveredWorkstationsClause : Clause
    {
        private readonly List<WorkstationId> m_workstations = new List<WorkstationId>();

        public DiscoveredWorkstationsClause()
            : base(null, EClauseOperations.Equals)
        {
        }

        public override object CompareValue
        {
            get { return null; }
        }

        public List<WorkstationId> Workstations
        {
            get { return m_workstations; }
        }

        public override bool Matches(WorkstationStatus status)
        {
            return m_workstations.Contains(status.WorkstationId);
        }

        protected override int Compare(object value)
        {
            return 0;
        }
    }
}
