using System.Runtime.Serialization;
using Obvilix.Console.SDK;

namespace Obvilix.Server.Scheduler
{
    /// <summary>
    /// An action of a scheduled event: it fires, through Scheduler.OnFireEvent, each time the event
    /// runs.
    /// </summary>
    [DataContract(Namespace = "Obvilix.Server.Scheduler")]
    public class ActionDefinition
    {
        [DataMember(Name = "Name")]
        private string m_Name;

        internal ActionDefinition(string name, EventDefinition ownerEvent)
        {
            m_Name = name;
            OwnerEvent = ownerEvent;
        }

        public string Name
        {
            get { return m_Name; }
            internal set { m_Name = value; }
        }

        public EventDefinition OwnerEvent { get; internal set; }

        /// <summary>
        /// The task of the action's event.
        /// </summary>
        public TaskId TaskId
        {
            get { return OwnerEvent.TaskId; }
        }
    }
}
