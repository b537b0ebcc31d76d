/*
 * Edits the alerts section of the core configuration: whether alerts are on, whether alert email
 * is sent, and how many days alerts are kept (1 to 365). A button deletes every alert at once.
 * RefreshData copies the configuration into the controls and clears Dirty, and the change handlers
 * set Dirty. OnApply writes the controls back and assigns the section to the client configuration.
 * Deletion runs immediately, and Cancel does not undo it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Text;
using System.Windows.Forms;
using Obvilix.Common.Services;
using Microsoft.ManagementConsole;
using Obvilix.Console.SDK;
using Obvilix.Console.Common;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// Status Tab Page Class
    /// </summary>
    public class StatusTabPage : BaseTabPage
    {
        #region member variables
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.CheckBox chkEnableAlerts;
        private System.Windows.Forms.GroupBox groupBoxEnableAlerts;
        private System.Windows.Forms.Label lblAlert;
        private System.Windows.Forms.Label lblEmailNotification;
        private System.Windows.Forms.CheckBox chkEmailNotification;
        private System.Windows.Forms.Label lblReasonForEmailNotification;
        private System.Windows.Forms.Label lblDeleteAlerts;
        private System.Windows.Forms.Label lblDays;
        private System.Windows.Forms.Button btnDeleteNow;
        private System.Windows.Forms.NumericUpDown numericAlertsExipryDays;
        #endregion

        #region Properties
        /// <summary>
        /// Direct cast, so the page's configuration must be a CoreConfiguration or an
        /// InvalidCastException is thrown.
        /// </summary>
        internal AlertsConfiguration AlertsConfiguration
        {
            get { return ((CoreConfiguration)Configuration).Alerts; }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="StatusTabPage"/> class.
        /// </summary>
        /// <param name="serverNode">Server node.</param>
        /// <param name="configuration">Configuration.</param>
        public StatusTabPage(ScopeNode serverNode, LoadinConfiguration configuration)
            : base(serverNode, configuration)
        {
            InitializeComponent();
            // Runs after InitializeComponent because it writes to the controls; it replaces the
            // designer defaults of checked boxes and 7 days.
            RefreshData();
        }
        #endregion

        #region Abstract Method Implementations
        /// <summary>
        /// Applies this instance.
        /// </summary>
        /// <returns>
        /// 	Always <c>true</c>.
        /// </returns>
        public override bool OnApply()
        {
            // Writes only when something changed, and always reports success.
            if (Dirty) ApplyChanges();
            Dirty = false;
            return true;
        }

        /// <summary>
        /// Happens when Ok is clicked on the property dialog.
        /// </summary>
        /// <returns>
        /// 	Always <c>true</c>.
        /// </returns>
        public override bool OnOk()
        {
            return OnApply();
        }

        /// <summary>
        /// Called when [cancel]. Refresh the data with the original data.
        /// </summary>
        public override void OnCancel()
        {
            RefreshData();
        }
        #endregion
        #region Virtual implementations
        /// <summary>
        /// Refreshes the UI when the config data is changed.
        /// </summary>
        protected override void ConfigChanged()
        {
            RefreshData();
        }

        /// <summary>
        /// Refresh the data showing in UI.
        /// </summary>
        protected override void RefreshData()
        {
            // Setting Checked and Value can fire the change handlers, which set Dirty, so Dirty is
            // cleared at the end. The email box is enabled only while alerts are enabled.
            chkEnableAlerts.Checked = AlertsConfiguration.AlertsEnabled;
            chkEmailNotification.Enabled = chkEnableAlerts.Checked;
            chkEmailNotification.Checked = AlertsConfiguration.EnableAlertEmailNotification;
            // The red warning shows whenever no SMTP server name is configured; it does not change
            // the email checkbox.
            if (string.IsNullOrEmpty(((CoreConfiguration)Configuration).SmtpServer.SmtpServerName))
            {
                lblReasonForEmailNotification.Visible = true;
            }
            else
            {
                lblReasonForEmailNotification.Visible = false;
            }
            // NumericUpDown throws ArgumentOutOfRangeException if the stored value lies outside 1
            // to 365.
            numericAlertsExipryDays.Value = AlertsConfiguration.AlertsODBExpiryDays;
            Dirty = false;
        }

        /// <summary>
        /// Apply The Changes to the Configuration data.
        /// </summary>
        private void ApplyChanges()
        {
            // The values go into the section returned by AlertsConfiguration, which is then
            // assigned to CoreClient.Configuration.Alerts.
            AlertsConfiguration.AlertsEnabled = chkEnableAlerts.Checked;
            AlertsConfiguration.EnableAlertEmailNotification = chkEmailNotification.Checked;
            AlertsConfiguration.AlertsODBExpiryDays = (int)numericAlertsExipryDays.Value;
            CoreClient.Configuration.Alerts = AlertsConfiguration;
        }

        #endregion

        #region UI Methods
        /// <summary>
        /// Unchecking alerts greys out the email box but keeps its checked state, and that state is
        /// still saved.
        /// </summary>
        private void chkEnableAlerts_CheckedChanged(object sender, EventArgs e)
        {
            chkEmailNotification.Enabled = chkEnableAlerts.Checked;
            Dirty = true;
        }

        private void chkEmailNotification_CheckedChanged(object sender, EventArgs e)
        {
            Dirty = true;
        }

        private void btnDeleteNow_Click(object sender, EventArgs e)
        {
            DeleteAllAlerts();
        }
        #endregion

        #region Functional methods
        /// <summary>
        /// Asks first, with No as the default button. On Yes it fetches every alert id, locks them
        /// all, then deletes and unlocks. A null lock means the alerts are in use, so nothing is
        /// deleted and the user is told.
        /// </summary>
        private void DeleteAllAlerts()
        {
            //notify user before clearing all alerts
            string strMessage = ConsoleResourceMgr.GetString("tag_stp_AskUserDeleteAllAlerts");
            string strTitle = ConsoleResourceMgr.GetString("tag_stp_AskUserDeleteAllAlertsTitle");
            if (DialogResult.Yes == this.ServerNode.SnapIn.ShowMessageBox(strMessage, strTitle, System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question, MessageBoxDefaultButton.Button2))
            {
                List<SDK.AlertId> alertId = CoreClient.AlertsManager.GetAlerts();

                LockId lockId = CoreClient.AlertsManager.Lock(alertId);

                if (null != lockId)
                {
                    CoreClient.AlertsManager.DeleteAlert(lockId, alertId);
                    CoreClient.AlertsManager.Unlock(lockId, alertId);
                }
                else
                {
                    this.ServerNode.SnapIn.ShowMessageBox(ConsoleResourceMgr.GetString("tag_stp_AlertsInUseDialogueMessage"), ConsoleResourceMgr.GetString("tag_stp_AlertsInUseDialogueTitle"),
                                                      System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                }
            }
        }

        #endregion

        /// <summary>
        /// Any change to the expiry days marks the page for saving on Apply.
        /// </summary>
        private void numericAlertsExipryDays_ValueChanged(object sender, EventArgs e)
        {
            Dirty = true;
        }

        #region Designer
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Layout and text come from the page's resources; the expiry spinner allows 1 to 365 days
        /// and starts at 7 until RefreshData loads the stored value.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StatusTabPage));
            this.chkEnableAlerts = new System.Windows.Forms.CheckBox();
            this.groupBoxEnableAlerts = new System.Windows.Forms.GroupBox();
            this.lblReasonForEmailNotification = new System.Windows.Forms.Label();
            this.chkEmailNotification = new System.Windows.Forms.CheckBox();
            this.lblEmailNotification = new System.Windows.Forms.Label();
            this.lblAlert = new System.Windows.Forms.Label();
            this.lblDeleteAlerts = new System.Windows.Forms.Label();
            this.lblDays = new System.Windows.Forms.Label();
            this.btnDeleteNow = new System.Windows.Forms.Button();
            this.numericAlertsExipryDays = new System.Windows.Forms.NumericUpDown();
            this.groupBoxEnableAlerts.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericAlertsExipryDays)).BeginInit();
            this.SuspendLayout();

            resources.ApplyResources(this.chkEnableAlerts, "chkEnableAlerts");
            this.chkEnableAlerts.Checked = true;
            this.chkEnableAlerts.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkEnableAlerts.Name = "chkEnableAlerts";
            this.chkEnableAlerts.UseVisualStyleBackColor = true;
            this.chkEnableAlerts.CheckedChanged += new System.EventHandler(this.chkEnableAlerts_CheckedChanged);

            this.groupBoxEnableAlerts.Controls.Add(this.lblReasonForEmailNotification);
            this.groupBoxEnableAlerts.Controls.Add(this.chkEmailNotification);
            this.groupBoxEnableAlerts.Controls.Add(this.lblEmailNotification);
            this.groupBoxEnableAlerts.Controls.Add(this.lblAlert);
            this.groupBoxEnableAlerts.Controls.Add(this.chkEnableAlerts);
            resources.ApplyResources(this.groupBoxEnableAlerts, "groupBoxEnableAlerts");
            this.groupBoxEnableAlerts.Name = "groupBoxEnableAlerts";
            this.groupBoxEnableAlerts.TabStop = false;

            resources.ApplyResources(this.lblReasonForEmailNotification, "lblReasonForEmailNotification");
            this.lblReasonForEmailNotification.ForeColor = System.Drawing.Color.Red;
            this.lblReasonForEmailNotification.Name = "lblReasonForEmailNotification";

            resources.ApplyResources(this.chkEmailNotification, "chkEmailNotification");
            this.chkEmailNotification.Checked = true;
            this.chkEmailNotification.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkEmailNotification.Name = "chkEmailNotification";
            this.chkEmailNotification.UseVisualStyleBackColor = true;
            this.chkEmailNotification.CheckedChanged += new System.EventHandler(this.chkEmailNotification_CheckedChanged);

            resources.ApplyResources(this.lblEmailNotification, "lblEmailNotification");
            this.lblEmailNotification.Name = "lblEmailNotification";

            resources.ApplyResources(this.lblAlert, "lblAlert");
            this.lblAlert.Name = "lblAlert";

            resources.ApplyResources(this.lblDeleteAlerts, "lblDeleteAlerts");
            this.lblDeleteAlerts.Name = "lblDeleteAlerts";

            resources.ApplyResources(this.lblDays, "lblDays");
            this.lblDays.Name = "lblDays";

            resources.ApplyResources(this.btnDeleteNow, "btnDeleteNow");
            this.btnDeleteNow.Name = "btnDeleteNow";
            this.btnDeleteNow.UseVisualStyleBackColor = true;
            this.btnDeleteNow.Click += new System.EventHandler(this.btnDeleteNow_Click);

            resources.ApplyResources(this.numericAlertsExipryDays, "numericAlertsExipryDays");
            this.numericAlertsExipryDays.Maximum = new decimal(new int[] { 365, 0, 0, 0 });
            this.numericAlertsExipryDays.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.numericAlertsExipryDays.Name = "numericAlertsExipryDays";
            this.numericAlertsExipryDays.Value = new decimal(new int[] { 7, 0, 0, 0 });
            this.numericAlertsExipryDays.ValueChanged += new System.EventHandler(this.numericAlertsExipryDays_ValueChanged);

            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.numericAlertsExipryDays);
            this.Controls.Add(this.btnDeleteNow);
            this.Controls.Add(this.lblDays);
            this.Controls.Add(this.lblDeleteAlerts);
            this.Controls.Add(this.groupBoxEnableAlerts);
            this.Name = "StatusTabPage";
            this.groupBoxEnableAlerts.ResumeLayout(false);
            this.groupBoxEnableAlerts.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericAlertsExipryDays)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
