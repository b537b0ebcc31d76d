/*
 * Adds actions-pane items to an MMC ActionsPaneItemCollection while holding its SyncRoot lock, and
 * skips any item the collection already contains, so repeated or concurrent adds through these
 * helpers leave no duplicates.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.ManagementConsole;

namespace Obvilix.Console.MMC {
    [SuppressMessage("Microsoft.StyleCop.CSharp.MaintainabilityRules", "SA1402:FileMayOnlyContainASingleClass", Justification = "Requires Refactor")]
    internal static class ActionsPaneItemCollectionExtension {
        public static void SafeAdd(this ActionsPaneItemCollection collection, ActionsPaneItem item) {
            lock (collection.SyncRoot) {
                if (!collection.Contains(item)) {
                    collection.Add(item);
                }
            }
        }

        /// <summary>
        /// Holds the target's lock for the whole loop, so the range goes in as one step; SafeAdd
        /// takes the same lock again, which Monitor allows on the thread that owns it.
        /// </summary>
        public static void SafeAddRange(this ActionsPaneItemCollection collection, ActionsPaneItemCollection items) {
            lock (collection.SyncRoot) {
                foreach (ActionsPaneItem item in items) {
                    collection.SafeAdd(item);
                }
            }
        }
    }
}
