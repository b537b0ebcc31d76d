/*
 * Holds a task processor action's integer result code as a serializable TaskActionResult, where
 * code 1 means success and FailureMessage turns any code into text through the enum's Description
 * attribute and the console resource manager. The copy constructor and Clone carry the code along
 * with the base class state.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using Obvilix.Common;
using Obvilix.Console.SDK;
using Obvilix.Common.Services;
using Obvilix.Console.Common;

namespace Obvilix.Server.TaskProcessor
{
    [Serializable]
    [Product("{B6267655-C0DE-4057-B801-F9FF8612A9C9}")]
    class TaskProcessorActionResult : TaskActionResult
    {
        private int m_resultCode;

        public override bool Succeeded
        {
            // Only code 1 counts as success, so a result made by the parameterless constructor
            // (code 0) reports failure.
            get { return ResultCode == 1; }
        }

        public override int ResultCode
        {
            get { return m_resultCode; }
        }

        public override String FailureMessage
        {
            get { return GetResultString((ETaskProcessorActionFailureCode)ResultCode); }
        }

        public TaskProcessorActionResult()
        {
            m_resultCode = 0;
        }

        public TaskProcessorActionResult(ETaskProcessorActionFailureCode resultCode)
        {
            m_resultCode = (int)resultCode;
        }

        public TaskProcessorActionResult(TaskProcessorActionResult src)
            : base(src)
        {
            m_resultCode = src.m_resultCode;
        }

        public override TaskActionResult Clone()
        {
            return new TaskProcessorActionResult(this);
        }

        public static String GetResultString(ETaskProcessorActionFailureCode eError)
        {
            String strError = null;
            // For a value with no enum member, such as a cast 99, ToString gives "99", GetField
            // finds nothing and that text is returned.
            FieldInfo fi = eError.GetType().GetField(eError.ToString());
            if (fi == null)
            {
                strError = eError.ToString();
            }
            else
            {
                DescriptionAttribute[] attrs =
                    (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);
                // The Description text is used as a resource key, not as the shown message.
                strError = (attrs.Length > 0) ? ConsoleResourceMgr.GetString(attrs[0].Description) : eError.ToString();
            }
            return strError;
        }
    }
}
