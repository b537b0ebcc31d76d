using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.ServiceModel;
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Obvilix.Console.MMC;
using Obvilix.Console.SDK;

namespace Obvilix.Common.Loadins
{
    /// <summary>
    /// The Core Server's load-ins: it creates the server half of every load-in the server holds
    /// (the core load-in and the Deep Freeze load-in) and hands each the server; one that fails
    /// to start is left out.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class LoadinManagerServer : LoadinManagerBase, ILoadinManagerContract
    {
        private static readonly Tracing s_tracer = new Tracing("CoreServer", "LoadinManager");

        private readonly ICoreServer m_coreServer;

        public LoadinManagerServer(ICoreServer coreServer)
        {
            m_coreServer = coreServer;
            Loadins.Add(new CoreLoadin());
            Loadins.Add(new DeepFreezeLoadIn(CultureInfo.CurrentUICulture, false));
            foreach (Loadin loadin in Loadins.ToList())
            {
                s_tracer.Trace("Initializing load-in " + loadin.ProductInfo.DisplayName);
                try
                {
                    loadin.Initialize(coreServer);
                }
                catch (Exception e)
                {
                    s_tracer.Error("Cannot start the load-in " + loadin.ProductInfo.DisplayName, e);
                    Loadins.Remove(loadin);
                }
            }
        }

        /// <summary>
        /// The part of the load-in that runs its actions; every load-in of the server has one.
        /// </summary>
        public IActionHandler GetActionHandler(Loadin loadin)
        {
            return loadin as IActionHandler;
        }

        #region ILoadinManagerContract

        public List<LoadinInfo> GetLoadins()
        {
            return Loadins.Select(l => FindLoadinInfo(l.ProductInfo.ProductId)).ToList();
        }

        public ServerLoadinConfiguration GetConfiguration(ProductId product)
        {
            Loadin loadin = FindLoadin(product);
            return null == loadin ? null : loadin.ServerConfiguration;
        }

        /// <summary>
        /// Hands the settings to the product's load-in and has the server keep them.
        /// </summary>
        public void SaveConfiguration(ProductId product, ServerLoadinConfiguration configuration)
        {
            Loadin loadin = FindLoadin(product);
            if (null == loadin)
            {
                throw new FaultException("No load-in of product " + product);
            }
            loadin.ServerConfiguration = configuration;
            m_coreServer.SaveConfiguration(configuration);
        }

        #endregion
    }
}
