/*
 * WCF callback contract, exposed as "Callback" in the Obvilix.Services.Security namespace and
 * naming itself as its callback type; clients implement it to receive membership events.
 */
using System.ServiceModel;

namespace Obvilix.Common.ServiceInfrastructure
{
    [ServiceContract(Name = "Callback", Namespace = "Obvilix.Services.Security", CallbackContract = typeof(IMembershipManagerCallbackContract))]
    public interface IMembershipManagerCallbackContract
    {
        /// <summary>
        /// The explicit operation name fixes the wire name, so renaming the C# method leaves the
        /// contract unchanged.
        /// </summary>
        [OperationContract(Name = "OnUserUpdated")]
        void OnUserUpdated(string user, EMembershipEventType eventType);
    }
}
