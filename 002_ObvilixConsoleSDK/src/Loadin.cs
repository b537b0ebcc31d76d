using System;
using System.Collections.Generic;
using System.Linq;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// A product load-in: its product, its actions, privileges and roles, and its settings. The
    /// Core Server creates each load-in and hands it the server; a load-in that runs actions on
    /// workstations also implements IActionHandler.
    /// </summary>
    public abstract partial class Loadin
    {
        #region Server half

        public abstract ProductInfo ProductInfo { get; }

        /// <summary>The actions this product defines.</summary>
        public abstract ICollection<ActionInfo> Actions { get; }

        public abstract IList<Privilege> ProductPrivileges { get; }

        /// <summary>The product's roles, each with its privileges.</summary>
        public abstract IList<PrivilegeGroup> DefaultPrivilegeGroups { get; }

        public abstract ServerLoadinConfiguration ServerConfiguration { get; set; }

        /// <summary>The Core Server, once Initialize(ICoreServer) has run.</summary>
        protected ICoreServer OwnerServer { get; private set; }

        public virtual void Initialize(ICoreServer ownerServer)
        {
            OwnerServer = ownerServer;
        }

        /// <summary>The action of the given id, or null when the product has none.</summary>
        public virtual ActionInfo GetActionInfo(ActionId actionId)
        {
            return Actions.FirstOrDefault(a => a.ActionId.Equals(actionId));
        }

        public virtual IList<ActionInfo> GetAllActionInfo()
        {
            return new List<ActionInfo>(Actions);
        }

        /// <summary>Stops the load-in's work, waiting at most maxWaitMs.</summary>
        public virtual void Shutdown(int maxWaitMs)
        {
        }

        #endregion
    }
}
