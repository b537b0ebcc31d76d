using System;
using System.Windows.Forms;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// The base of the console's dialogs: shown centred on the console window, without an entry
    /// of its own in the taskbar.
    /// </summary>
    public class CoreForm : Form
    {
        public CoreForm()
        {
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
        }
    }
}
