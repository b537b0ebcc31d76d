// Stand-in for UpdateManager.exe, the Core Server's load-in updater, which is not in the first
// commit. UpdateManagerServer starts it as: UpdateManager.exe "<error folder>" "<installer>" ...
// It runs each installer in turn (an .msi through msiexec), deletes it when it succeeded and moves
// it to the error folder when it failed, so that the server's folder watcher sees each installer
// leave the auto-install folder and finds the failed ones in the error folder.

using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Obvilix.Server.UpdateManager
{
    /// <summary>
    /// Installs the load-in installers named on the command line; the exit code is 0 when every
    /// one succeeded.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// The server's scan of the auto-install folder waits for this while installers run.
        /// </summary>
        private const string UpdateManagerMutexName = "Obvilix.Server.Common.UpdateManagerMutex";

        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                System.Console.Error.WriteLine("Usage: UpdateManager.exe \"<error folder>\" \"<installer>\" ...");
                return 2;
            }

            int failures = 0;
            using (Mutex mutex = new Mutex(false, UpdateManagerMutexName))
            {
                try
                {
                    mutex.WaitOne();
                }
                catch (AbandonedMutexException)
                {
                }
                try
                {
                    for (int i = 1; i < args.Length; i++)
                    {
                        if (!Install(args[i]))
                        {
                            failures++;
                            File.Copy(args[i], Path.Combine(args[0], Path.GetFileName(args[i])), true);
                        }
                        File.Delete(args[i]);
                    }
                }
                finally
                {
                    mutex.ReleaseMutex();
                }
            }
            return failures == 0 ? 0 : 1;
        }

        private static bool Install(string installer)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(installer);
            if (string.Equals(Path.GetExtension(installer), ".msi", StringComparison.OrdinalIgnoreCase))
            {
                startInfo = new ProcessStartInfo("msiexec.exe", "/i \"" + installer + "\" /qn");
            }
            startInfo.UseShellExecute = false;
            try
            {
                using (Process process = Process.Start(startInfo))
                {
                    process.WaitForExit();
                    System.Console.WriteLine(installer + ": exit code " + process.ExitCode);
                    return process.ExitCode == 0;
                }
            }
            catch (Exception e)
            {
                System.Console.Error.WriteLine(installer + ": " + e.Message);
                return false;
            }
        }
    }
}
