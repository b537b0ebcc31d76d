using System;
using System.Drawing;
using System.Windows.Forms;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// The setup wizard's choice of the server's certificate: a new one, or an existing one
    /// from a .pfx file.
    /// </summary>
    public class CertificateControl : CoreSetupStateBase
    {
        private RadioButton m_createNewRadioButton;
        private RadioButton m_importRadioButton;

        public CertificateControl(CoreSetupStepsNames name, CoreSetupForm setup)
            : base(name, setup)
        {
            StepDisplayName = "Server certificate";
            Label introduction = new Label();
            introduction.Text = "Consoles and workstations recognise the Obvilix Core Server by its certificate.";
            introduction.Location = new Point(0, 0);
            introduction.Size = new Size(570, 32);
            m_createNewRadioButton = new RadioButton();
            m_createNewRadioButton.Text = "Create a new certificate";
            m_createNewRadioButton.Location = new Point(16, 44);
            m_createNewRadioButton.AutoSize = true;
            m_createNewRadioButton.Checked = true;
            m_importRadioButton = new RadioButton();
            m_importRadioButton.Text = "Use an existing certificate (.pfx file)";
            m_importRadioButton.Location = new Point(16, 72);
            m_importRadioButton.AutoSize = true;
            Controls.Add(introduction);
            Controls.Add(m_createNewRadioButton);
            Controls.Add(m_importRadioButton);
        }

        public CertificateSource Source
        {
            get { return m_importRadioButton.Checked ? CertificateSource.Import : CertificateSource.CreateNew; }
        }

        public override void Next()
        {
            if (Setup.SkipStepList.Contains(CoreSetupStepsNames.Certificate))
            {
                Setup.CurrentState = Setup.DatabaseConnectionState;
                return;
            }
            base.Next();
            if (Source == CertificateSource.CreateNew)
            {
                Setup.CurrentState = Setup.CreateNewCertificateState;
            }
            else
            {
                Setup.CurrentState = Setup.ExistingCertificateKeyState;
            }
        }
    }
}
