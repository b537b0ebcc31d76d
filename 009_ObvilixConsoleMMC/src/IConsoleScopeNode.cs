namespace Obvilix.Console.MMC
{
    /// <summary>
    /// A node of the console's scope tree as the console's own code sees it.
    /// </summary>
    public interface IConsoleScopeNode
    {
        string DisplayName { get; }

        object Tag { get; }
    }
}
