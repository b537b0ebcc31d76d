using System;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// The outcome of one call to a workstation's agent. A failed call carries a failure code of
    /// ETaskManagerActionFailureCode and a message.
    /// </summary>
    [Serializable]
    public class CommunicationResult
    {
        #region Construction

        /// <summary>
        /// A call that succeeded.
        /// </summary>
        public CommunicationResult()
        {
        }

        public CommunicationResult(int failureCode, string message)
        {
            Failed = true;
            FailureCode = failureCode;
            Message = message;
        }

        #endregion

        #region Properties

        public bool Failed { get; private set; }

        public bool Succeeded
        {
            get { return !Failed; }
        }

        public int FailureCode { get; private set; }

        public string Message { get; private set; }

        #endregion
    }
}
