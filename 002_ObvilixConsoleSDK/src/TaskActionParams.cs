using System;
using System.Collections.Generic;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// What a task does: the action, the task's name and the action's own parameters. Each
    /// product derives its parameters from this class; the task processor fills in the action's
    /// ActionInfo when it takes the task.
    /// </summary>
    [Serializable]
    public class TaskActionParams
    {
        #region Fields

        private ActionId m_actionId;
        private string m_taskName;
        private ActionInfo m_ActionInfo;
        private Dictionary<string, DetailsInfo> m_details = new Dictionary<string, DetailsInfo>();

        #endregion

        #region Construction

        public TaskActionParams(ActionId actionId)
        {
            m_actionId = actionId;
        }

        public TaskActionParams(TaskActionParams src)
        {
            m_actionId = src.m_actionId;
            m_taskName = src.m_taskName;
            m_ActionInfo = src.m_ActionInfo;
            m_details = new Dictionary<string, DetailsInfo>(src.m_details);
        }

        #endregion

        #region Properties

        public ActionId ActionId
        {
            get { return m_actionId; }
        }

        public string TaskName
        {
            get { return m_taskName; }
            set { m_taskName = value; }
        }

        /// <summary>
        /// The action's description as the task processor knows it; null until the task
        /// processor has taken the task.
        /// </summary>
        public ActionInfo ActionInfo
        {
            get { return m_ActionInfo; }
        }

        /// <summary>
        /// Extra lines the console shows for the task, keyed by name.
        /// </summary>
        public Dictionary<string, DetailsInfo> Details
        {
            get { return m_details; }
        }

        #endregion

        #region Methods

        public virtual TaskActionParams Clone()
        {
            return new TaskActionParams(this);
        }

        #endregion
    }

    /// <summary>
    /// One extra line shown with a task: a caption and its value.
    /// </summary>
    [Serializable]
    public class DetailsInfo
    {
        public DetailsInfo(string displayNameId, string value)
        {
            DisplayNameId = displayNameId;
            Value = value;
        }

        public string DisplayNameId { get; private set; }

        public string Value { get; private set; }
    }
}
