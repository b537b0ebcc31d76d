namespace Obvilix.Server.Scheduler
{
    /// <summary>
    /// How an action's time relates to its event's time.
    /// </summary>
    public enum RelativeTimeType
    {
        /// <summary>
        /// The action runs at the event's own time.
        /// </summary>
        NoRelativeTime
    }
}
