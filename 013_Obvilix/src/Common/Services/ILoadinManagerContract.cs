using System.Collections.Generic;
using System.ServiceModel;
using Obvilix.Common.Loadins;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Common.Services
{
    /// <summary>
    /// The Core Server's load-in manager service (endpoint LoadinManager.svc), reached through
    /// LoadinManagerClient: which load-ins the server holds, and their server settings.
    /// </summary>
    [ServiceContract(Name = "LoadinManagerContract", Namespace = "Obvilix.Services.LoadinManager")]
    public interface ILoadinManagerContract
    {
        /// <summary>The product and version of every load-in of the server.</summary>
        [OperationContract]
        [NetDataContractFormat]
        List<LoadinInfo> GetLoadins();

        /// <summary>The server settings of a product's load-in; null for a product it lacks.</summary>
        [OperationContract]
        [NetDataContractFormat]
        ServerLoadinConfiguration GetConfiguration(ProductId product);

        /// <summary>Keeps new server settings for a product's load-in.</summary>
        [OperationContract]
        [NetDataContractFormat]
        void SaveConfiguration(ProductId product, ServerLoadinConfiguration configuration);
    }
}
