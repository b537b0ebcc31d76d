/*
 * Wraps a copied TaskStatus together with the task processor that produced it. The first read of a
 * null Workstations value asks the processor for that task id, and the result is cached for later
 * reads.
 */
using System.Runtime.Serialization;

using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Server.TaskProcessor
{
    [DataContract]
    public sealed class ConsoleTaskStatus : TaskStatus
    {
        public override TaskWorkstations Workstations
        {
            get
            {
                if (null == base.Workstations)
                {
                    base.Workstations = m_taskProcessor.GetTaskWorkstationsStatus(base.Id);
                }
                return base.Workstations;
            }
            set { base.Workstations = value; }
        }

        private ITaskProcessor m_taskProcessor;
        internal ConsoleTaskStatus(TaskStatus taskStatus, ITaskProcessor taskProcessor)
            : base(taskStatus)
        {
            m_taskProcessor = taskProcessor;
        }
    }
}
