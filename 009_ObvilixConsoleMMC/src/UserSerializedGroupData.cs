/*
 * Serializable group node with a parent link and a workstation filter, built on
 * Common.SerializedGroupData. Its static loader reads a saved group tree from a file with
 * BinaryFormatter and MySerializationBinder, so stored names of the MMC rule and clause types
 * resolve to their DataStore counterparts. An empty or missing file, and each expected read error,
 * becomes a null result, with the errors logged.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security;
using Obvilix.Console.SDK.Groups;

namespace Obvilix.Console.MMC {
    [Serializable]
    public class UserSerializedGroupData : Common.SerializedGroupData {
        public UserSerializedGroupData m_Parent;

        public WorkstationFilter m_wksFilter;

        /// <summary>
        /// Sets the inherited internal and display name fields. A null parent makes this node a
        /// root, which SerializableGroupData treats as the holder of the master rule list.
        /// </summary>
        public UserSerializedGroupData(string sDisplay, string sName, UserSerializedGroupData parent) {
            m_sGroupName = sName;
            m_sDisplayName = sDisplay;
            m_Parent = parent;
        }

        /// <summary>
        /// De-serialize object from file
        /// </summary>
        /// <param name="persistFileName"></param>
        /// <returns></returns>
        public static UserSerializedGroupData DeserializeFromFile(string persistFileName) {
            UserSerializedGroupData retVal = null;

            FileStream stream = null;

            try {
                // OpenOrCreate combined with the zero-length check returns null for a missing or
                // empty file, and a missing file is left behind empty.
                stream = new FileStream(persistFileName, FileMode.OpenOrCreate, FileAccess.Read, FileShare.None);
                // The binder must be set before Deserialize so every type name in the stream
                // passes through its namespace and assembly rewrite. The cast then requires the
                // root object to be a UserSerializedGroupData.
                if (stream.Length != 0) {
                    BinaryFormatter binFormat = new BinaryFormatter();

                    // Assign the the serialization binder
                    binFormat.Binder = new MySerializationBinder();

                    // Actual De-serialization
                    retVal = (UserSerializedGroupData)binFormat.Deserialize(stream);
                }

                if (stream != null) {
                    stream.Close();
                }
            } catch (SerializationException ex) {
                // Unlike SerializableData.DeserializeObject, this loader only logs a file that
                // fails to deserialize and keeps it rather than deleting it.
                new Common.Tracing("CoreConsole", "MMC3Snapin").Error("SerializationException while loading a group file", ex);
                if (stream != null) {
                    stream.Close();
                }
            } catch (UnauthorizedAccessException ex) {
                new Common.Tracing("CoreConsole", "MMC3Snapin").Error("UnauthorizedAccessException while loading a group file", ex);
                if (stream != null) {
                    stream.Close();
                }
            } catch (ArgumentException ex) {
                new Common.Tracing("CoreConsole", "MMC3Snapin").Error("ArgumentException while loading a group file", ex);
                if (stream != null) {
                    stream.Close();
                }
            } catch (SecurityException ex) {
                new Common.Tracing("CoreConsole", "MMC3Snapin").Error("SecurityException while loading a group file", ex);
                if (stream != null) {
                    stream.Close();
                }
            } catch (IOException ex) {
                new Common.Tracing("CoreConsole", "MMC3Snapin").Error("IOException while loading a group file", ex);
                if (stream != null) {
                    stream.Close();
                }
            }

            return retVal;
        }

        /// <summary>
        /// Follows the m_Parent links up to the node that has no parent.
        /// </summary>
        internal UserSerializedGroupData GetRootNode() {
            if (m_Parent == null) {
                return this;
            }
            return m_Parent.GetRootNode();
        }
    }
}
