namespace Obvilix.Console.MMC
{
    /// <summary>
    /// Image indices of the task rows in the task summary views.
    /// </summary>
    internal static class GroupImageIndex
    {
        public static readonly int ScheduledTask = (int)ConsoleImage.ScheduledTasks;

        public static readonly int RecurentTask = (int)ConsoleImage.ScheduledRepeatingTasks;
    }
}
