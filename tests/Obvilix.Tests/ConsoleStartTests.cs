using System;
using System.IO;
using System.Reflection;
using Microsoft.ManagementConsole;
using Obvilix.Console.Common;
using Obvilix.Console.MMC;
using Xunit;

namespace Obvilix.Tests
{
    /// <summary>
    /// J0: mmc.exe starts the console. The MMC stand-in initialises ConsoleSnapin, which makes the
    /// root node with its home page and the Reports node as its last child; shutting down saves
    /// the connections list. The console's data folder (under the user's local application data,
    /// XDG_DATA_HOME under Mono) is a temp folder for the test.
    /// </summary>
    public class ConsoleStartTests : IDisposable
    {
        private readonly string m_dataHome = Path.Combine(Path.GetTempPath(), "ConsoleStartTests_" + Guid.NewGuid().ToString("N"));
        private readonly string m_savedDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");

        public ConsoleStartTests()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", m_dataHome);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", m_savedDataHome);
            try
            {
                Directory.Delete(m_dataHome, true);
            }
            catch (IOException)
            {
            }
        }

        /// <summary>Runs one of the snap-in's hooks the way the stand-in's console window does.</summary>
        private static void Call(SnapInBase snapIn, string hook, params object[] args)
        {
            typeof(SnapInBase).GetMethod(hook, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(snapIn, args);
        }

        [Fact]
        public void TheConsoleStartsWithItsHomePageAndReportsNodeAndSavesItsConnectionsAtShutdown()
        {
            // The connections file must be the temp folder's, or the test would write the user's.
            Assert.StartsWith(m_dataHome, ConsoleConfig.CoreServerConnectionsFile);

            ConsoleSnapin l_SnapIn = new ConsoleSnapin();
            Call(l_SnapIn, "DoInitialize");

            ScopeNode l_Root = l_SnapIn.RootNode;
            HtmlViewDescription l_HomePage = Assert.IsType<HtmlViewDescription>(l_Root.ViewDescriptions[l_Root.ViewDescriptions.DefaultIndex]);
            Assert.Contains("Deep Freeze", File.ReadAllText(l_HomePage.Url.LocalPath));
            Assert.Equal("ReportsNode", l_Root.Children[l_Root.Children.Count - 1].GetType().Name);

            // A server node as a connect adds it (its server need not run), before the Reports node.
            UICoreServiceClient l_Client = new UICoreServiceClient(l_SnapIn, "localhost", 1);
            l_Client.SetCredentials("admin", "secret", null);
            Type l_NodeType = typeof(ConsoleSnapin).Assembly.GetType("Obvilix.Console.MMC.CoreServerNode");
            object l_Node = Activator.CreateInstance(l_NodeType, l_Root, l_Client);
            l_Root.GetType().GetMethod("AddCoreServerNode").Invoke(l_Root, new[] { l_Node });
            Assert.Equal("ReportsNode", l_Root.Children[l_Root.Children.Count - 1].GetType().Name);
            Assert.False(File.Exists(ConsoleConfig.CoreServerConnectionsFile));

            Call(l_SnapIn, "DoShutdown", Activator.CreateInstance(typeof(AsyncStatus), true));
            Assert.True(new FileInfo(ConsoleConfig.CoreServerConnectionsFile).Length > 0);
        }
    }
}
