using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// The Core Server's setup wizard. It walks the pages of the steps of CoreSetupStepsNames
    /// (the mode page, the certificate pages, the database and administrator pages), passing the
    /// steps in SkipStepList at once, then applies the settings (ApplySettingsControl) and shows
    /// a summary (ConfigurationCompleteState) whose Finish closes it with OK. Back returns to
    /// the pages shown before.
    /// </summary>
    public class CoreSetupForm : CoreForm
    {
        #region Fields

        private readonly Tracing m_tracer = new Tracing("CoreSetup", "CoreSetupForm");
        private readonly Stack<CoreSetupStateBase> m_history = new Stack<CoreSetupStateBase>();
        private CoreSetupStateBase m_currentState;
        private CoreSetupStateBase m_displayedState;
        private Label m_titleLabel;
        private Panel m_pagePanel;
        private Button m_backButton;
        private Button m_nextButton;
        private Button m_cancelButton;

        #endregion

        #region Construction

        internal CoreSetupForm(ConsoleSnapin ownerSnapin, CoreServerNode coreSrvNode, List<CoreSetupStepsNames> skipStepList)
        {
            OwnerSnapin = ownerSnapin;
            CoreSrvNode = coreSrvNode;
            SkipStepList = skipStepList;
            WalkedSteps = new List<CoreSetupStateBase>();
            FailedConfigurations = new List<CoreSetupStateBase>();
            InitializeComponent();

            ObvilixCoreState = new ObvilixCoreControl(CoreSetupStepsNames.ObvilixCore, this);
            CertificateState = new CertificateControl(CoreSetupStepsNames.Certificate, this);
            CreateNewCertificateState = new CreateNewCertificateControl(CoreSetupStepsNames.CreateNewCertificate, this);
            CertificateKeysState = new CertificateKeysControl(CoreSetupStepsNames.CertificateKeys, this);
            ExistingCertificateKeyState = new ExistingCertificateKeyControl(CoreSetupStepsNames.ExistingCertificateKey, this);
            DatabaseConnectionState = new DatabaseConnectionControl(CoreSetupStepsNames.DatabaseConnection, this);
            CoreAdministratorState = new CoreAdministratorControl(CoreSetupStepsNames.CoreAdministrator, this);
            ApplySettingsControl = new ApplySettingsControl(CoreSetupStepsNames.ApplySettings, this);
            ConfigurationCompleteState = new ConfigurationCompleteControl(CoreSetupStepsNames.ConfigurationComplete, this);
            LoadinInstallStates = coreSrvNode.CoreService.UpdateManager.GetProducts()
                                             .Select(product => new LoadinInstallControl(this, product)).ToList();
        }

        #endregion

        #region Properties

        internal ConsoleSnapin OwnerSnapin { get; private set; }

        internal CoreServerNode CoreSrvNode { get; private set; }

        internal CoreSetupModes SetupMode { get; set; }

        /// <summary>
        /// The steps that need no setting up; their pages are passed without being shown.
        /// </summary>
        internal List<CoreSetupStepsNames> SkipStepList { get; private set; }

        /// <summary>
        /// The pages whose input the user confirmed with Next, in that order.
        /// </summary>
        internal List<CoreSetupStateBase> WalkedSteps { get; private set; }

        /// <summary>
        /// The pages whose settings could not be applied.
        /// </summary>
        internal List<CoreSetupStateBase> FailedConfigurations { get; private set; }

        internal ObvilixCoreControl ObvilixCoreState { get; private set; }

        internal CertificateControl CertificateState { get; private set; }

        internal CreateNewCertificateControl CreateNewCertificateState { get; private set; }

        internal CertificateKeysControl CertificateKeysState { get; private set; }

        internal ExistingCertificateKeyControl ExistingCertificateKeyState { get; private set; }

        internal DatabaseConnectionControl DatabaseConnectionState { get; private set; }

        internal CoreAdministratorControl CoreAdministratorState { get; private set; }

        internal ApplySettingsControl ApplySettingsControl { get; private set; }

        internal ConfigurationCompleteControl ConfigurationCompleteState { get; private set; }

        /// <summary>
        /// One page per product waiting to be installed; never shown, they give the install work
        /// and its summary line.
        /// </summary>
        internal List<LoadinInstallControl> LoadinInstallStates { get; private set; }

        /// <summary>
        /// The page the wizard is at. Setting a page of a skipped step passes it at once
        /// (through its Next); any other page is shown.
        /// </summary>
        internal CoreSetupStateBase CurrentState
        {
            get { return m_currentState; }
            set
            {
                m_currentState = value;
                if (SkipStepList.Contains(value.StepName))
                {
                    m_tracer.Trace("Skipping step " + value.StepName);
                    value.Next();
                    return;
                }
                if (null != m_displayedState && m_displayedState.Visible)
                {
                    m_history.Push(m_displayedState);
                }
                ShowState(value);
                value.PopulateControls();
                if (!value.Visible)
                {
                    // A page that needs no input hides itself; its input was filled in for it.
                    value.Next();
                    if (m_currentState == value)
                    {
                        value.Visible = true;
                    }
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// While the settings are applied, the wizard cannot be left.
        /// </summary>
        internal void EnableButtons(bool back, bool next, bool cancel)
        {
            m_backButton.Enabled = back;
            m_nextButton.Enabled = next;
            m_cancelButton.Enabled = cancel;
            ControlBox = cancel;
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            CurrentState = ObvilixCoreState;
        }

        private void ShowState(CoreSetupStateBase state)
        {
            m_pagePanel.Controls.Clear();
            state.Dock = DockStyle.Fill;
            state.Visible = true;
            m_pagePanel.Controls.Add(state);
            m_displayedState = state;
            m_titleLabel.Text = string.IsNullOrEmpty(state.StepDisplayName) ? state.StepName.ToString() : state.StepDisplayName;
            m_nextButton.Text = state == ConfigurationCompleteState ? "Finish" : (state == ApplySettingsControl ? "Apply" : "Next >");
            EnableButtons(m_history.Count > 0 && state != ConfigurationCompleteState, true, state != ConfigurationCompleteState);
        }

        private void BackButton_Click(object sender, EventArgs e)
        {
            CoreSetupStateBase previous = m_history.Pop();
            WalkedSteps.Remove(previous);
            m_currentState = previous;
            ShowState(previous);
        }

        private void NextButton_Click(object sender, EventArgs e)
        {
            m_currentState.Next();
        }

        private void CancelButton_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void InitializeComponent()
        {
            m_titleLabel = new Label();
            m_pagePanel = new Panel();
            m_backButton = new Button();
            m_nextButton = new Button();
            m_cancelButton = new Button();
            SuspendLayout();

            m_titleLabel.Font = new Font(Font.FontFamily, 12f, FontStyle.Bold);
            m_titleLabel.Location = new Point(12, 9);
            m_titleLabel.Size = new Size(576, 28);

            m_pagePanel.Location = new Point(12, 40);
            m_pagePanel.Size = new Size(576, 380);
            m_pagePanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

            m_backButton.Text = "< Back";
            m_backButton.Location = new Point(351, 430);
            m_backButton.Size = new Size(75, 25);
            m_backButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            m_backButton.Click += BackButton_Click;

            m_nextButton.Location = new Point(432, 430);
            m_nextButton.Size = new Size(75, 25);
            m_nextButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            m_nextButton.Click += NextButton_Click;

            m_cancelButton.Text = "Cancel";
            m_cancelButton.Location = new Point(513, 430);
            m_cancelButton.Size = new Size(75, 25);
            m_cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            m_cancelButton.Click += CancelButton_Click;

            Text = ConsoleResourceMgr.GetString("tag_cs_ObvilixCoreSetupTitle");
            ClientSize = new Size(600, 467);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            AcceptButton = m_nextButton;
            Controls.Add(m_titleLabel);
            Controls.Add(m_pagePanel);
            Controls.Add(m_backButton);
            Controls.Add(m_nextButton);
            Controls.Add(m_cancelButton);
            ResumeLayout(false);
        }

        #endregion
    }
}
