using System;
using System.Runtime.Serialization;
using System.Text;

namespace Obvilix.Console.SDK.Groups
{
    /// <summary>
    /// Identifies a group of workstations: by GUID (product, custom and built-in groups) or, for
    /// groups that mirror a network-neighbourhood or LDAP location, by that location's path.
    /// The text form is the GUID in braces or the path; the byte form is that text in UTF-16.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "Obvilix.Console.SDK.Groups")]
    public class GroupId : IComparable<GroupId>
    {
        #region Fields

        [DataMember]
        public Guid guid;

        [DataMember]
        public bool isGuid;

        [DataMember(Name = "Path")]
        private string m_path;

        #endregion

        #region Construction

        public GroupId(Guid guid)
        {
            this.guid = guid;
            isGuid = true;
        }

        /// <summary>
        /// A group named by a GUID in text (isGuid true) or by a path (isGuid false).
        /// </summary>
        public GroupId(string id, bool isGuid)
        {
            this.isGuid = isGuid;
            if (isGuid)
            {
                guid = new Guid(id);
            }
            else
            {
                m_path = id;
            }
        }

        /// <summary>
        /// Reads the byte form written by ToByteArray.
        /// </summary>
        public GroupId(byte[] data)
        {
            string id = Encoding.Unicode.GetString(data);
            isGuid = id.Length == 38 && id.StartsWith("{") && Guid.TryParse(id, out guid);
            if (!isGuid)
            {
                if (id.Length == 0)
                {
                    throw new ArgumentException("Empty group id", "data");
                }
                m_path = id;
            }
        }

        #endregion

        #region Methods

        public byte[] ToByteArray()
        {
            return Encoding.Unicode.GetBytes(ToString());
        }

        /// <summary>
        /// Orders ids by their text form, ignoring case; zero for equal ids.
        /// </summary>
        public int CompareTo(GroupId other)
        {
            return null == other ? 1 : StringComparer.OrdinalIgnoreCase.Compare(ToString(), other.ToString());
        }

        #endregion

        #region Equality

        public override bool Equals(object obj)
        {
            GroupId other = obj as GroupId;
            return null != other && other.isGuid == isGuid
                && (isGuid ? other.guid == guid : String.Equals(other.m_path, m_path, StringComparison.OrdinalIgnoreCase));
        }

        public override int GetHashCode()
        {
            return isGuid ? guid.GetHashCode() : StringComparer.OrdinalIgnoreCase.GetHashCode(m_path ?? String.Empty);
        }

        public override string ToString()
        {
            return isGuid ? guid.ToString("B") : m_path;
        }

        public static bool operator ==(GroupId left, GroupId right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(GroupId left, GroupId right)
        {
            return !Equals(left, right);
        }

        #endregion
    }
}
