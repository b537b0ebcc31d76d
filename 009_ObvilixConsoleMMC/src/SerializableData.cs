/*
 * Saves any serializable object graph to a file with BinaryFormatter and reads it back, for
 * derived data classes that persist themselves to disk. Both static helpers open the file with
 * FileShare.None and catch the expected file, security and serialization exceptions. They log
 * these through a fresh Tracing instance and return normally, so callers see a failure only as a
 * skipped save or a null result. Reading treats a missing or empty file as no data, and it deletes
 * a file that fails to deserialize.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// Base class for data which can be saved to disk.
    /// </summary>
    [Serializable]
    class SerializableData
    {
        #region Data Members (1)

        // Tracing Object
        protected Obvilix.Console.Common.Tracing m_tracer = new Common.Tracing("CoreConsole", "MMC3Snapin");

        #endregion Data Members

        #region Methods (2)

        // Protected Methods (2)

        protected static void SerializeObject(object obj, string persistFile)
        {
            // A null object is only logged, and the method returns before the file is opened, so
            // an existing file keeps its contents. The static methods build their own Tracing
            // because they cannot reach the instance field m_tracer.
            if (obj == null)
            {
                new Common.Tracing("CoreConsole", "MMC3Snapin").Error("The call to save a group on non existing instance of a group is not valid. The group will not be saved.");
                return;
            }

            Stream stream = null;
            try
            {
                // FileMode.Create overwrites any existing file, so each save replaces the whole
                // previous content. FileShare.None keeps other opens out until the stream is
                // closed.
                stream = new FileStream(persistFile, FileMode.Create, FileAccess.Write, FileShare.None);
                var bFormat = new BinaryFormatter();
                bFormat.Serialize(stream, obj);
                stream.Close();
            }

            catch (SerializationException ex)
            {
                // Each handled exception is logged and swallowed after the stream is closed;
                // exception types not listed here propagate to the caller.
                new Common.Tracing("CoreConsole", "MMC3Snapin").Error("Error while saving a group file", ex);
                if (stream != null)
                {
                    stream.Close();
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                new Common.Tracing("CoreConsole", "MMC3Snapin").Error("Error while saving a group file", ex);
                if (stream != null)
                {
                    stream.Close();
                }
            }
            catch (ArgumentException ex)
            {
                new Common.Tracing("CoreConsole", "MMC3Snapin").Error("Error while saving a group file", ex);
                if (stream != null)
                {
                    stream.Close();
                }
            }
            catch (SecurityException ex)
            {
                new Common.Tracing("CoreConsole", "MMC3Snapin").Error("Error while saving a group file", ex);
                if (stream != null)
                {
                    stream.Close();
                }
            }
            catch (IOException ex)
            {
                new Common.Tracing("CoreConsole", "MMC3Snapin").Error("Error while saving a group file", ex);
                if (stream != null)
                {
                    stream.Close();
                }
            }
        }

        protected static object DeserializeObject(string persistFile)
        {
            FileStream stream = null;
            object retVal = null;
            try
            {
                // OpenOrCreate creates a missing file empty instead of raising an error. Together
                // with the Length check, this makes a missing or empty file return null without
                // deserializing.
                stream = new FileStream(persistFile, FileMode.OpenOrCreate, FileAccess.Read, FileShare.None);
                if (stream.Length != 0)
                {
                    BinaryFormatter binFormat = new BinaryFormatter();
                    retVal = binFormat.Deserialize(stream);
                }

                if (stream != null)
                {
                    stream.Close();
                }
            }
            catch (SerializationException ex)
            {
                var tracing = new Common.Tracing("CoreConsole", "MMC3Snapin");
                // A file that cannot be deserialized is treated as corrupt. The stream is closed
                // first, since its FileShare.None handle would otherwise block the delete, and
                // then the file is removed so the next load starts from an empty file.
                tracing.Error("SerializationException while loading a serialization file. Deleting possibly corrupted file: " + persistFile, ex);
                if (stream != null)
                {
                    stream.Close();
                }

                // A failed delete is logged and ignored, so the method still returns null.
                try
                {
                    File.Delete(persistFile);
                }
                catch (Exception e)
                {
                    tracing.Error("Unable to delete persist file", e);
                }

            }
            catch (UnauthorizedAccessException ex)
            {
                new Common.Tracing("CoreConsole", "MMC3Snapin").Error("UnauthorizedAccessException while loading a serialization file", ex);
                if (stream != null)
                {
                    stream.Close();
                }
            }
            catch (ArgumentException ex)
            {
                new Common.Tracing("CoreConsole", "MMC3Snapin").Error("ArgumentException while loading a serialization file", ex);
                if (stream != null)
                {
                    stream.Close();
                }
            }
            catch (SecurityException ex)
            {
                new Common.Tracing("CoreConsole", "MMC3Snapin").Error("SecurityException while loading a serialization file", ex);
                if (stream != null)
                {
                    stream.Close();
                }
            }
            catch (IOException ex)
            {
                new Common.Tracing("CoreConsole", "MMC3Snapin").Error("IOException while loading a serialization file", ex);
                if (stream != null)
                {
                    stream.Close();
                }
            }

            // retVal is still null on every handled failure path, so null means either no data or
            // a read error.
            return retVal;
        }

        #endregion Methods
    }
}
