using System;
using System.Runtime.Serialization;

namespace Obvilix.Console.Common
{
    /// <summary>
    /// A call to a workstation failed with a code from the workstation's side (for example a WMI
    /// HRESULT).
    /// </summary>
    [Serializable]
    public class ConsoleCommunicationException : Exception
    {
        public ConsoleCommunicationException(string message, int failureCode)
            : base(message)
        {
            FailureCode = failureCode;
        }

        protected ConsoleCommunicationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            FailureCode = info.GetInt32("FailureCode");
        }

        public int FailureCode { get; private set; }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("FailureCode", FailureCode);
        }
    }
}
