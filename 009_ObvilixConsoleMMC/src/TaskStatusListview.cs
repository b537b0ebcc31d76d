using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// Base of the views of one task: the task shown and which of its workstations (the node
    /// type of the task node the view belongs to).
    /// </summary>
    internal class TaskStatusListview : CoreListView
    {
        protected TaskId m_taskId;

        protected ETaskNodeType m_eInfoType;
    }
}
