using System;
using System.Collections.Generic;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// A right that a product defines (for example to run one of its actions). Privileges are
    /// told apart by product and name.
    /// </summary>
    [Serializable]
    public class Privilege
    {
        #region Construction

        public Privilege(ProductId productId, string name, string displayName)
            : this(productId, name, displayName, String.Empty)
        {
        }

        public Privilege(ProductId productId, string name, string displayName, string comment)
        {
            ProductId = productId;
            Name = name;
            DisplayName = displayName;
            Comment = comment;
        }

        #endregion

        #region Properties

        public ProductId ProductId { get; private set; }

        public string Name { get; private set; }

        public string DisplayName { get; private set; }

        /// <summary>A description of what the privilege allows.</summary>
        public string Comment { get; private set; }

        #endregion

        #region Equality

        public override bool Equals(object obj)
        {
            Privilege other = obj as Privilege;
            return null != other && Equals(other.ProductId, ProductId) && other.Name == Name;
        }

        public override int GetHashCode()
        {
            return (null == ProductId ? 0 : ProductId.GetHashCode()) ^ (null == Name ? 0 : Name.GetHashCode());
        }

        #endregion
    }

    /// <summary>
    /// A product's role: a named set of privileges. Users hold roles by the group's Identifier,
    /// "product:name".
    /// </summary>
    [Serializable]
    public class PrivilegeGroup
    {
        #region Fields

        private List<Privilege> m_privileges;

        #endregion

        #region Construction

        public PrivilegeGroup(string name, string productId, string displayName)
            : this(name, productId, displayName, new List<Privilege>())
        {
        }

        /// <summary>
        /// The group keeps the given list itself, so privileges added to it later belong to the
        /// group too.
        /// </summary>
        public PrivilegeGroup(string name, string productId, string displayName, List<Privilege> privileges)
        {
            Name = name;
            ProductId = productId;
            DisplayName = displayName;
            m_privileges = privileges;
        }

        #endregion

        #region Properties

        public string Name { get; private set; }

        /// <summary>The product's id in its text form.</summary>
        public string ProductId { get; private set; }

        public string DisplayName { get; private set; }

        public List<Privilege> Privileges
        {
            get { return m_privileges; }
        }

        /// <summary>
        /// The role name, "product:name", for the core load-in as for any other product.
        /// </summary>
        public string Identifier
        {
            get { return ProductId + ":" + Name; }
        }

        #endregion
    }
}
