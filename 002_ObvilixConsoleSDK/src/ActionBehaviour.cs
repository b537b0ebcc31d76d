using System;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// How a task runs its action: how long it stays active to retry workstations that are
    /// offline, whether it wakes them, how many workstations it runs at once, and which of these
    /// settings the console lets the user change.
    /// </summary>
    [Serializable]
    public class ActionBehaviour
    {
        #region Construction

        /// <summary>
        /// Active time off (its length preset to an hour): the task runs once on the
        /// workstations that answer.
        /// </summary>
        public ActionBehaviour()
            : this(TimeSpan.FromHours(1))
        {
            EnableActiveTime = false;
        }

        /// <summary>
        /// The task stays active for the given time.
        /// </summary>
        public ActionBehaviour(TimeSpan activeTime)
        {
            ActiveTime = activeTime;
            EnableActiveTime = true;
            EnableCustomActionBehaviour = true;
            EnableBehaviourConfiguration = true;
            RequireLoadinPermission = true;
            ShowActiveTime = true;
            ShowAutomaticWOL = true;
            ShowAlwaysPrompt = true;
            IsActiveTimeEditable = true;
            IsAutomaticWOLEditable = true;
            IsAlwaysPromptEditable = true;
            IsNotifyOnCompletionEditable = true;
        }

        public ActionBehaviour(ActionBehaviour src)
        {
            CopySettingsFrom(src);
        }

        #endregion

        #region Settings

        /// <summary>Whether the settings below apply at all; off means run once.</summary>
        public bool EnableCustomActionBehaviour { get; set; }

        /// <summary>Whether the behaviour may be changed for a task.</summary>
        public bool EnableBehaviourConfiguration { get; set; }

        public bool EnableActiveTime { get; set; }

        /// <summary>How long the task keeps retrying workstations.</summary>
        public TimeSpan ActiveTime { get; set; }

        /// <summary>Wake offline workstations with Wake-on-LAN while the task is active.</summary>
        public bool EnableAutomaticWOL { get; set; }

        /// <summary>Show the behaviour dialog each time a task of the action is created.</summary>
        public bool AlwaysShowBehaviourPrompt { get; set; }

        public bool NotifyOnCompletion { get; set; }

        /// <summary>How many workstations the task runs at once; 0 uses the server's setting.</summary>
        public int RecommendedParallelWorkstations { get; set; }

        /// <summary>Run without waiting for other tasks on the same workstations.</summary>
        public bool SkipWorkstationQueue { get; set; }

        /// <summary>Ask the load-ins whether the action may run on each workstation.</summary>
        public bool RequireLoadinPermission { get; set; }

        /// <summary>How long one workstation's action may take; zero uses the server's setting.</summary>
        public TimeSpan ActionTimeoutTime { get; set; }

        #endregion

        #region What the console offers

        public bool ShowActiveTime { get; set; }

        public bool ShowAutomaticWOL { get; set; }

        public bool ShowAlwaysPrompt { get; set; }

        public bool IsActiveTimeEditable { get; set; }

        public bool IsAutomaticWOLEditable { get; set; }

        public bool IsAlwaysPromptEditable { get; set; }

        public bool IsNotifyOnCompletionEditable { get; set; }

        #endregion

        #region Methods

        public void CopySettingsFrom(ActionBehaviour src)
        {
            EnableCustomActionBehaviour = src.EnableCustomActionBehaviour;
            EnableBehaviourConfiguration = src.EnableBehaviourConfiguration;
            EnableActiveTime = src.EnableActiveTime;
            ActiveTime = src.ActiveTime;
            EnableAutomaticWOL = src.EnableAutomaticWOL;
            AlwaysShowBehaviourPrompt = src.AlwaysShowBehaviourPrompt;
            NotifyOnCompletion = src.NotifyOnCompletion;
            RecommendedParallelWorkstations = src.RecommendedParallelWorkstations;
            SkipWorkstationQueue = src.SkipWorkstationQueue;
            RequireLoadinPermission = src.RequireLoadinPermission;
            ActionTimeoutTime = src.ActionTimeoutTime;
            ShowActiveTime = src.ShowActiveTime;
            ShowAutomaticWOL = src.ShowAutomaticWOL;
            ShowAlwaysPrompt = src.ShowAlwaysPrompt;
            IsActiveTimeEditable = src.IsActiveTimeEditable;
            IsAutomaticWOLEditable = src.IsAutomaticWOLEditable;
            IsAlwaysPromptEditable = src.IsAlwaysPromptEditable;
            IsNotifyOnCompletionEditable = src.IsNotifyOnCompletionEditable;
        }

        #endregion
    }
}
