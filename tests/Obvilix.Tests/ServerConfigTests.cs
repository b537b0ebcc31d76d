using System;
using System.IO;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using Obvilix.Common.Services;
using Obvilix.Server.Common;
using Xunit;

namespace Obvilix.Tests
{
    /// <summary>
    /// S4: ServerConfig, the server's settings kept in step with ServerConfig.xml in the data folder.
    /// </summary>
    public class ServerConfigTests
    {
        private static string ConfigFile
        {
            get { return ServerConstants.ServerConfigPath + "ServerConfig.xml"; }
        }

        /// <summary>
        /// Saves the settings, edits the file as a person would, and waits for the reload to show.
        /// All is done again while it does not: a write can meet the server reading the file, and
        /// a change made while a reload runs is not watched.
        /// </summary>
        private static bool EditFileUntil(Action<XElement> edit, Func<bool> reloaded)
        {
            for (int l_Try = 0; l_Try < 6; l_Try++)
            {
                try
                {
                    ServerConfig.Save();
                    XDocument l_Document = XDocument.Load(ConfigFile);
                    edit(l_Document.Root);
                    l_Document.Save(ConfigFile);
                }
                catch (Exception l_E) when (l_E is IOException || l_E is XmlException)
                {
                    // The server's reload holds the file meanwhile.
                    Thread.Sleep(1000);
                    continue;
                }
                for (int l_Wait = 0; l_Wait < 50; l_Wait++)
                {
                    if (reloaded())
                    {
                        return true;
                    }
                    Thread.Sleep(100);
                }
            }
            return false;
        }

        [Fact]
        public void AMissingFileLeavesTheDefaults()
        {
            // The data folder held no ServerConfig.xml when ServerConfig was first used.
            ServerConfig l_Config = ServerConfig.Instance;

            Assert.Equal(TimeSpan.FromDays(5), l_Config.LogEventsExpiry);
            Assert.Equal(EAddressMode.IPAddress, l_Config.AddressMode);
            Assert.Equal(360, l_Config.DataStore.CommandTimeout);
            Assert.Equal(TimeSpan.FromSeconds(30), l_Config.TaskProcessor.InitialNonResponseDelay);
            Assert.Equal(1, l_Config.UpgradeVersion);
            Assert.False(l_Config.Configured);
        }

        [Fact]
        public void SaveWritesTheSettingsWithVersionAndServerIdOnTheRoot()
        {
            ServerConfig.Instance.RemoteLaunchFileTransferTimeout = TimeSpan.FromMinutes(90);
            ServerConfig.Save();

            XElement l_Root = XDocument.Load(ConfigFile).Root;
            Assert.Equal("ServerConfig", l_Root.Name.LocalName);
            Assert.Equal("1", (string)l_Root.Attribute("version"));
            Assert.Equal(ServerConfig.Instance.MachineId, (string)l_Root.Attribute("serverid"));
            Assert.Equal("01:30:00", (string)l_Root.Element("RemoteLaunchFileTransferTimeout"));
            Assert.Equal("360", (string)l_Root.Element("DataStore").Element("SqlConfig").Element("CommandTimeout"));
            Assert.Null(l_Root.Element("MachineId"));
            Assert.StartsWith(ServerDataFolder.Folder, ServerConfig.Instance.TaskProcessor.TaskDataFile);
        }

        [Fact]
        public void AnEditedFileIsReloaded()
        {
            Assert.True(EditFileUntil(
                l_Root => l_Root.Element("AutoRefreshWksDelay").Value = "00:07:00",
                () => ServerConfig.Instance.AutoRefreshWksDelay == TimeSpan.FromMinutes(7)));
        }

        [Fact]
        public void AnOldWebWolConsoleSectionIsReadIntoTheWebConsole()
        {
            Assert.True(EditFileUntil(
                l_Root => l_Root.Element("WebConsole").ReplaceNodes(new XElement("WebWolConsoleConfig")),
                () => ServerConfig.Instance.WebConsole.WebWolConsole != null));
            Assert.Equal("Default Web Site", ServerConfig.Instance.WebConsole.SiteName);
        }

        [Fact]
        public void AChangedWatchedSettingNotifiesItsSubscribers()
        {
            var l_Notified = new ManualResetEvent(false);
            PropertyChangedEventArgs l_Received = null;
            PropertyValueChangedHandler l_Handler = (sender, args) =>
            {
                l_Received = args;
                l_Notified.Set();
            };
            ServerConfig.Subscribe(EWatchableServerProperties.Lks, l_Handler);
            try
            {
                int l_Timeout = ServerConfig.Instance.DataStore.CommandTimeout + 1;
                Assert.True(EditFileUntil(
                    l_Root => l_Root.Element("DataStore").Element("SqlConfig").Element("CommandTimeout").Value = l_Timeout.ToString(),
                    () => l_Notified.WaitOne(0)));
                Assert.Equal("DataStore", l_Received.PropertyName);
                Assert.Equal(l_Timeout, ((SqlConfig)l_Received.NewValue).CommandTimeout);
                Assert.Equal(l_Timeout - 1, ((SqlConfig)l_Received.OldValue).CommandTimeout);
            }
            finally
            {
                ServerConfig.Unsubscribe(EWatchableServerProperties.Lks, l_Handler);
            }
        }
    }
}
