/*
 * Provides the message view type named in the core server node's view description. Its
 * initialization reports success at once and does nothing else, so the text shown comes from the
 * description set in CoreServerNode.UpdateView.
 */
using System;
using System.ComponentModel.Design;
using System.Windows.Forms;

using Microsoft.ManagementConsole;

using Obvilix.Common;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.DataStore;


namespace Obvilix.Console.MMC
{
    // for debug messages
    using Trace = Obvilix.Common.Trace;

    public class CoreServerNodeView : MessageView
    {
        public CoreServerNodeView()
            : base()
        {
            // do nothing.       
        }

        public CoreServerNodeView(SnapInBase snapIn)
            : base(snapIn)
        {
        }

        protected override void OnInitialize(AsyncStatus status)
        {
            status.Response = SyncStatusResponse.Succeeded;
        }
    }
}
