using System;

namespace Obvilix.Server.Common
{
    /// <summary>
    /// Settings of the task processor: thread limits, retry delays and where the task data lives.
    /// </summary>
    public class TaskProcessorConfig : ServerConfigXmlBase
    {
        public TaskProcessorConfig()
        {
            TaskStatusUpdatePeriod = TimeSpan.FromSeconds(2);
            PersistenceInterval = TimeSpan.FromSeconds(30);
            UseMaxTaskThreadsAlgorithm = true;
            MaxTaskThreads = 10;
            UseMaxThreadsAlgorithm = false;
            MaxThreads = 50;
            MaxThreadsPerTask = 10;
            MaxSimultWakeupTaskThreads = 20;
            InitialNonResponseDelay = TimeSpan.FromSeconds(30);
            MaxNonResponseDelay = TimeSpan.FromMinutes(5);
            MaxRetriesForAgentNotFoundError = 3;
            DefaultThreadTimeout = TimeSpan.FromMinutes(5);
            ScheduledTaskActivationWindow = TimeSpan.FromHours(1);
        }

        /// <summary>
        /// How long task status notifications are gathered before they go to the consoles.
        /// </summary>
        public TimeSpan TaskStatusUpdatePeriod { get; set; }

        /// <summary>
        /// Shortest time between two saves of the task data.
        /// </summary>
        public TimeSpan PersistenceInterval { get; set; }

        /// <summary>
        /// Limit the number of running tasks (MaxTaskThreads) rather than of threads.
        /// </summary>
        public bool UseMaxTaskThreadsAlgorithm { get; set; }

        public int MaxTaskThreads { get; set; }

        /// <summary>
        /// Limit the number of workstation threads of all tasks together (MaxThreads).
        /// </summary>
        public bool UseMaxThreadsAlgorithm { get; set; }

        public int MaxThreads { get; set; }

        public int MaxThreadsPerTask { get; set; }

        /// <summary>
        /// Workstations a wake-up task wakes at the same time.
        /// </summary>
        public int MaxSimultWakeupTaskThreads { get; set; }

        /// <summary>
        /// First wait before a workstation that did not answer is tried again; it doubles up to
        /// MaxNonResponseDelay.
        /// </summary>
        public TimeSpan InitialNonResponseDelay { get; set; }

        public TimeSpan MaxNonResponseDelay { get; set; }

        /// <summary>
        /// Tries in a row on a workstation whose agent was not found before it counts as failed.
        /// </summary>
        public int MaxRetriesForAgentNotFoundError { get; set; }

        /// <summary>
        /// Time an action may take on a workstation when the task sets none.
        /// </summary>
        public TimeSpan DefaultThreadTimeout { get; set; }

        /// <summary>
        /// A scheduled task that starts later than this after its trigger time is too late.
        /// </summary>
        public TimeSpan ScheduledTaskActivationWindow { get; set; }

        /// <summary>
        /// The task state file, in the server's data folder.
        /// </summary>
        public string TaskDataFile
        {
            get { return ServerConstants.ServerConfigPath + "TaskState.dat"; }
        }
    }
}
