using System;
using System.ComponentModel;
using System.Reflection;
using Obvilix.Console.SDK;

namespace Obvilix.Console.Common
{
    /// <summary>
    /// Codes of the results that the task manager itself gives a workstation: the action could not
    /// be run, or the call to the workstation failed. Each Description holds a resource tag for
    /// the message text.
    /// </summary>
    [Serializable]
    public enum ETaskManagerActionFailureCode
    {
        [Description("tag_tmar_no_failure")]
        no_failure = 3000,
        [Description("tag_tar_failed")]
        failed,
        [Description("tag_tmar_TASK_CANCELLED")]
        TASK_CANCELLED,
        [Description("tag_tmar_ACTIONTHREAD_ABORTED")]
        ACTIONTHREAD_ABORTED,
        [Description("tag_tmar_PREVIOUS_ACTION_NOT_FINISHED")]
        PREVIOUS_ACTION_NOT_FINISHED,
        [Description("tag_tmar_SCHEDULED_TASK_TOO_LATE")]
        SCHEDULED_TASK_TOO_LATE,
        [Description("tag_tmar_WORKSTATION_NOT_MANAGED")]
        WORKSTATION_NOT_MANAGED,
        [Description("tag_tmar_ERROR_LAST_SCHEDULE_INFO")]
        ERROR_LAST_SCHEDULE_INFO,
        [Description("tag_tmar_WORKSTATION_RESPONSE_TIMED_OUT")]
        WORKSTATION_RESPONSE_TIMED_OUT,
        [Description("tag_tmar_PROCESSING_TIMEOUT")]
        PROCESSING_TIMEOUT,
        [Description("tag_tmar_TaskStorageFailure")]
        TaskStorageFailure,
        [Description("tag_tmar_wksWmiCommNSClass")]
        wksWmiCommNSClass,
        [Description("tag_tmar_wksITARemoteServiceError")]
        wksITARemoteServiceError,
        [Description("tag_tmar_wksAccessDenied")]
        wksAccessDenied,
        [Description("tag_tmar_wksAddressUnavailable")]
        wksAddressUnavailable,
        [Description("tag_tmar_wksCommExceptionUnknown")]
        wksCommExceptionUnknown
    }

    /// <summary>
    /// A result that the task manager gives a workstation when the action itself did not decide
    /// one. Only no_failure counts as success.
    /// </summary>
    [Serializable]
    public class TaskManagerActionResult : TaskActionResult
    {
        #region Fields

        private ETaskManagerActionFailureCode m_code;

        #endregion

        #region Construction

        public TaskManagerActionResult(ETaskManagerActionFailureCode code)
        {
            m_code = code;
        }

        public TaskManagerActionResult(TaskManagerActionResult src)
            : base(src)
        {
            m_code = src.m_code;
        }

        #endregion

        #region TaskActionResult

        public override int ResultCode
        {
            get { return (int)m_code; }
        }

        public override bool Succeeded
        {
            get { return ETaskManagerActionFailureCode.no_failure == m_code; }
        }

        /// <summary>
        /// The text of the code's resource tag, or the code's name where it has none.
        /// </summary>
        public override string FailureMessage
        {
            get
            {
                FieldInfo field = typeof(ETaskManagerActionFailureCode).GetField(m_code.ToString());
                if (null == field)
                {
                    return m_code.ToString();
                }
                DescriptionAttribute[] attrs = (DescriptionAttribute[])field.GetCustomAttributes(typeof(DescriptionAttribute), false);
                return attrs.Length > 0 ? ConsoleResourceMgr.GetString(attrs[0].Description) : m_code.ToString();
            }
        }

        public override TaskActionResult Clone()
        {
            return new TaskManagerActionResult(this);
        }

        #endregion
    }
}
