using System;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// The outcome of an action on one workstation. Each product derives its own result with its
    /// own codes and messages.
    /// </summary>
    [Serializable]
    public abstract class TaskActionResult
    {
        #region Construction

        protected TaskActionResult()
        {
        }

        protected TaskActionResult(TaskActionResult src)
        {
        }

        #endregion

        #region Properties

        public abstract int ResultCode { get; }

        public abstract string FailureMessage { get; }

        public abstract bool Succeeded { get; }

        public bool Failed
        {
            get { return !Succeeded; }
        }

        #endregion

        #region Methods

        public abstract TaskActionResult Clone();

        /// <summary>
        /// The result of an action whose call to the workstation failed.
        /// </summary>
        public static TaskActionResult CreateTaskCommunicationResult(CommunicationResult result)
        {
            ETaskManagerActionFailureCode code = ETaskManagerActionFailureCode.wksCommExceptionUnknown;
            if (Enum.IsDefined(typeof(ETaskManagerActionFailureCode), result.FailureCode))
            {
                code = (ETaskManagerActionFailureCode)result.FailureCode;
            }
            return new TaskManagerActionResult(code);
        }

        #endregion
    }

    /// <summary>
    /// Names the product whose codes a result class carries.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ProductAttribute : Attribute
    {
        public ProductAttribute(string productId)
        {
            ProductId = new ProductId(productId);
        }

        public ProductId ProductId { get; private set; }
    }
}
