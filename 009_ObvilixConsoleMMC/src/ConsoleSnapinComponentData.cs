/*
 * Gives Windows Forms dialogs an owner by wrapping the current process's main window handle as an
 * IWin32Window.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using Obvilix.Common.Loadins;
using Microsoft.ManagementConsole;

namespace Obvilix.Console.MMC
{
    internal static class ConsoleSnapinExtension
    {
        internal static IWin32Window GetParentMmcWindow(this ConsoleSnapin consoleSnapin)
        {
            // The handle is zero if the process has no main window.
            return new WindowWrapper(Process.GetCurrentProcess().MainWindowHandle);
        }
    }

    internal class WindowWrapper : IWin32Window
    {
        public WindowWrapper(IntPtr handle)
        {
            _hwnd = handle;
        }

        public IntPtr Handle
        {
            get { return _hwnd; }
        }

        private IntPtr _hwnd;
    }
}
