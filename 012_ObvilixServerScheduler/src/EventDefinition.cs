using System.Collections.Generic;
using System.Runtime.Serialization;
using Obvilix.Console.SDK;

namespace Obvilix.Server.Scheduler
{
    /// <summary>
    /// A scheduled event: when it runs (its trigger), the task and product it belongs to, and the
    /// actions that fire when it runs.
    /// </summary>
    [DataContract(Namespace = "Obvilix.Server.Scheduler")]
    public class EventDefinition
    {
        [DataMember(Name = "Name")]
        private string m_Name;

        [DataMember(Name = "ProductId")]
        private string m_ProductId;

        [DataMember(Name = "TaskId")]
        private string m_TaskId;

        [DataMember(Name = "Trigger")]
        private ScheduledTriggerInfo m_TriggerInfo;

        [DataMember(Name = "Actions")]
        private List<ActionDefinition> m_Actions;

        internal EventDefinition(string name, Calendar calendar, ScheduledTriggerInfo triggerInfo, string productId, TaskId taskId)
        {
            m_Name = name;
            OwnerCalendar = calendar;
            m_TriggerInfo = triggerInfo;
            m_ProductId = productId;
            m_TaskId = taskId.ToString();
            m_Actions = new List<ActionDefinition>();
        }

        public string Name
        {
            get { return m_Name; }
            internal set { m_Name = value; }
        }

        public string ProductId
        {
            get { return m_ProductId; }
        }

        public TaskId TaskId
        {
            get { return new TaskId(m_TaskId); }
        }

        public ScheduledTriggerInfo TriggerInfo
        {
            get { return m_TriggerInfo; }
        }

        /// <summary>
        /// The calendar the event is (to be) scheduled in.
        /// </summary>
        public Calendar OwnerCalendar { get; internal set; }

        internal List<ActionDefinition> Actions
        {
            get { return m_Actions; }
        }

        public void AddAction(ActionDefinition action)
        {
            action.OwnerEvent = this;
            m_Actions.Add(action);
        }
    }
}
