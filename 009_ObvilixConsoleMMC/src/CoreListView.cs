namespace Obvilix.Console.MMC 
{
    using System;
    using Microsoft.ManagementConsole;

    /// <summary>
    /// Defines the <latin1>CoreListView</latin1> type.
    /// </summary>
    internal class CoreListView : MmcListView
    {
        /// <summary>
        /// Gets the snap in.
        /// </summary>
        /// <value>The Snap-in.</value>
        public new ConsoleSnapin SnapIn
        {
            get
            {
                // Throws InvalidCastException if the hosting snap-in is not a ConsoleSnapin.
                return (ConsoleSnapin)base.SnapIn;
            }
        }

        /// <overloads>
        /// Initializes an instance of the object implementing this method.
        /// </overloads>
        /// <summary>
        /// Initializes an instance of this object's view during activation.
        /// </summary>
        /// <param name="status">The activation status.</param>
        protected override void OnInitialize(AsyncStatus status)
        {
            base.OnInitialize(status);
            // Subscribes only after base initialization, so scope node selections reach a view
            // that is fully set up.
            SnapIn.SelectScopeNodeEvent += OnSetFocus;
        }

        /// <overloads>
        /// Terminates an instance of the object implementing this method.
        /// </overloads>
        /// <summary>
        /// Terminates an instance of the view during deactivation.
        /// </summary>
        /// <param name="status">The deactivation progress.</param>
        protected override void OnShutdown(SyncStatus status)
        {
            // Unsubscribes before base shutdown so the snap-in's event no longer reaches a view
            // that has shut down.
            SnapIn.SelectScopeNodeEvent -= OnSetFocus;
            base.OnShutdown(status);
        }

        /// <summary>
        /// Moves the focus to the active scope node of this results pane's console.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event list of arguments.</param>
        private void OnSetFocus(object sender, EventArgs e)
        {
            // The event's sender must be the ScopeNode to select; any other sender throws
            // InvalidCastException.
            SelectScopeNode((ScopeNode)sender);
        }
    }
}
