using System;
using System.IO;
using System.Threading;
using Obvilix.Server.Common;

namespace Obvilix.Console.Utils
{
    class TaskLauncher
    {
        private static bool AddTaskGuidToFile(string taskGuid, string tasksFilename)
        {
            // Ten tries with a 500 ms pause after each failure allows roughly five seconds before
            // giving up and returning false.
            int retryCount = 10;
            bool success = false;

            FileInfo fileInfo = new FileInfo(tasksFilename);
            FileStream fs = null;
            for (int i = 0; success == false && i < retryCount; i++)
            {
                try
                {
                    // FileShare.None, and the lock where the runtime does not enforce sharing
                    // between processes (Mono), make this fail while the scheduler or another
                    // launcher holds the file, so no line is appended while the scheduler reads
                    // and clears it; that failure is what the retry loop waits out.
                    fs = fileInfo.Open(FileMode.Append, FileAccess.Write, FileShare.None);
                    fs.Lock(0, long.MaxValue);

                    DateTime now = DateTime.UtcNow;
                    string taskInfo = string.Format("{0}{1}," + "{2}{3}", ServerConstants.ScheduledTaskStringGuid, taskGuid,
                        ServerConstants.ScheduledTaskStringTimeTicksUtc, now.Ticks.ToString());

                    StreamWriter sw = new StreamWriter(fs);
                    sw.WriteLine(taskInfo);
                    sw.Close();
                    fs.Close();
                    success = true;
                }
                catch
                {
                    if (fs != null)
                    {
                        fs.Close();
                    }
                    System.Threading.Thread.Sleep(500);
                }
            }

            return success;
        }

        static void Main(string[] args)
        {
            try
            {
                if (args.Length > 0)
                {
                    string[] str = args[0].Split('=');
                    if (str[0].ToLower() == "/guid")
                    {
                        // A value-less "/guid" argument has no str[1] and throws, landing in the
                        // error log.
                        bool success = AddTaskGuidToFile(str[1], ServerConstants.ScheduledTasksFilepath);
                        if (success)
                        {
                            // Send Event to tell the scheduler that a new sheduled task is waiting
                            EventWaitHandle ew = new EventWaitHandle(false, EventResetMode.AutoReset, "Global\\F8F637AA-DE7A-4e74-BB15-78C766493FF0");
                            // The event is auto-reset, so one Set releases a single waiter, and
                            // several launches before the scheduler wakes may collapse into one
                            // signal.
                            ew.Set();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                FileStream fs = new FileStream(@".\TaskLauncherErr.txt", FileMode.Append);
                StreamWriter sw = new StreamWriter(fs);
                sw.WriteLine("Got exception in TaskLauncher: " + e.Message);
                sw.Close();
                fs.Close();
            }
        }
    }
}
