using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// What a load-in tells about its product: id, names, version, release and expiry, and the
    /// texts and logo of the console's home page. An expiry date of zero ticks means it never
    /// expires.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "Obvilix.Console.SDK")]
    public class ProductInfo
    {
        #region Fields

        [DataMember(Name = "ProductId")]
        private ProductId m_productId;

        [DataMember(Name = "DisplayName")]
        private string m_displayName;

        [DataMember(Name = "ReleaseType")]
        private EReleaseType m_releaseType;

        [DataMember(Name = "ExpiryDate")]
        private DateTime m_expiryDate;

        [DataMember(Name = "Version")]
        private VersionNumber m_version;

        [DataMember(Name = "MinSupportedCoreServer")]
        private VersionNumber m_minSupportedCoreServer;

        [DataMember(Name = "MaxSupportedCoreServer")]
        private VersionNumber m_maxSupportedCoreServer;

        [DataMember(Name = "ObvilixLabsId")]
        private string m_obvilixLabsId;

        [DataMember(Name = "Description")]
        private string m_description;

        [DataMember(Name = "ImagePath")]
        private string m_imagePath;

        [DataMember(Name = "AgentProductName")]
        private string m_agentProductName;

        [DataMember(Name = "Motto")]
        private string m_motto;

        #endregion

        #region Construction

        /// <param name="maxSupportedCoreServer">Null when every later Core Server is supported.</param>
        /// <param name="agentProductName">The product's name as installed on workstations.</param>
        public ProductInfo(ProductId productId, string displayName, EReleaseType releaseType, DateTime expiryDate,
            VersionNumber version, VersionNumber minSupportedCoreServer, VersionNumber maxSupportedCoreServer,
            string obvilixLabsId, string description, string imagePath, string agentProductName)
        {
            m_productId = productId;
            m_displayName = displayName;
            m_releaseType = releaseType;
            m_expiryDate = expiryDate;
            m_version = version;
            m_minSupportedCoreServer = minSupportedCoreServer;
            m_maxSupportedCoreServer = maxSupportedCoreServer;
            m_obvilixLabsId = obvilixLabsId;
            m_description = description;
            m_imagePath = imagePath;
            m_agentProductName = agentProductName;
        }

        public ProductInfo(ProductInfo other)
            : this(other.m_productId, other.m_displayName, other.m_releaseType, other.m_expiryDate, other.m_version,
                   other.m_minSupportedCoreServer, other.m_maxSupportedCoreServer, other.m_obvilixLabsId,
                   other.m_description, other.m_imagePath, other.m_agentProductName)
        {
            m_motto = other.m_motto;
        }

        #endregion

        #region Properties

        public ProductId ProductId { get { return m_productId; } }

        public string DisplayName { get { return m_displayName; } }

        public EReleaseType ReleaseType { get { return m_releaseType; } }

        public DateTime ExpiryDate { get { return m_expiryDate; } }

        public VersionNumber Version { get { return m_version; } }

        /// <summary>
        /// The product code under which the vendor's update service knows the product.
        /// </summary>
        public string ObvilixLabsId { get { return m_obvilixLabsId; } }

        /// <summary>
        /// Path of the product's logo file.
        /// </summary>
        public string ImagePath { get { return m_imagePath; } }

        public string Motto { get { return m_motto; } }

        /// <summary>
        /// Whole days left until the product expires; 0 when it has expired or never expires.
        /// </summary>
        public int DaysUntilExpiry
        {
            get { return m_expiryDate.Ticks == 0 ? 0 : Math.Max(0, (m_expiryDate.Date - DateTime.Today).Days); }
        }

        #endregion

        #region Methods

        public void SetMotto(string motto)
        {
            m_motto = motto;
        }

        /// <summary>
        /// The description cut into its sentences, one line each.
        /// </summary>
        public IEnumerable<string> GetDescriptionSentences()
        {
            if (string.IsNullOrEmpty(m_description))
            {
                return new string[0];
            }
            return Regex.Split(m_description.Trim(), @"(?<=[.!?])\s+");
        }

        #endregion
    }
}
