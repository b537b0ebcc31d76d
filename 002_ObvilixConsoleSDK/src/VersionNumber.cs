using System;
using System.Runtime.Serialization;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// A product version "major.minor.hotfix.build", with an optional fifth part (revision) that
    /// the text form shows only when it is not zero. Versions compare part by part.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "Obvilix.Console.SDK")]
    public class VersionNumber : IComparable<VersionNumber>
    {
        #region Fields

        [DataMember(Name = "Parts")]
        private int[] m_parts;

        #endregion

        #region Construction

        public VersionNumber(int major, int minor, int hotfix, int build, int revision)
        {
            m_parts = new int[] { major, minor, hotfix, build, revision };
        }

        /// <summary>
        /// Reads the text form, e.g. "7.19.220.3180"; missing parts are zero.
        /// </summary>
        public VersionNumber(string version)
        {
            m_parts = new int[5];
            string[] parts = version.Split('.');
            if (parts.Length > m_parts.Length)
            {
                throw new FormatException("Not a version number: " + version);
            }
            for (int i = 0; i < parts.Length; i++)
            {
                m_parts[i] = int.Parse(parts[i].Trim());
            }
        }

        #endregion

        #region Properties

        public int Major { get { return m_parts[0]; } }

        public int Minor { get { return m_parts[1]; } }

        public int Hotfix { get { return m_parts[2]; } }

        public int Build { get { return m_parts[3]; } }

        public int Revision { get { return m_parts[4]; } }

        #endregion

        #region Comparison

        public int CompareTo(VersionNumber other)
        {
            if (ReferenceEquals(other, null))
            {
                return 1;
            }
            for (int i = 0; i < m_parts.Length; i++)
            {
                int result = m_parts[i].CompareTo(other.m_parts[i]);
                if (result != 0)
                {
                    return result;
                }
            }
            return 0;
        }

        public override bool Equals(object obj)
        {
            return CompareTo(obj as VersionNumber) == 0;
        }

        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }

        public override string ToString()
        {
            string text = string.Format("{0}.{1}.{2}.{3}", Major, Minor, Hotfix, Build);
            return Revision == 0 ? text : text + "." + Revision;
        }

        private static int Compare(VersionNumber left, VersionNumber right)
        {
            return ReferenceEquals(left, null) ? (ReferenceEquals(right, null) ? 0 : -1) : left.CompareTo(right);
        }

        public static bool operator ==(VersionNumber left, VersionNumber right) { return Compare(left, right) == 0; }

        public static bool operator !=(VersionNumber left, VersionNumber right) { return Compare(left, right) != 0; }

        public static bool operator <(VersionNumber left, VersionNumber right) { return Compare(left, right) < 0; }

        public static bool operator >(VersionNumber left, VersionNumber right) { return Compare(left, right) > 0; }

        public static bool operator <=(VersionNumber left, VersionNumber right) { return Compare(left, right) <= 0; }

        public static bool operator >=(VersionNumber left, VersionNumber right) { return Compare(left, right) >= 0; }

        #endregion
    }
}
