using System;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Common.Loadins
{
    /// <summary>
    /// Which version of a product's load-in is installed.
    /// </summary>
    [Serializable]
    public class LoadinInfo
    {
        public LoadinInfo(ProductId productId, string displayName, VersionNumber version)
        {
            ProductId = productId;
            DisplayName = displayName;
            Version = version;
        }

        public ProductId ProductId { get; private set; }

        public string DisplayName { get; private set; }

        public VersionNumber Version { get; private set; }

        public bool IsCoreLoadin
        {
            get { return ObvilixCoreConstants.CoreLoadinProductId.Equals(ProductId); }
        }
    }
}
