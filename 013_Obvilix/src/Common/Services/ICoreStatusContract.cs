using System.ServiceModel;

namespace Obvilix.Common.Services
{
    /// <summary>
    /// The Core Server's status service (endpoint CoreStatus.svc): what a console asks before
    /// and while it is logged in.
    /// </summary>
    [ServiceContract(Name = "CoreStatusContract", Namespace = "Obvilix.Services.CoreStatus")]
    public interface ICoreStatusContract
    {
        /// <summary>What the server tells about itself; asked without credentials.</summary>
        [OperationContract]
        CoreStatus GetServerStatus();

        /// <summary>
        /// Whether the credentials the call carries (WcfObjectFactory.CallerUserName and
        /// CallerPassword) are those of an active user of the server.
        /// </summary>
        [OperationContract]
        bool IsValidUser();

        /// <summary>How many consoles are connected to the server.</summary>
        [OperationContract]
        int GetNumberOfConnectedConsoles();
    }
}
