using System;
using System.Drawing;
using System.Windows.Forms;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// The setup wizard's first page: Express set-up (a new certificate named ObvilixCore and
    /// the local SQL Server, asking only what cannot be guessed) or Custom set-up (every choice).
    /// </summary>
    public class ObvilixCoreControl : CoreSetupStateBase
    {
        private RadioButton m_expressRadioButton;
        private RadioButton m_customRadioButton;

        public ObvilixCoreControl(CoreSetupStepsNames name, CoreSetupForm setup)
            : base(name, setup)
        {
            StepDisplayName = "Welcome to the Obvilix Core setup";
            Label introduction = new Label();
            introduction.Text = "This wizard sets up the Obvilix Core Server: the certificate it identifies itself with, " +
                                "its databases and its first console administrator.";
            introduction.Location = new Point(0, 0);
            introduction.Size = new Size(570, 48);
            m_expressRadioButton = new RadioButton();
            m_expressRadioButton.Text = "Express: use the recommended settings";
            m_expressRadioButton.Location = new Point(16, 60);
            m_expressRadioButton.AutoSize = true;
            m_expressRadioButton.Checked = true;
            m_customRadioButton = new RadioButton();
            m_customRadioButton.Text = "Custom: choose the certificate and the SQL Server";
            m_customRadioButton.Location = new Point(16, 88);
            m_customRadioButton.AutoSize = true;
            Controls.Add(introduction);
            Controls.Add(m_expressRadioButton);
            Controls.Add(m_customRadioButton);
        }

        /// <summary>
        /// Express goes on to the certificate's keys (of a new certificate), Custom to the choice
        /// of the certificate.
        /// </summary>
        public override void Next()
        {
            if (!Setup.SkipStepList.Contains(CoreSetupStepsNames.ObvilixCore))
            {
                base.Next();
                Setup.SetupMode = m_customRadioButton.Checked ? CoreSetupModes.Custom : CoreSetupModes.Express;
            }
            if (Setup.SetupMode == CoreSetupModes.Express)
            {
                Setup.CurrentState = Setup.CertificateKeysState;
            }
            else
            {
                Setup.CurrentState = Setup.CertificateState;
            }
        }
    }
}
