/*
 * Extension methods that pass console selections through MMC shared data. Writers put a task id, a
 * group id, an all-workstations flag and lists of workstations into WritableSharedData under fixed
 * clipboard format names, and readers on SharedData fetch them back under the same names. Strings
 * are stored as UTF-16 bytes, while group ids use their own byte form. Workstation lists are
 * stored one per numbered key, and the readers count up from zero until a key has no data, so the
 * writer must number the keys without gaps. UpdateVerb narrows a drag-and-drop verb for a given
 * source and target.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using Obvilix.Console.DataStore;
using Obvilix.Console.SDK.Groups;
using Microsoft.ManagementConsole;

namespace Obvilix.Console.MMC {
    [SuppressMessage("Microsoft.StyleCop.CSharp.MaintainabilityRules", "SA1402:FileMayOnlyContainASingleClass", Justification = "Requires Refactor")]
    internal static class SharedDataExtension {
        /// <summary>
        /// The selected all computers key.
        /// </summary>
        private const string AllWorkstationsClipboardName = "AllWksSelectedFlag";

        /// <summary>
        /// The selected task key.
        /// </summary>
        private const string TaskIdClipboardName = "TaskId";

        /// <summary>
        /// The selected group key.
        /// </summary>
        private const string GroupIdClipboardName = "Scope";

        /// <summary>
        /// The prefix to the workstation id.
        /// </summary>
        private const string WorkstationIdPrefix = "DisplayName";

        /// <summary>
        /// The prefix to the unmanged workstation id.
        /// </summary>
        private const string UnmanagedWorkstationIdPrefix = "UnmanagedDisplayName";

        public static void WriteTaskId(this SelectionData data, WritableSharedData writableData, SDK.TaskId taskId) {
            WritableSharedDataItem item = null;
            item = new WritableSharedDataItem(SharedDataExtension.TaskIdClipboardName, false);
            // The task id travels as the UTF-16 bytes of its string form, and ReadTaskId decodes
            // it the same way.
            byte[] binaryTaskId = Encoding.Unicode.GetBytes(taskId.ToString());
            item.SetData(binaryTaskId);

            if (item != null) {
                writableData.Add(item);
            }
        }

        public static void WriteGroupId(this SelectionData data, WritableSharedData writableData, GroupId groupId) {
            WritableSharedDataItem item = null;

            item = new WritableSharedDataItem(SharedDataExtension.GroupIdClipboardName, false);
            // The group id is stored in its own binary form, which ReadGroupId passes back to the
            // GroupId constructor.
            item.SetData(groupId.ToByteArray());

            if (item != null) {
                writableData.Add(item);
            }
        }

        public static void WriteAllWorkstationsFlag(this SelectionData data, WritableSharedData writableData, bool flag) {
            // The flag is the UTF-16 text "1" or "0", and AreAllWorkstationsSelected treats only
            // "1" as true.
            byte[] binaryflag = flag ? Encoding.Unicode.GetBytes("1") : Encoding.Unicode.GetBytes("0");

            data.SetAllowedClipboardFormatIdsForPaste(new string[] { SharedDataExtension.AllWorkstationsClipboardName });
            WritableSharedDataItem item = new WritableSharedDataItem(SharedDataExtension.AllWorkstationsClipboardName, false);
            item.SetData(binaryflag);
            writableData.Add(item);
        }

        public static void WriteWorkstations(this SelectionData data, WritableSharedData writableData, IEnumerable<Common.WorkstationId> workstations, WorkstationManager workstationManager) {
            int i = 0;
            int u = 0;
            var workstationList = new List<Obvilix.Console.Common.WorkstationId>();
            // A null sequence is treated as empty, so no items are written, but the agent state
            // lookup is still called with the empty list.
            if (workstations != null) {
                workstationList = workstations.ToList();
            }
            Dictionary<Obvilix.Console.Common.WorkstationId, Common.AgentState> states = workstationManager.GetAgentState(workstationList);

            foreach (var workstation in workstationList) {
                bool isUnmanaged = false;
                bool isDeployed = false;

                Common.AgentState state;

                // A workstation missing from the state map counts as managed. Unmanaged wins when
                // both flags are set, so a workstation is never both unmanaged and deployed here.
                if (states.TryGetValue(workstation, out state)) {
                    if ((state & Common.AgentState.Unmanaged) != Common.AgentState.None) {
                        isUnmanaged = true;
                    } else if ((state & Common.AgentState.Deployed) != Common.AgentState.None) {
                        isDeployed = true;
                    }
                }

                // Unmanaged and deployed workstations go into the UnmanagedDisplayName sequence,
                // and every workstation that is not unmanaged goes into the DisplayName sequence,
                // so deployed ones appear in both. The counters i and u advance separately to keep
                // each sequence gapless. For example, with A managed, B unmanaged and C deployed,
                // the items are DisplayName0 = A, UnmanagedDisplayName0 = B, UnmanagedDisplayName1
                // = C and DisplayName1 = C.
                if (isUnmanaged || isDeployed) {
                    string key = SharedDataExtension.UnmanagedWorkstationIdPrefix + u;
                    data.SetAllowedClipboardFormatIdsForPaste(new string[] { key });
                    byte[] binaryworkstation = Encoding.Unicode.GetBytes(workstation.ToString());
                    WritableSharedDataItem item = new WritableSharedDataItem(key, false);
                    item.SetData(binaryworkstation);
                    writableData.Add(item);
                    u++;
                }


                if (!isUnmanaged) {
                    string key = SharedDataExtension.WorkstationIdPrefix + i;
                    data.SetAllowedClipboardFormatIdsForPaste(new string[] { key });
                    byte[] binaryworkstation = Encoding.Unicode.GetBytes(workstation.ToString());
                    WritableSharedDataItem item = new WritableSharedDataItem(key, false);
                    item.SetData(binaryworkstation);
                    writableData.Add(item);
                    i++;
                }
            }
            
        }

        public static IEnumerable<Common.WorkstationId> ReadWorkstations(this SharedData data) {
            var workstationList = new List<Common.WorkstationId>();

            int i = 0;
            while (true) {
                // Requests each numbered key by adding it to the shared data before reading it.
                // The first index whose item or data is null ends the list, so indexes after a gap
                // are never read.
                string key = SharedDataExtension.WorkstationIdPrefix + i;
                data.Add(new SharedDataItem(key));
                SharedDataItem item = data.GetItem(key);
                if (item == null || item.GetData() == null) {
                    break;
                }

                byte[] binaryworkstation = data.GetItem(key).GetData();
                Common.WorkstationId workstation = new Common.WorkstationId(Encoding.Unicode.GetString(binaryworkstation));

                workstationList.Add(workstation);
                // Each key that was read is removed from the shared data again after its value is
                // taken.
                data.Remove(key);
                i++;
            }

            return workstationList;
        }

        public static IEnumerable<Common.WorkstationId> ReadUnmanagedWorkstations(this SharedData data) {
            var workstationList = new List<Common.WorkstationId>();

            int i = 0;
            while (true) {
                // Uses the same scheme as ReadWorkstations over the UnmanagedDisplayName keys,
                // which WriteWorkstations fills with unmanaged and deployed workstations.
                string key = SharedDataExtension.UnmanagedWorkstationIdPrefix + i;
                data.Add(new SharedDataItem(key));
                SharedDataItem item = data.GetItem(key);
                if (item == null || item.GetData() == null) {
                    break;
                }

                byte[] binaryworkstation = data.GetItem(key).GetData();
                Common.WorkstationId workstation = new Common.WorkstationId(Encoding.Unicode.GetString(binaryworkstation));

                workstationList.Add(workstation);
                data.Remove(key);
                i++;
            }

            return workstationList;
        }

        public static bool AreAllWorkstationsSelected(this SharedData data) {
            // Get clip board item.
            data.Add(new SharedDataItem(SharedDataExtension.AllWorkstationsClipboardName));
            SharedDataItem clipBoardItem = data.GetItem(SharedDataExtension.AllWorkstationsClipboardName);
            // Unlike the other readers, a missing flag throws InvalidOperationException rather
            // than returning false, so callers should ask only when WriteAllWorkstationsFlag was
            // used for this selection.
            if (clipBoardItem == null || clipBoardItem.GetData() == null) {
                throw new InvalidOperationException(string.Format("Clipboard does not contain item: '{0}'", SharedDataExtension.AllWorkstationsClipboardName));
            }

            // retrieve the all workstations flag
            string data2 = Encoding.Unicode.GetString(clipBoardItem.GetData());
            return data2 == "1";
        }

        public static GroupId ReadGroupId(this SharedData data) {
            GroupId groupId = null;

            // Get clip board item.
            data.Add(new SharedDataItem(SharedDataExtension.GroupIdClipboardName));
            SharedDataItem clipBoardItem = data.GetItem(SharedDataExtension.GroupIdClipboardName);
            // A missing group id yields null. A present but malformed one turns the constructor's
            // ArgumentException into InvalidOperationException.
            if (clipBoardItem == null || clipBoardItem.GetData() == null) {
                return null;
            }

            // retrieve group ID
            try {
                groupId = new GroupId(clipBoardItem.GetData());
            } catch (ArgumentException) {
                throw new InvalidOperationException("Invalid GroupId found in the clipboard. ");
            }

            return groupId;
        }

        public static SDK.TaskId ReadTaskId(this SharedData data) {
            // Get clip board item.
            data.Add(new SharedDataItem(SharedDataExtension.TaskIdClipboardName));
            SharedDataItem clipBoardItem = data.GetItem(SharedDataExtension.TaskIdClipboardName);
            // A null item throws, while an item without data returns null.
            if (clipBoardItem == null) {
                throw new InvalidOperationException(string.Format("Clipboard does not contain item: '{0}'", SharedDataExtension.TaskIdClipboardName));
            }

            // retrieve task ID
            if (clipBoardItem.GetData() == null) {
                return null;
            }

            return new SDK.TaskId(Encoding.Unicode.GetString(clipBoardItem.GetData()));
        }

        /// <summary>
        /// Returns the verb unchanged except in three cases: a null target throws, a null source
        /// gives None, and a Move onto the source itself gives None. For example, Copy with source
        /// equal to target stays Copy. For a value-type T the null checks never hold.
        /// </summary>
        public static DragAndDropVerb UpdateVerb<T>(this DragAndDropVerb verb, T source, T target) {
            if (target == null) {
                throw new ArgumentNullException("target");
            }

            if (source == null) {
                verb = DragAndDropVerb.None;
            }

            if (verb == DragAndDropVerb.Move && target.Equals(source)) {
                verb = DragAndDropVerb.None;
            }

            return verb;
        }
    }
}
