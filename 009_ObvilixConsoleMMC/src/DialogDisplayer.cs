/*
 * Shows message boxes and dialogs with the right owner inside an MMC snap-in. A stack records
 * forms currently shown through ShowDialog(Form). While one is open, new dialogs are parented to
 * the top of the stack; otherwise they go through the property sheet if one is set, else through
 * the console. A form is pushed before it is shown and popped in a finally block, so nested
 * dialogs unwind in order even when showing throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using Microsoft.ManagementConsole;
using Microsoft.ManagementConsole.Advanced;

namespace Obvilix.Console.MMC
{
    class DialogDisplayer
    {
        internal PropertySheet PropertySheet { get; set; }
        private Microsoft.ManagementConsole.Advanced.Console Console { get; set; }

        /// <summary>
        /// Only ShowDialog(Form) pushes onto this stack; message boxes and common dialogs just peek
        /// at it.
        /// </summary>
        private Stack<IWin32Window> ModalDialogs { get; set; }

        public DialogDisplayer(Microsoft.ManagementConsole.Advanced.Console console)
        {
            ModalDialogs = new Stack<IWin32Window>();
            PropertySheet = null;
            this.Console = console;
        }

        public DialogResult ShowMessageBox(string dlgMessage, string dlgTitle, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            DialogResult toReturn;

            // Inside a nested form, MessageBox.Show is given that form as owner so the box appears
            // above it; the MMC MessageBoxParameters path is used only at top level.
            if (ModalDialogs.Any())
            {
                toReturn = MessageBox.Show(ModalDialogs.Peek(), dlgMessage, dlgTitle, buttons, icon, defaultButton);
            }
            else
            {
                MessageBoxParameters boxParameters = new MessageBoxParameters();
                boxParameters.Buttons = buttons;
                boxParameters.Caption = dlgTitle;
                boxParameters.Text = dlgMessage;
                boxParameters.Icon = icon;
                boxParameters.DefaultButton = defaultButton;
                // Assigning PropertySheet redirects top-level dialogs to the sheet; leaving it
                // null sends them to the console.
                if (null == PropertySheet)
                {
                    toReturn = Console.ShowDialog(boxParameters);
                }
                else
                {
                    toReturn = PropertySheet.ShowDialog(boxParameters);
                }

            }
            return toReturn;
        }


        public DialogResult ShowDialog(Form form)
        {
            DialogResult result;

            try
            {
                if (ModalDialogs.Any())
                {
                    var parentDialog = ModalDialogs.Peek();

                    // Pushed before showing, so dialogs opened from inside this form find it as
                    // their parent.
                    ModalDialogs.Push(form);
                    result = form.ShowDialog(parentDialog);
                }
                else
                {
                    ModalDialogs.Push(form);

                    if (null == PropertySheet)
                    {
                        result = Console.ShowDialog(form);
                    }
                    else
                    {
                        result = PropertySheet.ShowDialog(form);
                    }
                }
            }
            finally
            {
                // Runs even if showing throws; otherwise a closed form would remain the owner for
                // later dialogs.
                ModalDialogs.Pop();
            }
            return result;
        }

        public DialogResult ShowDialog(CommonDialog commonDialog)
        {
            DialogResult result;
            // A common dialog is never pushed, so it only uses the stack to find its owner.
            if (ModalDialogs.Any())
            {
                var parentDialog = ModalDialogs.Peek();
                result = commonDialog.ShowDialog(parentDialog);
            }
            else
            {
                // what would really be good is to wrap this up as an IWin32Window,
                // but I don't know how. I can't set the handle of an IWin32WIndows ...
                if (null == PropertySheet)
                {
                    result = Console.ShowDialog(commonDialog);
                }
                else
                {
                    result = PropertySheet.ShowDialog(commonDialog);
                }
            }
            return result;
        }
    }
}
