/*
 * Failure codes for workstation action results, each tagged with a resource key in its Description
 * attribute; values count up from 0 in declaration order.
 */
namespace Obvilix.Server.TaskProcessor
{
    using System.ComponentModel;

    public enum ETaskProcessorActionFailureCode
    {
        [Description("tag_tar_invalid")]
        invalid = 0,
        [Description("tag_tar_no_failure")]
        no_failure,
        [Description("tag_tar_failed")]
        failed,
        [Description("tag_fcs_taskExecuteAccessDenied")]
        taskExecuteAccessDenied,
        [Description("tag_fcs_taskExecuteAccessGranted")]
        taskExecuteAccessGranted,
        [Description("tag_fcs_endpointNotFound")]
        endpointNotFound,
        [Description("tag_fcs_communicationError")]
        communicationError,
        [Description("tag_tar_rpcTimeout")]
        communicationTimeout,
        [Description("tag_tar_AeProtectionMustBeDisabled")]
        AEProtectionMustBeDisabled,
        [Description("tag_tar_DfWorkstationMustBeThawed")]
        DFWorkstationMustBeThawed,
        /// <summary>
        /// An alias that shares value 5 with endpointNotFound, so either name yields the same code.
        /// </summary>
        ERROR_ENDPOINT_NOT_FOUND = endpointNotFound,
        /// <summary>
        /// Set explicitly to 10; left implicit it would follow the alias and become 6, the same
        /// value as communicationError.
        /// </summary>
        [Description("tag_tar_AgentBusy")]
        AGENT_BUSY = DFWorkstationMustBeThawed + 1
    };
}
