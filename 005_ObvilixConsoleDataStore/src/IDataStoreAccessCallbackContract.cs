/*
 * WCF callback contract over which the service pushes one-way database change notifications, each
 * carrying a notification type and change arguments.
 */
using System.ServiceModel;
using Obvilix.Console.SDK.Datastore;

namespace Obvilix.Console.DataStore
{
    [ServiceContract(Name = "CallbackContract", Namespace = "Obvilix.Services.DataStoreAccess")]
    public interface IDataStoreAccessCallbackContract
    {
        //all communication is async
        [OperationContract(IsOneWay = true)]
        void OnDatabaseEvent(EnterpiseNotification type, ChangeEventArgs args);
    }
}
