/*
 * Callback contract through which the groups manager service reports group events and rule events
 * with an event mask. Neither call is one-way, so the service waits for the client to return.
 */
using System;
using Obvilix.Console.Common;
using System.ServiceModel;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Groups;

namespace Obvilix.Common.Services
{
    [ServiceContract( Name = "CallbackContract", Namespace = "Obvilix.Services.GroupsManager" )]
    public interface IGroupsManagerCallbackContract : ILockableCallback
    {
        [OperationContract(Name = "OnGroupEvent")]
        void OnGroupEvent( GroupEventArgs args );

        [OperationContract(Name = "OnRuleEvent")]
        void OnRuleEvent( RuleId rule, Obvilix.Console.SDK.Groups.EWorkstationGroupsEvents eventMask );
    }
}
