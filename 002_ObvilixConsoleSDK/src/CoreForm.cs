using System;
using System.Drawing;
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

        /// <summary>
        /// Adds a label and, at textLeft on the same row, a text box that hides what is typed.
        /// </summary>
        protected TextBox AddSecretRow(string label, int textLeft, int top)
        {
            Label caption = new Label();
            caption.Text = label;
            caption.Location = new Point(12, top + 3);
            caption.AutoSize = true;
            TextBox textBox = new TextBox();
            textBox.UseSystemPasswordChar = true;
            textBox.Location = new Point(textLeft, top);
            textBox.Size = new Size(180, 20);
            Controls.Add(caption);
            Controls.Add(textBox);
            return textBox;
        }

        /// <summary>
        /// Adds OK, which runs ok, and Cancel beside it as the form's accept and cancel buttons,
        /// and makes the form a fixed dialog of the given client size.
        /// </summary>
        protected void AddOkCancelButtons(EventHandler ok, int left, int top, Size clientSize)
        {
            Button okButton = new Button();
            okButton.Text = "OK";
            okButton.Location = new Point(left, top);
            okButton.Size = new Size(75, 25);
            okButton.Click += ok;
            Button cancelButton = new Button();
            cancelButton.Text = "Cancel";
            cancelButton.Location = new Point(left + 81, top);
            cancelButton.Size = new Size(75, 25);
            cancelButton.DialogResult = DialogResult.Cancel;
            Controls.Add(okButton);
            Controls.Add(cancelButton);

            AcceptButton = okButton;
            CancelButton = cancelButton;
            ClientSize = clientSize;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
        }
    }
}
