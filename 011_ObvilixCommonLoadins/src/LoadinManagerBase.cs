using System;
using System.Collections.Generic;
using System.Linq;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Common.Loadins
{
    /// <summary>
    /// The load-ins of one side (the Core Server or the console): the core load-in and the
    /// product load-ins, found by product.
    /// </summary>
    public abstract class LoadinManagerBase
    {
        #region Fields

        private readonly List<Loadin> m_loadins = new List<Loadin>();

        #endregion

        #region Properties

        public List<Loadin> Loadins
        {
            get { return m_loadins; }
        }

        /// <summary>The load-in of the core product, or null when it is not loaded.</summary>
        public Loadin CoreLoadin
        {
            get { return FindLoadin(ObvilixCoreConstants.CoreLoadinProductId); }
        }

        #endregion

        #region Methods

        public Loadin FindLoadin(ProductId productId)
        {
            return m_loadins.FirstOrDefault(l => l.ProductInfo.ProductId.Equals(productId));
        }

        /// <summary>The installed version of the product's load-in, or null.</summary>
        public virtual LoadinInfo FindLoadinInfo(ProductId productId)
        {
            Loadin loadin = FindLoadin(productId);
            return null == loadin ? null : new LoadinInfo(productId, loadin.ProductInfo.DisplayName, loadin.ProductInfo.Version);
        }

        public virtual bool HasLoadin(ProductId productId)
        {
            return null != FindLoadin(productId);
        }

        public bool IsCoreLoadin(Loadin loadin)
        {
            return loadin.ProductInfo.ProductId.Equals(ObvilixCoreConstants.CoreLoadinProductId);
        }

        #endregion
    }
}
