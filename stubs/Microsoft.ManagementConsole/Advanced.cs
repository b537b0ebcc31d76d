// Stand-in for the MMC 3.0 framework (Microsoft.ManagementConsole.dll): the Advanced namespace
// (the console's dialogs).

using System;
using System.Windows.Forms;

namespace Microsoft.ManagementConsole.Advanced
{
    /// <summary>
    /// The console as the owner of a snap-in's dialogs: each one is shown modally over the
    /// console window, on its UI thread, whichever thread asks.
    /// </summary>
    public class Console
    {
        internal Console()
        {
        }

        public DialogResult ShowDialog(Form form)
        {
            return ConsoleWindow.ShowModal(owner => form.ShowDialog(owner), null);
        }

        public DialogResult ShowDialog(CommonDialog commonDialog)
        {
            return ConsoleWindow.ShowModal(owner => commonDialog.ShowDialog(owner), null);
        }

        public DialogResult ShowDialog(MessageBoxParameters parameters)
        {
            return ConsoleWindow.ShowModal(parameters.Show, null);
        }
    }

    /// <summary>
    /// The contents of a message box shown by the console or a property sheet.
    /// </summary>
    public class MessageBoxParameters
    {
        public MessageBoxParameters()
        {
        }

        public MessageBoxButtons Buttons { get; set; }

        public string Caption { get; set; }

        public string Text { get; set; }

        public MessageBoxIcon Icon { get; set; }

        public MessageBoxDefaultButton DefaultButton { get; set; }

        internal DialogResult Show(IWin32Window owner)
        {
            return MessageBox.Show(owner, Text, Caption, Buttons, Icon, DefaultButton);
        }
    }

    /// <summary>
    /// Raised by MMC when a snap-in reaches data of a primary snap-in that it may not use.
    /// </summary>
    public class PrimarySnapInDataException : Exception
    {
        public PrimarySnapInDataException()
        {
        }
    }
}
