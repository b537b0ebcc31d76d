/*
 * WCF callback contract, published as "Callback" in the Obvilix.Services.Security namespace, that
 * delivers each role change as one RoleManagerEventArgs message.
 */
using System.ServiceModel;

namespace Obvilix.Common.ServiceInfrastructure
{
    [ServiceContract(Name = "Callback", Namespace = "Obvilix.Services.Security", CallbackContract = typeof(IRoleManagerCallbackContract))]
    public interface IRoleManagerCallbackContract
    {
        [OperationContract(Name = "OnUserRoleUpdated")]
        void OnUserRoleUpdated(RoleManagerEventArgs eventArgs);
    }
}
