using System;
using System.IO;
using Obvilix.Server.Common;
using Xunit.Abstractions;
using Xunit.Sdk;

[assembly: Xunit.TestFramework("Obvilix.Tests.ServerDataFolder", "Obvilix.Tests")]
// The server's parts are process-wide singletons (ServerConfig, the data store): one test at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Obvilix.Tests
{
    /// <summary>
    /// Runs before any test: points the server's data folder (OBVILIX_SERVER_DATA) at a new,
    /// empty temp folder. ServerConfig.Instance is a process-wide singleton that reads the folder
    /// once, so this must come before anything touches the server's parts.
    /// </summary>
    public class ServerDataFolder : XunitTestFramework
    {
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "obvilix-tests", Guid.NewGuid().ToString("N"));

        public ServerDataFolder(IMessageSink messageSink) : base(messageSink)
        {
            Environment.SetEnvironmentVariable(ServerConstants.DataFolderSetting, Folder);
        }
    }
}
