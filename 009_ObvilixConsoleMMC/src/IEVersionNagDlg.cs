using System.Windows.Forms;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// Tells the user, before a report is printed, that Internet Explorer 5 or 6 may print it
    /// badly (shown while ConsoleConfig.ShowIE6VersionNagDlg is on).
    /// </summary>
    internal class IEVersionNagDlg : CoreForm
    {
        public IEVersionNagDlg()
        {
            Label message = new Label
            {
                Text = "This version of Internet Explorer may not print the report correctly. Upgrade to Internet Explorer 7 or later for best results.",
                Dock = DockStyle.Fill
            };
            Button okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };

            Text = "Print Report";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            ClientSize = new System.Drawing.Size(340, 110);
            Padding = new Padding(10);
            AcceptButton = okButton;
            Controls.Add(message);
            Controls.Add(okButton);
        }
    }
}
