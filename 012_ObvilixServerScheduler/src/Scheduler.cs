using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Xml;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Server.Common;

namespace Obvilix.Server.Scheduler
{
    /// <summary>
    /// Called for each action of an event that runs, with the product id of the event; returns
    /// whether the action was taken.
    /// </summary>
    public delegate bool DelegateFireEvent(string productId, SchedulerEventArgs eventArgs);

    /// <summary>
    /// Keeps scheduled events in Scheduler.xml in the server's data folder, so that they outlive a
    /// restart, and fires the actions of each event when its time comes: a timer looks every
    /// second for events that are due. An event that runs moves on to its next run; a one-time
    /// event then has none and waits to be deleted. Events only fire while OnFireEvent has a
    /// handler, so none is lost before the owner subscribes.
    /// </summary>
    public class Scheduler : IDisposable
    {
        #region Fields

        const string DefaultCalendarName = "Default";
        const int CheckPeriod = 1000; // ms

        readonly object m_Sync = new object();
        readonly Tracing m_Tracer;
        readonly string m_FilePath;
        readonly SchedulerFactory m_Factory = new SchedulerFactory();
        readonly Calendar m_DefaultCalendar;
        readonly Timer m_Timer;
        bool m_Disposed;

        #endregion

        #region Construction

        public Scheduler(Tracing tracer)
        {
            m_Tracer = tracer;
            m_FilePath = ServerConstants.ServerConfigPath + "Scheduler.xml";
            m_DefaultCalendar = Load() ?? new Calendar(DefaultCalendarName);
            m_Timer = new Timer(OnTimer, null, CheckPeriod, Timeout.Infinite);
        }

        #endregion

        #region Events

        public event DelegateFireEvent OnFireEvent;

        #endregion

        #region Methods

        public SchedulerFactory GetSchedulerFactory()
        {
            return m_Factory;
        }

        public Calendar GetDefaultCalendar()
        {
            return m_DefaultCalendar;
        }

        /// <summary>
        /// The scheduled event of the task, or null.
        /// </summary>
        public EventDefinition GetEventDefinition(TaskId taskId)
        {
            lock (m_Sync)
            {
                return m_DefaultCalendar.Events.FirstOrDefault(e => e.TaskId.Equals(taskId));
            }
        }

        /// <summary>
        /// Adds the event to its calendar from its first run on. conflicts is set to the number of
        /// events of the calendar that run at the same time.
        /// </summary>
        public void ScheduleEvent(EventDefinition ev, ref int conflicts)
        {
            lock (m_Sync)
            {
                DateTime l_FirstRun = ev.TriggerInfo.GetFirstRunTime(DateTime.Now);
                ev.TriggerInfo.NextRunTime = l_FirstRun;
                conflicts = ev.OwnerCalendar.Events.Count(e => e.TriggerInfo.NextRunTime == l_FirstRun);
                ev.OwnerCalendar.Events.Add(ev);
                Save();
            }
        }

        /// <summary>
        /// Removes the event from the calendar, its own when calendar is null.
        /// </summary>
        public void RemoveEvent(EventDefinition ev, Calendar calendar)
        {
            lock (m_Sync)
            {
                (calendar ?? ev.OwnerCalendar).Events.Remove(ev);
                Save();
            }
        }

        /// <summary>
        /// Removes the event when it has no run after the given firing of its action.
        /// </summary>
        public void DeleteThisEventIfPossible(DateTime actionInstance, EventDefinition ev)
        {
            lock (m_Sync)
            {
                if (ev.TriggerInfo.NextRunTime <= actionInstance)
                {
                    RemoveEvent(ev, null);
                }
            }
        }

        /// <summary>
        /// Gives the task's event, and when renameActions is set its actions, the new name. False
        /// when the change cannot be saved; true as well when the task has no event.
        /// </summary>
        public bool RenameEvent(TaskId taskId, string newName, bool renameActions)
        {
            lock (m_Sync)
            {
                EventDefinition l_Event = GetEventDefinition(taskId);
                if (l_Event == null)
                {
                    return true;
                }
                l_Event.Name = newName;
                if (renameActions)
                {
                    l_Event.Actions.ForEach(a => a.Name = newName);
                }
                return Save();
            }
        }

        /// <summary>
        /// Fires at once the events whose time has come, those missed while the server was down
        /// included; a recurring one fires once and moves on to its next run after now.
        /// </summary>
        public void RunMisfiredActions()
        {
            FireDueEvents();
        }

        void OnTimer(object state)
        {
            FireDueEvents();
            lock (m_Sync)
            {
                if (!m_Disposed)
                {
                    m_Timer.Change(CheckPeriod, Timeout.Infinite);
                }
            }
        }

        void FireDueEvents()
        {
            DelegateFireEvent l_Handler = OnFireEvent;
            if (l_Handler == null)
            {
                return;
            }
            var l_Firings = new List<SchedulerEventArgs>();
            lock (m_Sync)
            {
                DateTime l_Now = DateTime.Now;
                foreach (EventDefinition l_Event in m_DefaultCalendar.Events)
                {
                    ScheduledTriggerInfo l_Trigger = l_Event.TriggerInfo;
                    DateTime l_Run = l_Trigger.NextRunTime;
                    if (l_Run != DateTime.MinValue && l_Run <= l_Now)
                    {
                        l_Trigger.NextRunTime = l_Trigger.GetNextRunTime(l_Now);
                        l_Firings.AddRange(l_Event.Actions.Select(a => new SchedulerEventArgs(a, l_Run)));
                    }
                }
                if (l_Firings.Count > 0)
                {
                    Save();
                }
            }
            // Outside the lock: the handlers call back into the scheduler.
            foreach (SchedulerEventArgs l_Firing in l_Firings)
            {
                try
                {
                    if (!l_Handler(l_Firing.ActionDefinition.OwnerEvent.ProductId, l_Firing))
                    {
                        m_Tracer.Warning("Scheduler: the action of event " + l_Firing.ActionDefinition.OwnerEvent.Name + " was not taken");
                    }
                }
                catch (Exception l_E)
                {
                    m_Tracer.Error("Scheduler: firing event " + l_Firing.ActionDefinition.OwnerEvent.Name + " failed", l_E);
                }
            }
        }

        #endregion

        #region XML file

        /// <summary>
        /// The calendar in the file, or null when there is no file or it cannot be read.
        /// </summary>
        Calendar Load()
        {
            if (!File.Exists(m_FilePath))
            {
                return null;
            }
            try
            {
                Calendar l_Calendar;
                using (XmlReader l_Reader = XmlReader.Create(m_FilePath))
                {
                    l_Calendar = (Calendar)new DataContractSerializer(typeof(Calendar)).ReadObject(l_Reader);
                }
                foreach (EventDefinition l_Event in l_Calendar.Events)
                {
                    l_Event.OwnerCalendar = l_Calendar;
                    l_Event.Actions.ForEach(a => a.OwnerEvent = l_Event);
                }
                return l_Calendar;
            }
            catch (Exception l_E)
            {
                m_Tracer.Error("Scheduler: cannot read " + m_FilePath + ", starting without events", l_E);
                return null;
            }
        }

        bool Save()
        {
            try
            {
                using (XmlWriter l_Writer = XmlWriter.Create(m_FilePath, new XmlWriterSettings { Indent = true }))
                {
                    new DataContractSerializer(typeof(Calendar)).WriteObject(l_Writer, m_DefaultCalendar);
                }
                return true;
            }
            catch (Exception l_E)
            {
                m_Tracer.Error("Scheduler: cannot save " + m_FilePath, l_E);
                return false;
            }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Stops the timer and saves the events.
        /// </summary>
        public void Dispose()
        {
            lock (m_Sync)
            {
                if (!m_Disposed)
                {
                    m_Disposed = true;
                    m_Timer.Dispose();
                    Save();
                }
            }
        }

        #endregion
    }
}
