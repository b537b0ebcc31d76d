using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Obvilix.Server.Scheduler
{
    /// <summary>
    /// A named set of scheduled events; the scheduler keeps one, its default calendar, in its XML
    /// file.
    /// </summary>
    [DataContract(Namespace = "Obvilix.Server.Scheduler")]
    public class Calendar
    {
        [DataMember(Name = "Name")]
        private string m_Name;

        [DataMember(Name = "Events")]
        private List<EventDefinition> m_Events;

        internal Calendar(string name)
        {
            m_Name = name;
            m_Events = new List<EventDefinition>();
        }

        public string Name
        {
            get { return m_Name; }
        }

        internal List<EventDefinition> Events
        {
            get { return m_Events; }
        }
    }
}
