using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;
using Obvilix.Console.SDK;
using System.IO;
using Obvilix.Console.Common;
using Obvilix.Server.Common;
using System.Text.RegularExpressions;

namespace Obvilix.Server.TaskProcessor
{
    #region ---- Helper Classes ------------------------------------------------------------------------------------------------------------

    /// <summary>
    /// A simple object/class to keep track of our persisent storage version number.  This will be helpful later when we may need to understand
    /// how to interpret the persistent data we've saved to disk.
    /// </summary>
    [Serializable]
    public class PersistentStoreVersion
    {
        /// <summary>
        /// Written first in every task state file; readers accept only "1.0" for the product list,
        /// and a null version makes the file get deleted.
        /// </summary>
        private String version;
        
        public PersistentStoreVersion()
        {
            Version = "1.0";
        }

        public String Version 
        {
            get { return version; }
            set { version = value; }
        }
    }
    #endregion

    /// <summary>
    /// Persists tasks to disk, so they can be reloaded when needed.
    /// </summary>
    [Serializable]
    public class PersistentStore
    {
        Obvilix.Console.Common.Tracing Tracer { get; set; }

        /// <summary>
        /// The file on disk that contains the serialized task data.
        /// </summary>
        String PersistenceFile
        {
            get
            {
                return ServerConfig.Instance.TaskProcessor.TaskDataFile;
            }
        }

        private String LoadinOwnedTaskFile
        {
            get
            {
                return "loadinTasks.dat";
            }
        }

        /// <summary>
        /// Filled while tasks are restored; empty until then and after a load that finds no task
        /// state file.
        /// </summary>
        public List<TaskId> LoadinOwnedTasks { get; private set; }

        public PersistentStore()
        {
            Tracer = new Obvilix.Console.Common.Tracing("CoreServer", "TaskStore");
        }

        #region Public Member Functions
        /// <summary>
        /// Save tasks to the persistent storage.  Existing data files of the given loadins are deleted from disk first.
        /// </summary>
        /// <param name="loadins">A list of loadins which have been installed and loaded on the server.  Their existing data
        /// files are deleted from disk.</param>
        /// <param name="tasks">The in-memory list of tasks which are in-progress, or are scheduled to be executed later.  This list of
        /// tasks will be saved to disk, so the schedules may be re-initiated when the tasking system is started again.</param>
        public void SaveTasksToDisk(List<Loadin> loadins, Dictionary<TaskId, Task> tasks)
        {
            String directory = Path.GetDirectoryName(PersistenceFile);

            foreach (Loadin l in loadins)
            {
                // Product files are named from the product id in the same directory as the task
                // state file, matching the naming used by SaveTasksForProducts.
                String loadinPath = directory + @"\" + l.ProductInfo.ProductId + ".dat";

                // Remove the existing data file of the listed loadin.
                FileInfo fi = new FileInfo(loadinPath);
                if (fi.Exists == true)
                {
                    fi.Delete();
                }

            }

            // Save tasks to disk and make a secondary backup on success.
            // If data could not be saved, keep the old backup so we can still restore things if the system gets corrupted.
            int nTasksSaved = 0;
            List<String> products;
            // Returns the task count taken before writing, so validation compares the reloaded
            // count against the in-memory count.
            nTasksSaved = SaveTasksToDisk(tasks, out products);
            // The backup is refreshed only when a fresh reload finds exactly the saved number of
            // tasks, so a bad save never overwrites the last good backup.
            if (ValidateSavedTasks(nTasksSaved) && products != null)
            {
                BackupTaskData(products);
            }
            else
            {
                Tracer.Warning("Saved tasks to disk but tasks are not valid, this may cause errors during next task restore.");
            }
        }

        /// <summary>
        /// Loads a list of tasks and their corresponding Loadins from disk.
        /// </summary>
        /// <returns>Returns a Dictionary of the Tasks on disk, keyed by their TaskId.</returns>
        public Dictionary<TaskId, Task> LoadTasksFromDisk()
        {
            // Loading also refreshes LoadinOwnedTasks as a side effect of the restore.
            Dictionary<TaskId, Task> restoredTasks;
            LoadinOwnedTasks = new List<TaskId>();

            //Get a deserialized list of Tasks from the persistent store file.
            List<String> products = RestoreSerializedTasksFromDisk(out restoredTasks);
            
            //If we get to this point, the data is probably not valid.  Find the valid backup and restore that one instead.
            if (products == null || products.Count > 0)
            {
                restoredTasks.Clear();
                // With null the whole backup is copied back; with a list only the failed product
                // files are copied back, then everything is read again.
                RestoreBackupTaskData(products);
                RestoreSerializedTasksFromDisk(out restoredTasks);
            }

            return restoredTasks;
        }
        
        /// <summary>
        /// Create scheduled tasks in Task Mgmt Console with the given tasks. Used for 3.0 and higher upgrade only.
        /// </summary>
        /// <param name="upgradeDir">This directory contains the 2.x tasks which need importing.</param>
        /// <param name="coreLoadinTasksFilePath">Path to the 2.x core tasks file. Tasks without an old schedule are not imported. Could be null or nonexisting.</param>
        /// <param name="user">User to associate the task with.</param>
        public void ImportOldTasksToVersion3(String upgradeDir, String coreLoadinTasksFilePath, User user)
        {
            // Import only adds tasks whose id has an old schedule and is not already present, so
            // running it again does not add duplicates.
            try
            {
                // Import only lazy tasks i.e. non-immediate tasks

                if (string.IsNullOrEmpty(coreLoadinTasksFilePath) || !File.Exists(coreLoadinTasksFilePath))
                {
                    // Nothing to import without the old core task file; the upgrade directory is
                    // left as is.
                    return;
                }

                string taskScheduleDataPath = Path.Combine(upgradeDir, "TaskSchedules.bin");

                Dictionary<TaskId, Obvilix.Console.SDK.Task> coreTasks = RestoreSerializedTasksForGivenProductFile(coreLoadinTasksFilePath);

                // Get tasks from file
                Dictionary<TaskId, Task> restoredTasks = LoadTasksFromDisk();
                
                // Get old task schedules
                Dictionary<TaskId, TaskSchedule> oldTasks = TaskSchedule.DeserializeFromFile(taskScheduleDataPath);

                // Find lazy tasks in oldTasks and import then to restoredTasks
                foreach (KeyValuePair<TaskId, Obvilix.Console.SDK.Task> coreTask in coreTasks)
                {
                    if (oldTasks.ContainsKey(coreTask.Key) && !restoredTasks.ContainsKey(coreTask.Key))
                    {
                        TaskSchedule schedule = oldTasks[coreTask.Key];
                        if (schedule != null)
                        {
                            // Create task
                            String name = coreTask.Value.Name;
                            // The migrated tag is appended to the name so imported tasks can be
                            // told apart from ones created in the new version.
                            coreTask.Value.Configuration.TaskName = String.Format("{0}({1})", name, Obvilix.Console.Common.ConsoleResourceMgr.GetString("tag_ps_Migrated"));
                            coreTask.Value.Schedule = schedule;
                            coreTask.Value.Owner = user;
                            restoredTasks.Add(coreTask.Key, coreTask.Value);
                        }
                    }
                }

                // Save to disk
                SaveTasksToDisk(restoredTasks);

                // Delete old task file
                File.Delete(coreLoadinTasksFilePath);

                // Delete old upgrade directory (helper conversion directory) if it is empty
                String[] files = Directory.GetFiles(upgradeDir);
                // The directory is removed only when no files are left in it.
                if (files != null && files.Length == 0)
                {
                    Directory.Delete(upgradeDir, true);
                }
            }
            catch (Exception ex)
            {
                Tracer.Error("Exception in ImportOldTasksToVersion3", ex);
                // Do not ignore if we could not import
                throw ex;
            }
        }
        
        /// <summary>
        /// Exports all required components from a 2.x ConsoleState.dat from the FCC. Used in upgrade to 3.0 and higher.
        /// </summary>
        /// <param name="fcc2xDataDir">The directory where the ConsoleState.dat currently resides.</param>
        /// <param name="tempExportDir">The directory where we would like to export (serialize) the task to.</param>
        public void ExportFcc2xTasksToTempDir(String fcc2xDataDir, String tempExportDir)
        {
            try
            {
                // Accepts a GUID with or without braces; only such ids become TaskIds.
                Regex idRegex = new Regex("^(\\{){0,1}[0-9a-fA-F]{8}\\-[0-9a-fA-F]{4}\\-[0-9a-fA-F]{4}\\-[0-9a-fA-F]{4}\\-[0-9a-fA-F]{12}(\\}){0,1}$", RegexOptions.Compiled);

                // Make sure there is a 2.x ConsoleState.dat file, else do not perform an exportation to the temp directory.
                String fccConsoleStateFile = Path.Combine(fcc2xDataDir, "ConsoleState.dat");
                if (string.IsNullOrEmpty(fccConsoleStateFile) || !File.Exists(fccConsoleStateFile))
                    throw new ConsoleException("Required file does not exist: " + fccConsoleStateFile);

                // Export tasks using the old COM api.
                ComSchWrapper.TaskScheduler.SchedulerTask newTask = null;
                ComSchWrapper.TaskScheduler.ScheduledTasks computerTasks = new ComSchWrapper.TaskScheduler.ScheduledTasks();
                ICollection<string> tasks = computerTasks.GetTaskNamesColl();
                Dictionary<TaskId, TaskSchedule> tasksList = new Dictionary<TaskId, TaskSchedule>();

                // Only scheduler jobs with at least one trigger and a "/guid=" parameter are
                // taken; only the first trigger becomes the schedule.
                foreach (String file in tasks)
                {
                    string taskName = file.Replace(".job", String.Empty);
                    computerTasks = new ComSchWrapper.TaskScheduler.ScheduledTasks();
                    newTask = computerTasks.OpenTask(taskName);
                    if (newTask != null && newTask.Triggers.Count > 0 && newTask.Parameters.Contains("/guid="))
                    {
                        TaskFactoryBase factory = new TaskFactoryBase();
                        Obvilix.Console.SDK.Trigger myTrigger = ComSchWrapper.TaskScheduler.ComTrigger.CreateTrigger(factory, newTask.Triggers[0].taskTrigger);

                        TaskSchedule newSchedule = factory.CreateTaskSchedule();
                        newSchedule.Add(myTrigger);

                        String paramaters = newTask.Parameters;
                        // The parameter text left after removing "/guid=" must be exactly a GUID,
                        // so jobs with extra arguments are skipped.
                        String _p = paramaters.Replace("/guid=", String.Empty);
                        if (!string.IsNullOrEmpty(_p) && idRegex.IsMatch(_p))
                        {
                            TaskId taskId = new TaskId(_p);
                            // The first job found for a given id wins; later duplicates are
                            // ignored.
                            if (!tasksList.ContainsKey(taskId))
                                tasksList.Add(taskId, newSchedule);
                        }
                    }
                }

                // Serialize tasks
                string taskScheduleDataPath = Path.Combine(tempExportDir, "TaskSchedules.bin");
                TaskSchedule.SerializeToFile(tasksList, taskScheduleDataPath);

                // Export the product task files listed in the ConsoleState.dat file.
                {
                    // Null when the state file is deleted or unreadable.
                    List<String> productTaskFiles = GetProductsTaskFilesFromDisk(fccConsoleStateFile);

                    foreach (String filepath in productTaskFiles)
                    {
                        String destinationPath = Path.Combine(tempExportDir, Path.GetFileName(filepath));
                        // Copy without overwrite, so an existing file of the same name in the
                        // export directory makes the export throw.
                        File.Copy(filepath, destinationPath);
                    }
                }
            }
            catch (Exception ex)
            {
                Tracer.Error("Exception in ExportFcc2xTasksToTempDir", ex);
                throw ex;
            }
        }

        #endregion

        #region ---- Serialization Helpers -------------------------------------------------------------------------------------------

        /// <summary>
        /// Serializes the given tasks dictionary to disk.  During this operation, while the tasks are being enumerated on disk, they will be locked so that
        /// modification cannot occur.
        /// </summary>
        /// <param name="tasks">Objects which will be serialized to disk.</param>
        /// <returns>The number of tasks which were saved.</returns>
        int SaveTasksToDisk(Dictionary<TaskId, Task> tasks, out List<String> products)
        {
            // The lock is only released if it was taken; after a 3 second timeout the save goes on
            // without it.
            bool taskLocked = false;

            products = null;
            int nTasksSaved = 0;

            try
            {
                // Lock here while the data is being saved so no tasks are added/removed during our run
                taskLocked = System.Threading.Monitor.TryEnter(tasks, 3000);

                nTasksSaved = tasks.Count;
                products = SaveTasks(tasks);
            }
            catch (UnauthorizedAccessException unauthorizedAccessException)
            {
                Tracer.Error("Failed to save state.", unauthorizedAccessException);
            }
            catch (Exception exception)
            {
                // A partly written state file is removed so the next load finds no state file and
                // falls back to the backup.
                Tracer.Error("Failed to save state.", exception);
                //There was a problem saving the state, delete the file, something might be wrong with it..
                File.Delete(PersistenceFile);
            }
            finally
            {
                if (taskLocked)
                    System.Threading.Monitor.Exit(tasks);
            }

            // Returned even when saving failed, so the caller's validation can see the mismatch.
            return nTasksSaved;
        }

        void SaveTasksToDisk(Dictionary<TaskId, Task> tasks)
        {
            // Not interested in the list of products, ignore it.
            List<String> products = null;
            SaveTasksToDisk(tasks, out products);
        }

        private List<String> GetProductsTaskFilesFromDisk(string sFileName)
        {
            // The handler is added here on every call and not removed in this method, so repeated
            // calls stack handlers.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(OnCurrentDomainAssemblyResolve);

            String output = null;

            List<string> productTaskFiles = new List<string>();

            if (File.Exists(sFileName))
            {
                // Deserialize which products are here for us to pull.. Grab a list of them and return it.
                List<string> products = null;

                BinaryFormatter binaryFormatter = new BinaryFormatter();
                binaryFormatter.Binder = new PersistentStore.DeserializationBinder();
                
                PersistentStoreVersion version;

                try
                {
                    using (Stream input = File.Open(sFileName, FileMode.Open))
                    {
                        // The file must start with a PersistentStoreVersion; anything else raises
                        // SerializationException and the file is deleted.
                        version = (PersistentStoreVersion)binaryFormatter.Deserialize(input);

                        output = version.Version;
                        
                        if (output == null)
                        {
                            // Versions before 1.0 are now deprecated.  Written in buggy code, and would not write any valid data
                            //  This could cause cascading issues where the loadins are expecting tasks to exist, and they do not.
                            output = "0.0";
                            Tracer.Warning("Persistent files with version number '0.0' are not supported anymore. File will be deleted.");
                            input.Close();
                            File.Delete(sFileName);
                            return null;
                        }
                        else if (output == "1.0")
                        {
                            products = (List<String>)binaryFormatter.Deserialize(input);
                        }
                        input.Close();
                    }
                }
                catch (SerializationException exserial)
                {
                    Tracer.Warning(String.Format("Deleting corrupted persistent state file: '{0}'. SerializationException message: {1}", sFileName, exserial.Message));
                    File.Delete(sFileName);
                    return null;
                }
                catch (FileNotFoundException exsfnf)
                {
                    Tracer.Warning(String.Format("Error while loading data from the persistent storage. {0}", exsfnf.Message));
                    return null;
                }
                catch (IOException exio)
                {
                    Tracer.Warning(String.Format("Error while loading data from the persistent storage. {0}", exio.Message));
                    return null;
                }

                // Unknown version strings leave the list empty rather than null.
                if (output == "1.0")
                {
                    if (products == null)
                    {
                        return null;
                    }
                    else
                    {
                        // Note this path could be different to the path of the file, for example TaskState.bin could
                        // be opened to get the list of task products to restore.
                        // We'll use the directory of the opened file for the related files.
                        String directory = Path.GetDirectoryName(sFileName);

                        foreach (String productID in products)
                        {
                            String productPath = directory + @"\" + productID + ".dat";

                            // Only collect product task files which exist on disk.
                            if (File.Exists(productPath) == true)
                            {
                                productTaskFiles.Add(productPath);
                            }
                        }
                        Tracer.Trace(String.Format("in GetSerializedTasksListsFromDisk, got tasks for {0} products", productTaskFiles.Count));
                    }
                }
            }
            return productTaskFiles;
        }


        private Dictionary<TaskId, Task> RestoreSerializedTasksForGivenProductFile(string sFileName)
        {
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(OnCurrentDomainAssemblyResolve);

            Dictionary<TaskId, Task> restored = new Dictionary<TaskId, Task>();

            // Null here, but an empty dictionary when the file exists and reading fails.
            if (!File.Exists(sFileName))
                return null;

            BinaryFormatter binaryFormatter = new BinaryFormatter();
            binaryFormatter.Binder = new PersistentStore.DeserializationBinder();

            try
            {
                // Load all tasks
                using (Stream input = File.Open(sFileName, FileMode.Open))
                {
                    // A product file holds one Dictionary of tasks keyed by TaskId.
                    Dictionary<TaskId, Task> deserialized = (Dictionary<TaskId, Task>)binaryFormatter.Deserialize(input);
                    foreach (KeyValuePair<TaskId, Task> pair in deserialized)
                        restored.Add(pair.Key, pair.Value);
                    input.Close();
                }
            }
            catch (FileNotFoundException exsfnf)
            {
                Tracer.Warning(String.Format("Error while loading data from the persistent storage. {0}", exsfnf.Message));
            }
            catch (IOException exio)
            {
                Tracer.Warning(String.Format("Error while loading data from the persistent storage. {0}", exio.Message));
                throw;
            }
            catch (SerializationException exserial)
            {
                Tracer.Warning(String.Format("Deleting corrupted persistent state file: '{0}'. SerializationException message: {1}", sFileName, exserial.Message));
                File.Delete(sFileName);
            }
           
            Tracer.Trace(String.Format("in RestoreSerializedTasksForGivenProductFile, restored {0} tasks", restored.Count));
            return restored;
        }

        /// <summary>
        /// Returns null when the state file is unreadable, otherwise the product ids whose files
        /// could not be loaded; fills restoredTasks in both cases.
        /// </summary>
        List<String> RestoreSerializedTasksFromDisk(out Dictionary<TaskId, Task> restoredTasks)
        {
            return RestoreSerializedTasksFromDisk(PersistenceFile, out restoredTasks);
        }

        List<String> RestoreSerializedTasksFromDisk(string sFileName, out Dictionary<TaskId, Task> restoredTasks)
        {
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(OnCurrentDomainAssemblyResolve);
            
            String output = null;
            // Always non-null, so callers can use Count even on failure.
            restoredTasks = new Dictionary<TaskId, Task>();

            List<string> products = null;

            if (File.Exists(sFileName))
            {
                // Deserialize which products are here for us to pull.. Grab a list of them.

                BinaryFormatter binaryFormatter = new BinaryFormatter();
                binaryFormatter.Binder = new PersistentStore.DeserializationBinder();
                
                PersistentStoreVersion version;

                try
                {
                    using (Stream input = File.Open(sFileName, FileMode.Open))
                    {
                        version = (PersistentStoreVersion)binaryFormatter.Deserialize(input);

                        output = version.Version;
                        
                        if (output == null)
                        {
                            // Versions before 1.0 are now deprecated.  Written in buggy code, and would not write any valid data
                            //  This could cause cascading issues where the loadins are expecting tasks to exist, and they do not.
                            output = "0.0";
                            Tracer.Warning("Persistent files with version number '0.0' are not supported anymore. File will be deleted.");
                            input.Close();
                            File.Delete(sFileName);
                            return null;
                        }
                        else if (output == "1.0")
                        {
                            products = (List<String>)binaryFormatter.Deserialize(input);
                        }
                        input.Close();
                    }
                }
                catch (SerializationException exserial)
                {
                    Tracer.Warning(String.Format("Deleting corrupted persistent state file: '{0}'. SerializationException message: {1}", sFileName, exserial.Message));
                    File.Delete(sFileName);
                    return null;
                }
                catch (FileNotFoundException exsfnf)
                {
                    Tracer.Warning(String.Format("Error while loading data from the persistent storage. {0}", exsfnf.Message));
                    return null;
                }
                catch (IOException exio)
                {
                    Tracer.Warning(String.Format("Error while loading data from the persistent storage. {0}", exio.Message));
                    return null;
                }

                if (output == "1.0")
                {
                    if (products == null)
                    {
                        Tracer.Error("Task data file contained a null product list, aborting task load.");
                        return null;
                    }

                    // Note this path could be different to the path of the file, for example TaskState.bin could
                    // be opened to get the list of task products to restore.
                    // We'll use the directory of the opened file for the related files.
                    String directory = Path.GetDirectoryName(sFileName);

                    //Check for existance of product files manually
                    String[] filesAtPath = Directory.GetFiles(directory, @"{*}.dat");

                    // Add products which appear to have task files as well.
                    if (filesAtPath.Length != products.Count)
                    {
                        Tracer.Trace("Adding prduct files manually because there are more .dat files than products in the TaskState.dat");
                        foreach (String file in filesAtPath)
                        {
                            FileInfo fi = new FileInfo(file);
                            // Strips the ".dat" extension to get the product id used in file
                            // names.
                            String productName = fi.Name.Substring(0, fi.Name.LastIndexOf("."));
                            if(!products.Contains(productName))
                                products.Add(productName);
                        }
                    }

                    // Load all products which we have saved, and deserialize/retrieve their tasks.
                    foreach(String productID in new List<string>(products)) 
                    {
                        //"c:\ProgramData\...\Server Data\{40CBC70E-A188-4e48-8F0C-D533807EF854}.dat"
                        String productPath = directory + @"\" + productID + ".dat";

                        try
                        {
                            // Load tasks from stream
                            using (Stream input = File.Open(productPath, FileMode.Open))
                            {

                                Dictionary<TaskId, Task> deserialized = (Dictionary<TaskId, Task>)binaryFormatter.Deserialize(input);
                                foreach (KeyValuePair <TaskId, Task> pair in deserialized)
                                    restoredTasks.Add(pair.Key, pair.Value);

                                // Remove this product from the list of products saved, so that we can remove orphan dat files
                                products.Remove(productID);
                            }
                        }
                        catch (FileNotFoundException exsfnf)
                        {
                            Tracer.Warning(String.Format("Error while loading data from the persistent storage. {0}", exsfnf.Message));
                        }
                        catch (IOException exio)
                        {
                            Tracer.Warning(String.Format("Error while loading data from the persistent storage. {0}", exio.Message));
                        }
                        catch (SerializationException exserial)
                        {
                            Tracer.Warning(String.Format("Deleting corrupted persistent state file: '{0}'. SerializationException message: {1}", productPath, exserial.Message));
                            // A corrupt product file is deleted; its tasks are lost unless the
                            // backup restore brings it back.
                            File.Delete(productPath);
                        }
                    }

                    Tracer.Trace(String.Format("in RestoreSerializedTasksFromDisk, restored {0} tasks", restoredTasks.Count));
                }

                // Runs even when the version is not "1.0".
                RestoreLoadinOwnedTasks();
            }

            // Early returns above skip this removal and leave the handler attached.
            AppDomain.CurrentDomain.AssemblyResolve -= new ResolveEventHandler(OnCurrentDomainAssemblyResolve);
            return products;
        }
  
        private void RestoreLoadinOwnedTasks()
        {
            String directory = Path.GetDirectoryName(PersistenceFile);
            BinaryFormatter binaryFormatter = new BinaryFormatter();
            // Lives beside the task state file.
            String filePath = directory + @"\" + LoadinOwnedTaskFile;
            if (!File.Exists(filePath))
                return;

            using (Stream input = File.Open(filePath, FileMode.Open))
            {
                try
                {
                    List<TaskId> deserialized = (List<TaskId>)binaryFormatter.Deserialize(input);
                    if(deserialized != null)
                        LoadinOwnedTasks = deserialized;
                }
                catch (SerializationException exserial)
                {
                    Tracer.Warning(String.Format("Deleting corrupted loadin owned task file: '{0}'. SerializationException message: {1}", filePath, exserial.Message), exserial);
                    // Stream is closed before deleting since the open handle would block the
                    // delete.
                    input.Close();
                    File.Delete(filePath);
                }
                catch (FileNotFoundException exsfnf)
                {
                    Tracer.Warning("Error while loading data from the persistent storage.", exsfnf);
                }
                catch (IOException exio)
                {
                    Tracer.Warning("Error while loading data from the persistent storage.", exio);
                }
            }
        }

        /// <summary>
        /// This method gets called if there is a problem resolving an assembly.  In this case we might be loading a file from a
        /// previous version of the application which has since changed namespace. AppDomain.CurrentDomain AssemblyResolve event is usually raised as a 
        /// failsafe call if the Assembly class fails in its attempt to load the requested DLL
        /// </summary>
        /// <param name="sender">Sender of event, we don't use it in this case.</param>
        /// <param name="args">Contains listed of failed assemblies.</param>
        /// <returns>If we can find a replacement assembly we'll return it, otherwise return null to continue normal program flow.</returns>
        System.Reflection.Assembly OnCurrentDomainAssemblyResolve(object sender, ResolveEventArgs args)
        {

            System.Reflection.Assembly assembly = null;

            System.Reflection.Assembly[] Assemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach (System.Reflection.Assembly a in Assemblies)
            {
                // Matches only an assembly already loaded under the exact requested full name;
                // null lets resolution fail as usual.
                if (args.Name == a.FullName)
                {
                    assembly = a;
                    break;
                }
            }

            return assembly;
        }


        /// <summary>
        /// Binds an old serialized type to it's new name in the current version.. This deserialization binder will redirect
        /// Obvilix.Console.MMC to Obvilix.Server.TaskProcessor, along with Obvilix.Console.Common to Obvilix.Console.SDK
        /// </summary>
        private sealed class DeserializationBinder : SerializationBinder
        {
            /// <summary>
            /// Maps type names stored by the older console onto current assemblies and namespaces
            /// before loading the type; other names pass through unchanged.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                Tracing Tracer = new Tracing("CoreServer", "TaskStore");

                if (assemblyName.Contains(@"ObvilixConsoleSnapin")) //2_x_module_to_3_0_module_task_upgrade
                {
                    assemblyName = assemblyName.Replace(@"ObvilixConsoleSnapin", @"TaskProcessor");
                    typeName = typeName.Replace(@"Obvilix.Console.MMC", @"Obvilix.Server.TaskProcessor");
                }
                else if (typeName.Contains(@"Obvilix.Console.Common.GroupId")) //2_x_module_to_3_0_module_task_upgrade
                {
                    assemblyName = assemblyName.Replace(@"CommonTypes", @"ConsoleSDK");
                    typeName = typeName.Replace(@"Obvilix.Console.Common", @"Obvilix.Console.SDK.Groups");
                }
                else if (typeName.Contains(@"Obvilix.Core.Server.TaskManagerActionResult")) //2_x_module_to_3_0_module_task_upgrade
                {
                    assemblyName = assemblyName.Replace(@"TaskProcessor", @"ConsoleCommon");
                    typeName = typeName.Replace(@"Obvilix.Core.Server", @"Obvilix.Console.Common");
                }

                // Type.GetType returns null when the mapped type cannot be found.
                Type returningType = Type.GetType(String.Format("{0}, {1}", typeName, assemblyName));
                return returningType;
            }
        }

        #endregion

        private List<String> SaveTasks(Dictionary<TaskId, Task> tasksToStream)
        {
            // The version object is written first because every reader deserializes it before the
            // product list.
            PersistentStoreVersion storeVer = new PersistentStoreVersion();
            BinaryFormatter binaryFormatter = new BinaryFormatter();
            List<String> products = new List<string>();
            List<TaskId> loadinOwnedTasks = new List<TaskId>();

            // FileMode.Create truncates the old state file, so after this point the old contents
            // are gone even if serialization fails.
            using (Stream stream = File.Open(PersistenceFile, FileMode.Create))
            {
                try
                {
                    // First write the persistence file format version number so loading is easier in the future.
                    binaryFormatter.Serialize(stream, storeVer);

                    //Serialize and save the task list file to disk
                    foreach (Task task in tasksToStream.Values)
                    {
                        // Check to see if we've saved tasks for this product, if not store the list of products before moving on.
                        String productID = task.Configuration.ActionId.ProductId.ToString();
                        if (products.Contains(productID) == false)
                            products.Add(productID);

                        // Ids of tasks owned by a LoadinUser are written to their own file so they
                        // can be told apart when loaded again.
                        if (task.Owner is LoadinUser)
                            loadinOwnedTasks.Add(task.Id);
                    }

                    // Serialize our products list..
                    binaryFormatter.Serialize(stream, products);
                }
                catch (SerializationException serializationException)
                {
                    Tracer.Warning(String.Format("Can't write to persistent state file: '{0}'. SerializationException message: {1}", PersistenceFile, serializationException.Message));
                }
                finally
                {
                    stream.Close();
                }
            }

            // Serialize each product's list of tasks.
            SaveTasksForProducts(products, tasksToStream);
            SaveLoadinOwnedTasks(loadinOwnedTasks);

            // Return the list of products which had tasks re-serialized.
            return products;
        }

        private void SaveLoadinOwnedTasks(List<TaskId> loadinOwnedTasks)
        {
            String directory = Path.GetDirectoryName(PersistenceFile);
            BinaryFormatter binaryFormatter = new BinaryFormatter();
            String loadinTasksPath = directory + @"\" + LoadinOwnedTaskFile;

            using (Stream stream = File.Open(loadinTasksPath, FileMode.Create))
            {
                try
                {
                    binaryFormatter.Serialize(stream, loadinOwnedTasks);
                }
                catch (SerializationException serializationException)
                {
                    Tracer.Warning(String.Format("Can't write to persistent state file: '{0}'. SerializationException message: {1}", loadinTasksPath, serializationException.Message));
                }
            }
        }

        /// <summary>
        /// Each listed product's file is rewritten with only that product's tasks, so every task
        /// lands in exactly one file.
        /// </summary>
        private void SaveTasksForProducts(List<String> products, Dictionary<TaskId, Task> tasks)
        {
            String directory = Path.GetDirectoryName(PersistenceFile);
            BinaryFormatter binaryFormatter = new BinaryFormatter();

            foreach (String productId in products)
            {
                //Get a list of tasks which can be stored..
                Dictionary<TaskId, Task> productTasks = new Dictionary<TaskId, Task>();
                String productTaskPath = directory + @"\" + productId + ".dat";
                
                using (Stream output = File.Open(productTaskPath, FileMode.Create))
                {
                    // This improves update performance, we only search tasks which require saving also.
                    foreach (KeyValuePair<TaskId, Task> iVal in tasks)
                    {
                        String taskProductID = iVal.Value.Configuration.ActionId.ProductId.ToString();
                        if (taskProductID == productId)
                        {
                            productTasks.Add(iVal.Key, iVal.Value);
                        }
                    }

                    try
                    {
                        binaryFormatter.Serialize(output, productTasks);
                    }
                    catch (SerializationException serializationException)
                    {
                        Tracer.Warning(String.Format("Can't write to persistent state file: '{0}'. SerializationException message: {1}", productTaskPath, serializationException.Message));
                    }
                    finally
                    {
                        output.Close();
                    }
                }
            }
        }

        private bool ValidateSavedTasks(int expectedTaskCount)
        {
            // A new store reads back from disk rather than trusting memory; it also reloads the
            // loadin-owned list into that separate instance only.
            PersistentStore store = new PersistentStore();
            Dictionary<TaskId, Task> tasks;
            store.RestoreSerializedTasksFromDisk(out tasks);
            return tasks.Count == expectedTaskCount;
        }

        /// <summary>
        /// Copies product files, loadinTasks.dat and the state file, overwriting existing targets;
        /// missing sources are skipped with a trace.
        /// </summary>
        private void CopyAllTaskData(string sourceDir, string targetDir, List<string> products)
        {
            if (!Directory.Exists(targetDir))
            {
                Directory.CreateDirectory(targetDir);
            }

            CopyProductTaskData(sourceDir, targetDir, products);

            String loadinTasksPath = sourceDir + Path.DirectorySeparatorChar + LoadinOwnedTaskFile;
            FileInfo fi = new FileInfo(loadinTasksPath);
            if (fi.Exists == true)
                File.Copy(fi.FullName, targetDir + Path.DirectorySeparatorChar + fi.Name, true);
            else
                Tracer.Trace("Not copying " + LoadinOwnedTaskFile + ", file not found");

            // Copy TaskState.
            fi = new FileInfo(PersistenceFile);
            // Uses only the state file's name and looks for it in the source directory, so the
            // same code serves both backup and restore.
            String ppath = sourceDir + Path.DirectorySeparatorChar + fi.Name;
            fi = new FileInfo(ppath);
            if (fi.Exists == true)
                File.Copy(fi.FullName, targetDir + Path.DirectorySeparatorChar + fi.Name, true);
            else
                Tracer.Trace("Not copying TaskState, no TaskState data available.");
        }
        
        private void CopyProductTaskData(string sourceDir, string targetDir, List<string> products)
        {
            if (products != null)
            {
                FileInfo fi = null;
                String fileName;
                String untrustedPath;
                String trustedPath;

                // Copy products
                foreach (String productID in products)
                {
                    fileName = productID + ".dat";
                    untrustedPath = sourceDir + Path.DirectorySeparatorChar + fileName;
                    trustedPath = targetDir + Path.DirectorySeparatorChar + fileName;

                    fi = new FileInfo(untrustedPath);
                    if (fi.Exists == true)
                        File.Copy(untrustedPath, trustedPath, true);
                    else
                        Tracer.Trace("Not copying data for product \"" + productID + "\"; no product data available.");
                }
            }
        }
        
        /// <summary>
        /// Copy the current task data to the backup location.
        /// </summary>
        private void BackupTaskData(List<String> products)
        {
            try
            {
                // Copy to secondary location for recovery in case the machine hangs in the middle of a save.
                String sourceDir = Path.GetDirectoryName(PersistenceFile);
                // Only the directory part of the backup setting is used as the target.
                String targetDir = Path.GetDirectoryName(ServerConstants.BackupDataFolder);
                CopyAllTaskData(sourceDir, targetDir, products);
            }
            catch (Exception ex)
            {
                Tracer.Error("Error while backing up task data. Task backup is not valid.", ex);
            }
        }

        /// <summary>
        /// Restore the task from backup
        /// </summary>
        private void RestoreBackupTaskData(List<String> products)
        {
            // Copy back from the secondary location used for recovery in case the machine hung in the middle of a save.
            String sourceDir = Path.GetDirectoryName(ServerConstants.BackupDataFolder);
            String targetDir = Path.GetDirectoryName(PersistenceFile);

            // Null means the state file itself was unreadable. Without a product list only the
            // state and loadin files can be copied back first; the list read from the restored
            // file then drives a second copy of the product files.
            if (products == null)
            {
                try
                {
                    CopyAllTaskData(sourceDir, targetDir, products);

                    // Discover what we restored
                    Dictionary<TaskId, Task> restoredTasks;
                    products = RestoreSerializedTasksFromDisk(out restoredTasks);

                    if (products == null)
                    {
                        Tracer.Trace("Could not restore backup task data.  Backup data is not available.");
                    }
                    else if (products != null && products.Count > 0)
                    {
                        CopyAllTaskData(sourceDir, targetDir, products);
                    }
                }
                catch (Exception ex)
                {
                    Tracer.Error("Error while restoring backup task data. Task backup is not valid.", ex);
                }
            }
            else if (products.Count > 0)
            {
                try
                {
                    // Only the failed products are copied back; the current state file is kept.
                    CopyProductTaskData(sourceDir, targetDir, products);
                }
                catch (Exception ex)
                {
                    Tracer.Error("Error while restoring product data.", ex);
                }
            }

        }

    }
}
