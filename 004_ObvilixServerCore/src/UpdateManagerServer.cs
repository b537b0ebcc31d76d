/*
 * Coordinates installing the loadin installers found in the configured auto-install directory and
 * reports progress to subscribed clients through WCF callbacks. A client first calls
 * GetLoadinInstallers, which reads and sorts the .exe and .msi files while holding a named mutex
 * and stores their full paths. InstallLoadins then watches that directory for deletions and starts
 * an external UpdateManager.exe, passing it the error directory and those paths. Each deletion
 * counts as one installer finishing: it succeeds unless a file of the same name exists in the
 * error directory, and the next stored path is then announced as in progress. Subscribers live in
 * a lock-guarded set and are dropped when their channel faults, closes or throws during a
 * callback.
 */
namespace Obvilix.Server.Core {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Security.Principal;
    using System.Security.AccessControl;
    using System.IO;
    using System.ServiceModel;
    using System.Text;
    using System.Threading;
    using Obvilix.Common.Services;
    using Obvilix.Console.Common;
    using Obvilix.Server.Common;
    using Obvilix.Console.SDK.UpdateManager;

    /// <summary>
    /// One instance serves every client and calls may run at the same time, so the subscriber set
    /// and the installer path list are each guarded by their own lock.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single,
                 ConcurrencyMode = ConcurrencyMode.Multiple)]
    internal class UpdateManagerServer : IUpdateManagerContract
    {
        /// <summary>
        /// Because the mutex is named, it is shared with any other process that opens a mutex with
        /// this same name.
        /// </summary>
        private const string UpdateManagerMutexName = "Obvilix.Server.Common.UpdateManagerMutex";

        private Tracing m_tracer { get; set; }

        private FileSystemWatcher m_watcher;
        /// <summary>
        /// The subscriber set itself is the lock object, so adding, removing and notifying all
        /// serialize on it.
        /// </summary>
        private object SubscriberLock { get { return Subscribers; } }
        private HashSet<IUpdateManagerCallbackContract> Subscribers { get; set; }

        /// <summary>
        /// Full paths of installers still pending, in sorted order; GetLoadinInstallers fills it,
        /// the deletion handler shrinks it, and the list also serves as its own lock.
        /// </summary>
        private List<string> m_LoadinInstallerFilePaths;

        public UpdateManagerServer() {
            m_tracer = new Obvilix.Console.Common.Tracing("CoreServer", "CoreStatusServer");
            Subscribers = new HashSet<IUpdateManagerCallbackContract>();
            m_LoadinInstallerFilePaths = new List<string>(); 
        }

        /// <summary>
        /// Blocks with no timeout; returns true when the mutex is owned afterwards, including the
        /// abandoned case, where WaitOne still grants ownership, and false for any other exception.
        /// </summary>
        private bool WaitMutex(Mutex m) {
            m_tracer.Trace("Waiting for update manager mutex.");

            try {
                m.WaitOne();
                m_tracer.Trace("Acquired update manager mutex.");
            }
            catch(AbandonedMutexException e) {
                m_tracer.Warning("Obvilix Core Service acquired an abandoned mutex.  It is probable that the Core Server or the Update Manager stopped unexpectedly during a previous operation.", e);
            }
            catch(Exception e) {
                m_tracer.Error("Obvilix Core Service encountered an exception while acquiring a necessary mutex.", e);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only the thread that owns the mutex can release it.
        /// </summary>
        private void ReleaseMutex(Mutex m) {
            m_tracer.Trace("Releasing update manager mutex.");
            m.ReleaseMutex();
        }

        /// <summary>
        /// Expects GetLoadinInstallers to have filled the path list, since the first entry is
        /// announced as in progress and an empty list throws here before any process starts; the
        /// watcher is attached first so deletions by the spawned process are seen.
        /// </summary>
        public void InstallLoadins() {
            m_watcher = new FileSystemWatcher();
            m_watcher.Filter = "*.*";
            m_watcher.Deleted += new FileSystemEventHandler(watcher_FileDeleted);
            m_watcher.Path = ServerConfig.Instance.AutoInstall.AutoInstallDirectoryPath;
            m_watcher.EnableRaisingEvents = true;
            this.NotifySubscribers(Path.GetFileName(m_LoadinInstallerFilePaths[0]), InstallationStatus.InProgress, false);

            SpawnUpdateManager();
        }

        /// <summary>
        /// Runs on a watcher thread for every deletion in the directory, not only listed
        /// installers; removing an unknown path leaves the list unchanged, but a status is still
        /// sent for it.
        /// </summary>
        void watcher_FileDeleted(object sender, FileSystemEventArgs e) {
            bool are_all_loadins_installed = false;

            string fileName = Path.GetFileName(e.FullPath);
            InstallationStatus localStatus = InstallationStatus.Success;
            string errorFilePath = Path.Combine(ServerConfig.Instance.AutoInstall.AutoInstallErrorDirectoryPath, fileName);
            // Example: if a.exe is deleted and a.exe also exists in the error directory, the
            // status becomes Failure.
            if (File.Exists(errorFilePath)) {
                localStatus = InstallationStatus.Failure;
            }

            string nextFileName = null;
            // The decision is made under the path lock, but notifications are sent after it is
            // released so subscriber callbacks never hold it.
            lock (m_LoadinInstallerFilePaths) {
                m_LoadinInstallerFilePaths.Remove(e.FullPath);

                if (m_LoadinInstallerFilePaths.Count == 0) {
                    are_all_loadins_installed = true;
                    if (m_watcher != null) {
                        // Removing a newly built delegate works because delegates compare equal by
                        // target and method.
                        m_watcher.Deleted -= new FileSystemEventHandler(watcher_FileDeleted);
                        m_watcher = null; //drop the watcher once we've installed all loadins
                    }
                } else {
                    nextFileName = Path.GetFileName(m_LoadinInstallerFilePaths[0]);
                }
            }

            this.NotifySubscribers(fileName, localStatus, are_all_loadins_installed);

            // Example: with pending [a.exe, b.exe], deleting a.exe reports a.exe then b.exe as
            // InProgress; deleting b.exe reports it with AllLoadinsInstalled true and nothing
            // more.
            if (!are_all_loadins_installed && nextFileName != null) {
                NotifySubscribers(nextFileName,
                                  InstallationStatus.InProgress,
                                  false);
            }
        }

        private void NotifySubscribers(string loadinName, InstallationStatus status, bool AllLoadinsInstalled) {
            lock (SubscriberLock) {
                m_tracer.Trace("Notifying subscriber(s)");
                // Iterates over a copy because RemoveSubscription may shrink the set during the
                // loop; the lock is re-entrant, so that call doesn't deadlock, and one failing
                // subscriber doesn't stop the others.
                foreach (var subscriber in new List<IUpdateManagerCallbackContract>(Subscribers)) {
                    try {
                        var result = new UpdateManagerResult();
                        result.InstallerName = loadinName;
                        result.AllLoadinsInstalled = AllLoadinsInstalled;
                        result.InstallationStatus = status;
                        subscriber.OnLoadinStatusUpdate(result);
                    }
                    catch (Exception e) {
                        m_tracer.Trace("Subscriber faulted during callback: " + e.Message + ", removing subscription");
                        RemoveSubscription(subscriber);
                    }
                }

            }
        }

        private string GetUpdateManagerPath() {
            string executionDir = ConsoleConstants.CurrentExecutionDir();
            // The executable is expected beside the running service.
            var path = executionDir + @"\UpdateManager.exe";
            m_tracer.Trace("update manager path : " + executionDir);
            return path;
        }

        private void SpawnUpdateManager() {
            var updateManager = GetUpdateManagerPath();
            var arguments = new StringBuilder();
            // Example: error directory C:\AI\Err and one installer C:\AI\a.exe give the quoted
            // argument string "C:\AI\Err" "C:\AI\a.exe" with a trailing space.
            arguments.Append("\"" + ServerConfig.Instance.AutoInstall.AutoInstallErrorDirectoryPath + "\" ");
            lock (m_LoadinInstallerFilePaths) {
                foreach (string installerFile in m_LoadinInstallerFilePaths) {
                    arguments.Append("\"" + installerFile + "\" ");
                }
            }

            string strArgs = arguments.ToString();

            EventHandler updateManager_Exited = new EventHandler(UpdateManager_Exited);
            m_tracer.Trace("Spawning: " + updateManager + " " + arguments);
            Process updateManagerProcess;
            try {
                updateManagerProcess = new Process();
                updateManagerProcess.StartInfo.FileName = updateManager;
                updateManagerProcess.StartInfo.Arguments = strArgs;
                updateManagerProcess.StartInfo.CreateNoWindow = true;
                // Exited is raised only because this is set; the service never waits for the
                // process, and a start failure is only logged, with no status sent to subscribers.
                updateManagerProcess.EnableRaisingEvents = true;
                updateManagerProcess.Exited += new EventHandler(updateManager_Exited);
                updateManagerProcess.Start();
            }
            catch (Exception) {
                m_tracer.Error("Exception while spawning process.");
            }
        }

        /// <summary>
        /// Maps the exit code to a bool: 0 gives true, any other code or a null process gives
        /// false; ExitCode can only be read after the process has exited.
        /// </summary>
        private bool TransformChildProcessExitCode(Process childProcess) {
            bool isSuccess = false;
            if (childProcess != null) {
                int exitCode = childProcess.ExitCode;
                if (exitCode == 0) {
                    m_tracer.Trace("UpdateManager process completed sucessfully.");
                    isSuccess = true;
                }
                else {
                    m_tracer.Error("UpdateManager failed with ExitCode: " + childProcess.ExitCode.ToString());
                    isSuccess = false;
                }
            }
            
            return isSuccess;
        }

        /// <summary>
        /// Only logs the exit code; installer statuses come from the deletion handler, not from
        /// here.
        /// </summary>
        private void UpdateManager_Exited(object sender, EventArgs e) {
            var updateManagerProcess = sender as Process;
            if (updateManagerProcess != null) {
                int exitCode = updateManagerProcess.ExitCode;
                if(exitCode == 0) {
                    m_tracer.Trace("UpdateManager process completed sucessfully.");
                } else {
                    m_tracer.Error("UpdateManager failed with ExitCode: " + updateManagerProcess.ExitCode.ToString());
                }
            }
        }

        public List<string> GetLoadinInstallers() {
            List<string> files;
            var updateManagerMutex = new Mutex(false, UpdateManagerMutexName);
            using (updateManagerMutex) {
                try {

                    // If the wait fails, the error is logged and the directory is still read.
                    if(WaitMutex(updateManagerMutex) == false) {
                        m_tracer.Error("Could not get update manager mutex.");
                    }

                    //Get the loadin installers from our auto-install dir
                    files = GetFiles(ServerConfig.Instance.AutoInstall.AutoInstallDirectoryPath, "*.exe,*.msi");
                    // Sorting fixes the installation order and which installer is announced first.
                    files.Sort();
                } catch(Exception e) {
                    m_tracer.Trace("Exception reading files in auto install directory.", e);
                    // Any read error yields an empty list, which also clears the stored paths
                    // below.
                    files = new List<string>();
                } finally {
                    ReleaseMutex(updateManagerMutex);
                }
            }

            List<string> fileNames = new List<string>();
            lock (m_LoadinInstallerFilePaths) {
                // Replaces the pending list rather than appending, and returns bare names while
                // keeping full paths, because the deletion handler matches against FullPath.
                m_LoadinInstallerFilePaths.Clear();

                foreach (string file in files) {
                    m_LoadinInstallerFilePaths.Add(file);
                    fileNames.Add(Path.GetFileName(file));
                }
            }
            return fileNames;
        }

        private List<string> GetFiles(string path, string searchPatterns) {
            // Example: "*.exe,*.msi" gives two patterns, each searched in the top directory only,
            // with all .exe matches before .msi ones until the caller sorts them.
            string[] patterns = searchPatterns.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            var fileList = patterns.SelectMany(x => Directory.GetFiles(path, x.Trim()));
            return fileList.ToList();
        }

        /// <summary>
        /// Lets a client probe that the channel still works; always returns true.
        /// </summary>
        public bool KeepAlive() {
            return true;
        }

        public void Subscribe() {
            // Registers the callback channel of the calling session.
            var callback = OperationContext.Current.GetCallbackChannel<IUpdateManagerCallbackContract>();

            AddSubscription(callback);
        }

        private void AddSubscription(IUpdateManagerCallbackContract callback) {
            lock (SubscriberLock) {
                if (callback != null) {
                    // HashSet.Add returns false for a channel already present, so the handlers are
                    // attached once and the console count changes only when the set does.
                    if (Subscribers.Add(callback)) {
                        ServerConfig.Instance.NumberOfConnectedConsoles = Subscribers.Count;
                        ((ICommunicationObject)callback).Faulted += new EventHandler(OnCallbackFaulted);
                        ((ICommunicationObject)callback).Closed += new EventHandler(OnCallbackClosed);
                    }
                }
            }
        }

        void OnCallbackFaulted(object sender, EventArgs args) {
            m_tracer.Trace("Callback channel faulted, removing subscription");
            // The sender is the callback channel itself, so the cast matches the stored
            // subscriber.
            RemoveSubscription((IUpdateManagerCallbackContract)sender);
        }

        void OnCallbackClosed(object sender, EventArgs args) {
            m_tracer.Trace("Callback channel closed, removing subscription");
            RemoveSubscription((IUpdateManagerCallbackContract)sender);
        }

        private void RemoveSubscription(IUpdateManagerCallbackContract callback) {
            lock (SubscriberLock) {
                if (callback != null) {
                    // Only a channel actually removed updates the count and detaches its handlers,
                    // so repeated fault and close events are harmless.
                    if (Subscribers.Remove(callback)) {
                        ServerConfig.Instance.NumberOfConnectedConsoles = Subscribers.Count;
                        ((ICommunicationObject)callback).Faulted -= new EventHandler(this.OnCallbackFaulted);
                        ((ICommunicationObject)callback).Closed -= new EventHandler(this.OnCallbackClosed);
                    }
                }
            }
        }

        public void Unsubscribe() {
            var callback = OperationContext.Current.GetCallbackChannel<IUpdateManagerCallbackContract>();

            if (callback != null) {
                RemoveSubscription(callback);
            }
        }

    }
}
