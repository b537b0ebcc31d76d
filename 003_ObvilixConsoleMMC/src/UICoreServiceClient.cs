using System;
using System.Windows.Forms;
using Obvilix.Common.ServiceInfrastructure;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// The connection of a server node of the console: it shows its messages and dialogs over
    /// the console and runs on the console's thread through the snap-in.
    /// </summary>
    public class UICoreServiceClient : CoreServiceClient
    {
        /// <summary>The port a Core Server serves on unless set up otherwise.</summary>
        private const int DefaultPort = 7753;

        #region Construction

        /// <summary>The connection to the local Core Server for its setup.</summary>
        public UICoreServiceClient(ConsoleSnapin snapin)
            : base(snapin, "localhost", DefaultPort)
        {
            EnableNamedPipeBinding = true;
            ServerNodeName = "localhost";
        }

        /// <param name="address">"host:port", or the host alone for the default port.</param>
        public UICoreServiceClient(ConsoleSnapin snapin, string address)
            : this(snapin, address.Split(':')[0], address.Contains(":") ? Int32.Parse(address.Split(':')[1]) : DefaultPort)
        {
        }

        public UICoreServiceClient(ConsoleSnapin snapin, string host, int port)
            : base(snapin, host, port)
        {
            ServerNodeName = host;
        }

        #endregion

        #region Properties

        /// <summary>The label of the server node, as the node sets it.</summary>
        public string ServerNodeName { get; set; }

        public override string CoreServerNodeName
        {
            get { return ServerNodeName; }
        }

        public override bool InvokeRequired
        {
            get { return SnapIn.InvokeRequired; }
        }

        #endregion

        #region Methods

        public override DialogResult ShowMessageBox(string message, string title, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return SnapIn.ShowMessageBox(message, title, buttons, icon);
        }

        public override DialogResult ShowMessageBox(string message, string title, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            return SnapIn.ShowMessageBox(message, title, buttons, icon, defaultButton);
        }

        public override DialogResult ShowDialog(Form form)
        {
            return SnapIn.ShowDialog(form);
        }

        public override void ShowHelp(string helpTopic)
        {
            SnapIn.ShowHelp(helpTopic);
        }

        public override object Invoke(Delegate method, params object[] args)
        {
            return SnapIn.Invoke(method, args);
        }

        #endregion
    }
}
