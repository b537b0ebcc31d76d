using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// The setup wizard's page that applies the settings, one piece of work after the other on
    /// a worker thread, each in a line of its own: the certificate, the databases (core and
    /// reporting, as one), the administrator, the products, then the wait for the server. Work
    /// that failed puts its page into FailedConfigurations; the summary page follows only when
    /// all succeeded, otherwise the user can only cancel.
    /// </summary>
    public class ApplySettingsControl : CoreSetupStateBase
    {
        private Label m_introductionLabel;
        private ListView m_stepsListView;
        private ProgressBar m_progressBar;

        public ApplySettingsControl(CoreSetupStepsNames name, CoreSetupForm setup)
            : base(name, setup)
        {
            StepDisplayName = "Apply the settings";
            m_introductionLabel = new Label();
            m_introductionLabel.Location = new Point(0, 0);
            m_introductionLabel.Size = new Size(570, 32);
            m_stepsListView = new ListView();
            m_stepsListView.View = View.Details;
            m_stepsListView.HeaderStyle = ColumnHeaderStyle.None;
            m_stepsListView.Columns.Add(string.Empty, 550);
            m_stepsListView.Location = new Point(0, 36);
            m_stepsListView.Size = new Size(570, 300);
            m_progressBar = new ProgressBar();
            m_progressBar.Location = new Point(0, 344);
            m_progressBar.Size = new Size(570, 20);
            Controls.Add(m_introductionLabel);
            Controls.Add(m_stepsListView);
            Controls.Add(m_progressBar);
        }

        public override void PopulateControls()
        {
            m_introductionLabel.Text = "Click Apply to set up the Obvilix Core Server with these settings.";
            m_stepsListView.Items.Clear();
            m_progressBar.Value = 0;
        }

        public override void Next()
        {
            Setup.EnableButtons(false, false, false);
            m_introductionLabel.Text = "The settings are being applied. This may take several minutes.";
            Thread worker = new Thread(Apply);
            worker.IsBackground = true;
            worker.Start();
        }

        /// <summary>
        /// The pages' work in the order it runs; a page's work is asked for only when the work
        /// before it has run, so that it can depend on the outcome.
        /// </summary>
        private IEnumerable<KeyValuePair<CoreSetupStateBase, Func<SetupPageExecution>>> Executions()
        {
            if (!Setup.SkipStepList.Contains(CoreSetupStepsNames.CertificateKeys))
            {
                CoreSetupStateBase certificatePage = Setup.WalkedSteps.Contains(Setup.ExistingCertificateKeyState)
                                                     ? (CoreSetupStateBase)Setup.ExistingCertificateKeyState : Setup.CertificateKeysState;
                yield return Work(certificatePage, certificatePage.GetExecution);
            }

            List<SetupPageExecution> databases = new List<SetupPageExecution>();
            if (!Setup.SkipStepList.Contains(CoreSetupStepsNames.DatabaseConnection))
            {
                databases.Add(Setup.DatabaseConnectionState.GetExecution());
            }
            if (!Setup.SkipStepList.Contains(CoreSetupStepsNames.ReportingDatabase))
            {
                databases.Add(new ReportingDatabaseExecution(Setup.OwnerSnapin, Setup.CoreSrvNode, Setup.DatabaseConnectionState));
            }
            if (databases.Count > 0)
            {
                yield return Work(Setup.DatabaseConnectionState, () => new LumpExecution(Setup.DatabaseConnectionState, databases,
                                                                                         "Create and configure the databases",
                                                                                         "The databases are configured."));
            }

            if (!Setup.SkipStepList.Contains(CoreSetupStepsNames.CoreAdministrator))
            {
                yield return Work(Setup.CoreAdministratorState, Setup.CoreAdministratorState.GetExecution);
            }
            foreach (LoadinInstallControl product in Setup.LoadinInstallStates)
            {
                yield return Work(product, product.GetExecution);
            }
            yield return Work(this, () => new FinalizeApplyExecution(this));
        }

        private static KeyValuePair<CoreSetupStateBase, Func<SetupPageExecution>> Work(CoreSetupStateBase page, Func<SetupPageExecution> execution)
        {
            return new KeyValuePair<CoreSetupStateBase, Func<SetupPageExecution>>(page, execution);
        }

        private void Apply()
        {
            bool success = true;
            foreach (KeyValuePair<CoreSetupStateBase, Func<SetupPageExecution>> work in Executions())
            {
                SetupPageExecution execution = work.Value();
                if (null == execution)
                {
                    continue;
                }
                ListViewItem line = null;
                Invoke(new Action(() => line = m_stepsListView.Items.Add(execution.Text)));
                execution.PropertyChanged += (sender, args) => BeginInvoke(new Action(() =>
                {
                    line.Text = execution.Text;
                    m_progressBar.Value = Math.Max(0, Math.Min(100, execution.Progress));
                }));
                bool applied;
                try
                {
                    applied = execution.ApplySettings();
                }
                catch (Exception e)
                {
                    Tracer.Error("Setup step failed", e);
                    applied = false;
                }
                Tracer.Trace(execution.GetType().Name + " result: " + applied);
                if (!applied)
                {
                    success = false;
                    Setup.FailedConfigurations.Add(work.Key);
                }
                Invoke(new Action(() => line.ForeColor = applied ? SystemColors.WindowText : Color.Red));
            }
            BeginInvoke(new Action(() => Finish(success)));
        }

        private void Finish(bool success)
        {
            m_progressBar.Value = 100;
            if (success)
            {
                base.Next();
                Setup.CurrentState = Setup.ConfigurationCompleteState;
            }
            else
            {
                m_introductionLabel.Text = "Some settings could not be applied. Click Cancel to close the wizard.";
                Setup.EnableButtons(false, false, true);
            }
        }
    }
}
