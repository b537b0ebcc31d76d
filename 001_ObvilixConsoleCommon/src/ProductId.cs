using System;
using System.Runtime.Serialization;

namespace Obvilix.Console.Common
{
    /// <summary>
    /// Identifies a product (a load-in) by its GUID. Two ids are equal when their GUIDs are;
    /// the text form is the GUID in braces, "{xxxxxxxx-...}".
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "Obvilix.Console.Common")]
    public class ProductId
    {
        #region Fields

        [DataMember(Name = "Guid")]
        private Guid m_guid;

        #endregion

        #region Construction

        public ProductId(Guid guid)
        {
            m_guid = guid;
        }

        public ProductId(string guid) : this(new Guid(guid))
        {
        }

        public ProductId(ProductId other) : this(other.Guid)
        {
        }

        #endregion

        #region Properties

        public Guid Guid
        {
            get { return m_guid; }
        }

        #endregion

        #region Equality

        public override bool Equals(object obj)
        {
            ProductId other = obj as ProductId;
            return null != other && other.m_guid == m_guid;
        }

        public override int GetHashCode()
        {
            return m_guid.GetHashCode();
        }

        public override string ToString()
        {
            return m_guid.ToString("B");
        }

        public static bool operator ==(ProductId left, ProductId right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(ProductId left, ProductId right)
        {
            return !Equals(left, right);
        }

        #endregion
    }
}
