namespace Obvilix.Console.SDK
{
    /// <summary>
    /// Where the server's file manager keeps an uploaded file: DataStore is the server's data
    /// folder, where the files that tasks hand to workstations wait.
    /// </summary>
    public enum EFileManagerLocation
    {
        DataStore
    }
}
