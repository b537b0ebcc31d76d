using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// What the server does when an alert of a model is raised: each action with its
    /// destinations (for e-mail notification, the addresses it mails).
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "Obvilix.Console.SDK")]
    public class AlertBehaviour
    {
        /// <summary>
        /// The actions an alert can trigger.
        /// </summary>
        public enum EActionType
        {
            SendEmailNotification = 1
        }

        #region Fields

        [DataMember(Name = "Actions")]
        private Dictionary<EActionType, List<string>> m_actions = new Dictionary<EActionType, List<string>>();

        #endregion

        #region Construction

        public AlertBehaviour()
        {
        }

        /// <summary>
        /// A copy whose destination lists can be changed without touching the source.
        /// </summary>
        public AlertBehaviour(AlertBehaviour src)
        {
            foreach (KeyValuePair<EActionType, List<string>> action in src.m_actions)
            {
                m_actions[action.Key] = new List<string>(action.Value);
            }
        }

        #endregion

        #region Methods

        public bool ContainsAction(EActionType action)
        {
            return m_actions.ContainsKey(action);
        }

        /// <summary>
        /// The action's destinations; false (and null) when the behaviour lacks the action.
        /// </summary>
        public bool TryGetDestinations(EActionType action, out IList<string> destinations)
        {
            List<string> list;
            bool found = m_actions.TryGetValue(action, out list);
            destinations = list;
            return found;
        }

        /// <summary>
        /// Adds the action if it is missing, and the destination to its list.
        /// </summary>
        public void AddAction(EActionType action, string destination)
        {
            List<string> list;
            if (!m_actions.TryGetValue(action, out list))
            {
                list = new List<string>();
                m_actions[action] = list;
            }
            list.Add(destination);
        }

        /// <summary>
        /// Removes the action with all its destinations.
        /// </summary>
        public void RemoveAction(EActionType action)
        {
            m_actions.Remove(action);
        }

        #endregion
    }
}
