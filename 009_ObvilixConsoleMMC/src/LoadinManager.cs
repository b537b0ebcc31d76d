using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Obvilix.Common.Loadins;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// The console's load-ins: the snap-in's own (the core load-in first, then every product
    /// load-in the snap-in carries), or those of one Core Server connection, which are the
    /// console's load-ins of the products the server holds, with the versions the server holds.
    /// </summary>
    public class LoadinManager : LoadinManagerBase
    {
        #region Fields

        private static readonly Tracing s_tracer = new Tracing("CoreConsole", "LoadinManager");

        /// <summary>The server's load-ins; null for the snap-in's own manager.</summary>
        private readonly List<LoadinInfo> m_serverLoadins;

        #endregion

        #region Construction

        /// <summary>
        /// The snap-in's load-ins: the core load-in and every load-in class of the snap-in's
        /// assembly (of those its references let load); one that fails to start is left out.
        /// </summary>
        public LoadinManager()
        {
            Loadins.Add(new CoreLoadin());
            Type[] types;
            try
            {
                types = typeof(Loadin).Assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types.Where(t => null != t).ToArray();
            }
            foreach (Type type in types)
            {
                if (!type.IsAbstract && typeof(Loadin).IsAssignableFrom(type) && typeof(CoreLoadin) != type)
                {
                    try
                    {
                        Loadins.Add(CreateLoadin(type));
                    }
                    catch (Exception e)
                    {
                        s_tracer.Error("Cannot start the load-in " + type.FullName, e);
                    }
                }
            }
        }

        /// <summary>
        /// A server's load-ins: a new instance of the console's load-in of each product the server
        /// holds.
        /// </summary>
        public LoadinManager(LoadinManager consoleLoadins, List<LoadinInfo> serverLoadins)
        {
            m_serverLoadins = serverLoadins;
            foreach (Loadin consoleLoadin in consoleLoadins.Loadins)
            {
                if (HasLoadin(consoleLoadin.ProductInfo.ProductId))
                {
                    Loadins.Add(CreateLoadin(consoleLoadin.GetType()));
                }
            }
        }

        #endregion

        #region Properties

        /// <summary>The product and version of every load-in.</summary>
        public IEnumerable<LoadinInfo> LoadinInfo
        {
            get { return m_serverLoadins ?? Loadins.Select(l => FindLoadinInfo(l.ProductInfo.ProductId)).ToList(); }
        }

        public bool HasNonCoreLoadins
        {
            get { return Loadins.Any(l => !IsCoreLoadin(l)); }
        }

        #endregion

        #region Methods

        public override LoadinInfo FindLoadinInfo(ProductId productId)
        {
            return null == m_serverLoadins ? base.FindLoadinInfo(productId) : m_serverLoadins.FirstOrDefault(i => i.ProductId.Equals(productId));
        }

        public override bool HasLoadin(ProductId productId)
        {
            return null == m_serverLoadins ? base.HasLoadin(productId) : null != FindLoadinInfo(productId);
        }

        /// <summary>
        /// Adds to these load-ins (the snap-in's) a load-in of each product of the server's that
        /// they lack, and returns those added.
        /// </summary>
        public IList<Loadin> UnionLoadinInfo(ConsoleSnapin snapin, LoadinManager serverLoadins)
        {
            List<Loadin> added = new List<Loadin>();
            lock (Loadins)
            {
                foreach (Loadin serverLoadin in serverLoadins.Loadins)
                {
                    if (!base.HasLoadin(serverLoadin.ProductInfo.ProductId))
                    {
                        Loadin loadin = CreateLoadin(serverLoadin.GetType());
                        Loadins.Add(loadin);
                        added.Add(loadin);
                    }
                }
            }
            return added;
        }

        /// <summary>
        /// A product load-in takes the console's culture and shows its dialogs; the core load-in
        /// takes nothing.
        /// </summary>
        private static Loadin CreateLoadin(Type type)
        {
            ConstructorInfo constructor = type.GetConstructor(new Type[] { typeof(CultureInfo), typeof(bool) });
            if (null == constructor)
            {
                return (Loadin)Activator.CreateInstance(type);
            }
            return (Loadin)constructor.Invoke(new object[] { ConsoleResourceMgr.CurrCulture, true });
        }

        #endregion
    }
}
