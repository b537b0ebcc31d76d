using System;
using System.Collections.Generic;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// The actions of all load-ins with their behaviours, as they travel between the console
    /// and the task processor.
    /// </summary>
    [Serializable]
    public class WcfActionBehaviourCollection
    {
        public WcfActionBehaviourCollection(Dictionary<ActionId, ActionInfo> actions, Dictionary<ActionId, ActionBehaviour> actionBehaviours)
        {
            Actions = actions;
            ActionBehaviours = actionBehaviours;
        }

        public Dictionary<ActionId, ActionInfo> Actions { get; private set; }

        public Dictionary<ActionId, ActionBehaviour> ActionBehaviours { get; private set; }
    }
}
