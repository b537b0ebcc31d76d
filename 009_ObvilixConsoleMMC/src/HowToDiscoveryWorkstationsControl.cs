/*
 * WinForms user control with three help links about ways of bringing workstations into the
 * console. Each link looks up the help context for a console node in the core loadin and shows it
 * through the snap-in. Initialize must receive the owning form view before any link is clicked,
 * because both the loadin lookup and ShowHelp go through View.
 */
using System;
using System.Windows.Forms;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC
{
    internal partial class HowToDiscoveryWorkstationsControl : UserControl, ICoreFormViewControl
    {
        /// <summary>
        /// Resolved on every access through the view's snap-in, so it reflects the snap-in's
        /// current loadin manager.
        /// </summary>
        Loadin CoreLoadin
        {
            get
            {
                return View.SnapIn.LoadinManager.CoreLoadin;
            }
        }

        CoreFormView View { get; set; }

        public HowToDiscoveryWorkstationsControl()
        {
            InitializeComponent();
            // Fill docking makes the control take the whole area of its host view.
            this.Dock = DockStyle.Fill;
        }

        public void Initialize(CoreFormView view)
        {
            View = view;
        }

        private void linkLabel_NetworkWorkstationsHelp_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            String helpContext = CoreLoadin.HelpContexts.GetHelpContext(ConsoleNode.NetworkWorkstations);
            View.SnapIn.ShowHelp(helpContext);
        }

        private void linkLabel_LdapConnectionsHelp_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            String helpContext = CoreLoadin.HelpContexts.GetHelpContext(ConsoleNode.LdapConnections);
            View.SnapIn.ShowHelp(helpContext);
        }

        private void linkLabel_InstallCoreAgentHelp_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            String helpContext = CoreLoadin.HelpContexts.GetHelpContext(ConsoleNode.InstallCoreAgent);
            View.SnapIn.ShowHelp(helpContext);
        }
    }
}
