using System;
using System.Globalization;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// The part of a load-in that runs its actions on workstations for the task processor.
    /// </summary>
    public interface IActionHandler
    {
        /// <summary>Gives the handler the culture for its texts and the way to reach agents.</summary>
        void Initialize(CultureInfo localeInfo, INetworkCommunication netComm);

        /// <summary>The processor that runs the action, or null for an action of another product.</summary>
        ActionProcessor GetActionProcessor(ActionId actionId);

        /// <summary>
        /// Whether the action of any product may run on the workstation in its current state;
        /// when not, failureResult says why.
        /// </summary>
        bool OkToProcessAction(TaskActionParams taskActionParams, WorkstationId workstationId, WorkstationStatus workstationStatus, out TaskActionResult failureResult);
    }

    /// <summary>
    /// Calls methods of a workstation's agent. Parameters travel as flat arrays of
    /// (name, type, value) triples.
    /// </summary>
    public interface INetworkCommunication
    {
        /// <summary>
        /// Calls methodName of classPath on the workstation's agent; on success outParams holds
        /// the agent's answer.
        /// </summary>
        CommunicationResult InvokeRemoteMethod(WorkstationId workstationId, ConnectionInfo connectionInfo, string classPath, string methodName, object[] inParams, out object[] outParams);

        /// <summary>The value of the named parameter in a parameter array.</summary>
        object RetrieveParamValue(object[] parameters, string name);
    }
}
