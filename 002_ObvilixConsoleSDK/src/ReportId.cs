using System;
using System.Runtime.Serialization;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// Identifies a report generated in the console.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "Obvilix.Console.SDK")]
    public class ReportId
    {
        #region Fields

        [DataMember(Name = "Guid")]
        private Guid m_guid;

        #endregion

        #region Construction

        /// <summary>
        /// A new, unique id.
        /// </summary>
        public ReportId()
        {
            m_guid = Guid.NewGuid();
        }

        public ReportId(ReportId other)
        {
            m_guid = other.m_guid;
        }

        #endregion

        #region Equality

        public override bool Equals(object obj)
        {
            ReportId other = obj as ReportId;
            return null != other && other.m_guid == m_guid;
        }

        public override int GetHashCode()
        {
            return m_guid.GetHashCode();
        }

        public override string ToString()
        {
            return m_guid.ToString();
        }

        public static bool operator ==(ReportId left, ReportId right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(ReportId left, ReportId right)
        {
            return !Equals(left, right);
        }

        #endregion
    }
}
