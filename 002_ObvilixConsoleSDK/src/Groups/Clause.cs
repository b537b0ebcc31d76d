using System;

namespace Obvilix.Console.SDK.Groups
{
    /// <summary>
    /// The comparisons a clause makes between a workstation's status item and its compare value.
    /// </summary>
    [Serializable]
    public enum EClauseOperations
    {
        Equals = 1,
        NotEqual = 2,
        Less = 3,
        LessThanOrEqual = 4,
        Greater = 5,
        GreaterThanOrEqual = 6,
        StartsWith = 7,

        /// <summary>The workstation has no value for the item.</summary>
        IsNull = 8
    }

    /// <summary>
    /// How a string clause compares text.
    /// </summary>
    [Serializable]
    public enum EStringCompareOptions
    {
        CaseSensitive = 0,
        CaseInsensitive = 1,

        /// <summary>Case is ignored, and StartsWith holds when the value contains the text anywhere.</summary>
        JustContainsString = 2
    }

    /// <summary>
    /// A test of one status item of a workstation; each kind of clause (Obvilix.Common.Groups)
    /// holds its compare value in a field of its own type (an object field would not cross the
    /// wire) and compares the item's value in its own way. A workstation without a value for the
    /// item meets only IsNull.
    /// </summary>
    [Serializable]
    public abstract class Clause
    {
        #region Fields

        private readonly StatusItemId m_statusItem;
        private readonly EClauseOperations m_operation;

        #endregion

        #region Construction

        protected Clause(StatusItemId statusItem, EClauseOperations operation)
        {
            m_statusItem = statusItem;
            m_operation = operation;
        }

        #endregion

        #region Properties

        public StatusItemId StatusItem
        {
            get { return m_statusItem; }
        }

        public EClauseOperations Operation
        {
            get { return m_operation; }
        }

        public abstract object CompareValue { get; }

        #endregion

        #region Methods

        /// <summary>
        /// True when the workstation's status meets the clause. A value that cannot be read as
        /// the clause's kind of value does not.
        /// </summary>
        public virtual bool Matches(WorkstationStatus status)
        {
            StatusItem item = status[m_statusItem];
            object value = (null == item || item.IsNull()) ? null : item.Value;
            if (m_operation == EClauseOperations.IsNull || null == value)
            {
                return m_operation == EClauseOperations.IsNull && null == value;
            }
            try
            {
                return Test(value);
            }
            catch (Exception e)
            {
                if (e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException)
                {
                    return false;
                }
                throw;
            }
        }

        /// <summary>
        /// Compares a present value by the clause's operation.
        /// </summary>
        protected virtual bool Test(object value)
        {
            int comparison = Compare(value);
            switch (m_operation)
            {
                case EClauseOperations.Equals:
                case EClauseOperations.StartsWith:
                    return comparison == 0;
                case EClauseOperations.NotEqual:
                    return comparison != 0;
                case EClauseOperations.Less:
                    return comparison < 0;
                case EClauseOperations.LessThanOrEqual:
                    return comparison <= 0;
                case EClauseOperations.Greater:
                    return comparison > 0;
                case EClauseOperations.GreaterThanOrEqual:
                    return comparison >= 0;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The value against CompareValue: negative when smaller, zero when equal, positive when
        /// greater.
        /// </summary>
        protected abstract int Compare(object value);

        #endregion
    }
}
