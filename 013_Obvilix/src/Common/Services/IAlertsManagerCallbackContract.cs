/*
 * WCF callback contract through which the alerts manager service pushes alert and alert-model
 * events to a client, one-way; inheriting ILockableCallback adds the KeepAlive ping used to check
 * the client's channel.
 */
using Obvilix.Console.Common;
using System.ServiceModel;
using Obvilix.Console.SDK;

namespace Obvilix.Common.Services
{
    [ServiceContract( Name = "CallbackContract", Namespace = "Obvilix.Services.AlertsManager" )]
    public interface IAlertsManagerCallbackContract : ILockableCallback
    {
        [OperationContract( Name = "OnAlertEvent", IsOneWay = true )]
        [ServiceKnownType(typeof(AlertModel))]
        [ServiceKnownType(typeof(Alert))]
        void OnAlertEvent( AlertEvent args );

        [OperationContract( Name = "OnAlertModelEvent", IsOneWay = true )]
        void OnAlertModelEvent( AlertModelEvent args );
    }
}
