using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Obvilix.Server.Common;
using Xunit;

namespace Obvilix.Tests
{
    /// <summary>
    /// C1: TaskLauncher.exe as the task processor starts it.
    /// </summary>
    public class TaskLauncherTests
    {
        private static string RunLauncher(string argument, string dataFolder, Action whileRunning = null)
        {
            string l_WorkFolder = Path.Combine(dataFolder, "work");
            Directory.CreateDirectory(l_WorkFolder);
            var l_Info = new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TaskLauncher.exe"), argument)
            {
                UseShellExecute = false,
                WorkingDirectory = l_WorkFolder
            };
            l_Info.EnvironmentVariables[ServerConstants.DataFolderSetting] = dataFolder;
            l_Info.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process l_Process = Process.Start(l_Info))
            {
                whileRunning?.Invoke();
                Assert.True(l_Process.WaitForExit(60000));
            }
            return l_WorkFolder;
        }

        private static string NewDataFolder()
        {
            string l_Folder = Path.Combine(Path.GetTempPath(), "obvilix-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(l_Folder);
            return l_Folder;
        }

        [Fact]
        public void GuidArgumentAppendsOneLineToTheScheduledTasksFile()
        {
            string l_Data = NewDataFolder();
            long l_Before = DateTime.UtcNow.Ticks;
            RunLauncher("/guid=abc", l_Data);

            string[] l_Lines = File.ReadAllLines(Path.Combine(l_Data, "ScheduledTasks.txt"));
            Assert.Single(l_Lines);
            string[] l_Parts = l_Lines[0].Split(',');
            Assert.Equal(ServerConstants.ScheduledTaskStringGuid + "abc", l_Parts[0]);
            Assert.StartsWith(ServerConstants.ScheduledTaskStringTimeTicksUtc, l_Parts[1]);
            long l_Ticks = long.Parse(l_Parts[1].Substring(ServerConstants.ScheduledTaskStringTimeTicksUtc.Length));
            Assert.InRange(l_Ticks, l_Before, DateTime.UtcNow.Ticks);
        }

        [Fact]
        public void GuidLineWaitsWhileTheSchedulerHoldsTheFile()
        {
            string l_Data = NewDataFolder();
            string l_File = Path.Combine(l_Data, "ScheduledTasks.txt");
            FileStream l_Scheduler = new FileStream(l_File, FileMode.Create, FileAccess.ReadWrite, FileShare.None);
            l_Scheduler.Lock(0, long.MaxValue);
            RunLauncher("/guid=abc", l_Data, () =>
            {
                Thread.Sleep(2000);
                long l_WhileHeld = new FileInfo(l_File).Length;
                l_Scheduler.Dispose();
                Assert.Equal(0, l_WhileHeld);
            });

            Assert.Single(File.ReadAllLines(l_File));
        }

        [Fact]
        public void GuidWithoutValueWritesTheErrorFileOnly()
        {
            string l_Data = NewDataFolder();
            string l_Work = RunLauncher("/guid", l_Data);

            Assert.False(File.Exists(Path.Combine(l_Data, "ScheduledTasks.txt")));
            Assert.Contains("Got exception in TaskLauncher", File.ReadAllText(Path.Combine(l_Work, "TaskLauncherErr.txt")));
        }
    }
}
