/*
 * Shows one row for each alert model of a loadin whose server-side behaviour includes the email
 * notification action, and saves edited recipient lists back to the alerts manager. SetLoadin
 * stores the loadin and rebuilds the rows. Each recipient textbox carries an AssociatedAlertData
 * in its Tag, so the focus, change and validation handlers can reach its model and error label
 * through the sender. Empty boxes show gray placeholder text, which counts as no recipients and
 * does not mark the page dirty. OnApply writes only the boxes whose text differs from the stored
 * destinations, and it does each one under a lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using Microsoft.ManagementConsole;
using Obvilix.Console.SDK;
using Obvilix.Console.Common;

namespace Obvilix.Console.MMC
{
    public class LoadinAlertsTabPage : BaseTabPage
    {
        /// <summary>
        /// Null until SetLoadin is called; while it is null, RefreshData does nothing and the page
        /// stays empty.
        /// </summary>
        private Loadin m_loadin = null;

        /// <summary>
        /// Holds one recipient textbox per shown alert model, in row order; RefreshData clears and
        /// refills it, and ApplyChanges walks it.
        /// </summary>
        private List<TextBox> m_alertTextBoxes = new List<TextBox>();

        private System.ComponentModel.IContainer components = null;
        private Panel panel1;
        private TableLayoutPanel tblLayoutPanel;
        private Label lblSubtitle;

        /// <summary>
        /// Kept in each recipient textbox's Tag, tying the box to the error label under it and to
        /// the alert model it edits.
        /// </summary>
        private class AssociatedAlertData
        {
            public Label AssociatedErrorLabel { get; set; }
            public AlertModel AssociatedAlertModel { get; set; }

            public AssociatedAlertData(Label associatedErrorLabel, AlertModel associatedAlertModel)
            {
                this.AssociatedErrorLabel = associatedErrorLabel;
                this.AssociatedAlertModel = associatedAlertModel;
            }
        }

        private const string LABEL_ERROR_PREFIX = "lblError_";
        private const string LABEL_DESC_PREFIX = "lblAlert_";
        private const string TEXTBOX_PREFIX = "txtAlertEmail_";
        private const string PANEL_PREFIX = "panel_";

        private char[] m_emailSeparators = new char[] { ',', ';', ' ' };

        /// <summary>
        /// Placeholder text loaded from resources in the constructor; it is shown in gray in empty
        /// boxes and compared against to tell an untouched box from real input.
        /// </summary>
        private String m_DefaultEmailRecipientText { get; set; }

        public LoadinAlertsTabPage(ScopeNode serverNode,
                            LoadinConfiguration configuration)
            : base(serverNode, configuration)
        {
            InitializeComponent();
            m_DefaultEmailRecipientText = ConsoleResourceMgr.GetString("tag_lat_DefaultEmailRecipientText");
        }

        /// <summary>
        /// When any box fails, returns false and leaves Dirty set; boxes earlier in the list have
        /// already been written by then.
        /// </summary>
        public override bool OnApply()
        {
            if (Dirty)
            {
                if (!ApplyChanges())
                    return false;
            }

            Dirty = false;
            return true;
        }

        public override bool OnOk()
        {
            return OnApply();
        }

        /// <summary>
        /// Discards unsaved edits by rebuilding every row from the alerts manager.
        /// </summary>
        public override void OnCancel()
        {
            RefreshData();
        }

        /// <summary>
        /// Each model listed on the loadin is looked up again by id in the alerts manager. Only
        /// models whose behaviour contains the email notification action get a row.
        /// </summary>
        protected override void RefreshData()
        {
            if (null == m_loadin)
                return;

            this.tblLayoutPanel.Controls.Clear();
            this.m_alertTextBoxes.Clear();

            int rowIndex = 0;
            foreach (AlertModel model in m_loadin.AlertModels)
            {
                AlertModel realAlertModel = ServerNode.CoreService.AlertsManager.GetAlertModelById(model.AlertModelId);
                bool supportsEmail = realAlertModel.AlertBehaviour.ContainsAction(AlertBehaviour.EActionType.SendEmailNotification);
                if (supportsEmail)
                {
                    this.AddAlertModelToUI(rowIndex, realAlertModel);
                    rowIndex++;
                }
            }

            this.lblSubtitle.Text = string.Format(ConsoleResourceMgr.GetString("tag_lat_SubtitleOfTab"), m_loadin.ProductInfo.DisplayName);
            Dirty = false;
        }

        /// <summary>
        /// Stops at the first box that returns false, so boxes after it are not saved in that pass.
        /// </summary>
        private bool ApplyChanges()
        {
            foreach (TextBox txtAlertEmailRecipient in m_alertTextBoxes)
            {
                if (!UpdateAlertModelIfModified(txtAlertEmailRecipient))
                    return false;
            }

            return true;
        }

        private bool UpdateAlertModelIfModified(TextBox txtAlertEmailRecipient)
        {
            AssociatedAlertData associatedAlertData = txtAlertEmailRecipient.Tag as AssociatedAlertData;
            if (null == associatedAlertData)
                return false;

            AlertModel alertModel = associatedAlertData.AssociatedAlertModel;
            if (null == alertModel)
                return false;

            IList<string> destinations = null;
            alertModel.AlertBehaviour.TryGetDestinations(AlertBehaviour.EActionType.SendEmailNotification, out destinations);
            
            String oldDestinations = string.Empty;

            if (null != destinations && destinations.Count > 0)
            {
                oldDestinations = string.Join(";", destinations.Where(item => !string.IsNullOrEmpty(item.Trim())).ToArray());
            }

            // Placeholder text counts as no recipients, so the box is blanked for the comparison
            // and restored at the end. Blanking fires TextChanged and marks the page dirty;
            // OnApply clears Dirty afterwards.
            bool isDefaultText = txtAlertEmailRecipient.Text.Equals(m_DefaultEmailRecipientText, StringComparison.InvariantCultureIgnoreCase);
            if (isDefaultText)
            {
                txtAlertEmailRecipient.Text = string.Empty;
            }

            if (!txtAlertEmailRecipient.Text.Equals(oldDestinations, StringComparison.OrdinalIgnoreCase))
            {
                // Invalid input puts the reason in the row's error label and returns false before
                // anything is sent.
                if (!ValidateTextBox(txtAlertEmailRecipient))
                    return false;

                // Works on a copy of the behaviour: the email action is re-added with a
                // single-space destination, then once per parsed address. The blank filter below
                // drops the space entry, so an emptied box sends an empty string.
                AlertBehaviour newAlertBehaviour = new AlertBehaviour(alertModel.AlertBehaviour);
                newAlertBehaviour.RemoveAction(AlertBehaviour.EActionType.SendEmailNotification);
                newAlertBehaviour.AddAction(AlertBehaviour.EActionType.SendEmailNotification, " ");

                foreach (string addr in txtAlertEmailRecipient.Text.Split(m_emailSeparators, StringSplitOptions.RemoveEmptyEntries))
                {
                    newAlertBehaviour.AddAction(AlertBehaviour.EActionType.SendEmailNotification, addr);
                }

                alertModel.AlertBehaviour = newAlertBehaviour;
                IList<string> newDestinations = null;
                alertModel.AlertBehaviour.TryGetDestinations(AlertBehaviour.EActionType.SendEmailNotification, out newDestinations);

                String newDestinationsString = string.Empty;
                if (null != newDestinations && newDestinations.Count > 0)
                {
                    newDestinationsString = string.Join(";", newDestinations.Where(item => !string.IsNullOrEmpty(item.Trim())).ToArray());
                }

                List<AlertModelId> alertModelIds = new List<AlertModelId>();
                alertModelIds.Add(alertModel.AlertModelId);
                LockId lockIdTemp = ServerNode.CoreService.AlertsManager.Lock(alertModelIds);

                ServerNode.CoreService.AlertsManager.UpdateAlertModelDestinations(
                    lockIdTemp,
                    alertModel,
                    AlertBehaviour.EActionType.SendEmailNotification,
                    newDestinationsString
                );

                ServerNode.CoreService.AlertsManager.Unlock(lockIdTemp, alertModelIds);
            }

            if (isDefaultText)
            {
                txtAlertEmailRecipient.Text = m_DefaultEmailRecipientText;
            }

            return true;
        }

        /// <summary>
        /// Builds one three-row group: a description label (the long description, else the short
        /// name), a recipient textbox filled from the current email destinations, and an empty red
        /// error label. The group is then added to the outer table.
        /// </summary>
        private void AddAlertModelToUI(int rowIndex, AlertModel model)
        {
            TableLayoutPanel panel = new TableLayoutPanel();
            panel.Dock = DockStyle.Top;
            panel.AutoSize = true;
            panel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            panel.Name = PANEL_PREFIX + model.AlertModelId;
            panel.Margin = new Padding(panel.Margin.Left, panel.Margin.Top, panel.Margin.Right, 15);

            Label lblAlertDescription = new Label();
            lblAlertDescription.Name = LABEL_DESC_PREFIX + model.AlertModelId;
            lblAlertDescription.AutoSize = true;
            lblAlertDescription.Dock = DockStyle.Top;
            string alertModelText = model.LongDescription;
            if (string.IsNullOrEmpty(alertModelText))
                alertModelText = model.ShortName;

            lblAlertDescription.Text = alertModelText;
            panel.Controls.Add(lblAlertDescription);
            panel.SetRow(lblAlertDescription, 0);

            TextBox txtAlertEmailRecipient = new TextBox();
            txtAlertEmailRecipient.Name = TEXTBOX_PREFIX + model.AlertModelId;
            txtAlertEmailRecipient.Dock = DockStyle.Top;
            
            IList<string> destinations = null;
            model.AlertBehaviour.TryGetDestinations(AlertBehaviour.EActionType.SendEmailNotification, out destinations);

            string str = string.Empty;
            if (null != destinations && destinations.Count > 0)
            {
                str = string.Join(";", destinations.Where(item => !string.IsNullOrEmpty(item.Trim())).ToArray());
            }
            // The text is set before the handlers are attached, so loading the existing recipients
            // does not fire TextChanged and mark the page dirty.
            txtAlertEmailRecipient.Text = str;
            txtAlertEmailRecipient.TextChanged += txtAlertEmailRecipient_TextChanged;
            txtAlertEmailRecipient.GotFocus += txtAlertEmailRecipient_GotFocus;
            txtAlertEmailRecipient.LostFocus += txtAlertEmailRecipient_LostFocus;
            // Tag is not set yet, so SetDefaultText only swaps in the placeholder here;
            // TextChanged ignores that text.
            SetDefaultText(txtAlertEmailRecipient);

            panel.Controls.Add(txtAlertEmailRecipient);
            panel.SetRow(txtAlertEmailRecipient, 1);

            m_alertTextBoxes.Add(txtAlertEmailRecipient);

            Label lblError = new Label();
            lblError.Name = LABEL_ERROR_PREFIX + model.AlertModelId;
            lblError.AutoSize = true;
            lblError.Dock = DockStyle.Top;
            lblError.Text = string.Empty;
            lblError.ForeColor = System.Drawing.Color.Red;
            panel.Controls.Add(lblError);
            panel.SetRow(lblError, 2);

            AssociatedAlertData associatedAlertData = new AssociatedAlertData(lblError, model);
            txtAlertEmailRecipient.Tag = associatedAlertData;

            tblLayoutPanel.Controls.Add(panel);
            tblLayoutPanel.SetRow(panel, 2);
        }

        /// <summary>
        /// Whitespace-only text counts as empty and is replaced with the gray placeholder; the
        /// row's error label is cleared whenever the box has its Tag.
        /// </summary>
        private void SetDefaultText(TextBox textBox)
        {
            if (null == textBox)
                return;

            if (0 == textBox.Text.Trim().Length)
            {
                textBox.Text = m_DefaultEmailRecipientText;
                textBox.ForeColor = System.Drawing.Color.Gray;
            }

            AssociatedAlertData associatedAlertData = textBox.Tag as AssociatedAlertData;
            if (null == associatedAlertData)
                return;

            associatedAlertData.AssociatedErrorLabel.Text = string.Empty;
        }

        /// <summary>
        /// Clears the placeholder and restores black text so the user types into an empty box; this
        /// placeholder check is case-sensitive.
        /// </summary>
        private void txtAlertEmailRecipient_GotFocus(object sender, EventArgs e)
        {
            TextBox txtBoxModified = sender as TextBox;
            if (null == txtBoxModified)
                return;

            if (txtBoxModified.Text.Equals(m_DefaultEmailRecipientText))
            {
                txtBoxModified.Text = string.Empty;
                txtBoxModified.ForeColor = System.Drawing.Color.Black;
            }
        }

        /// <summary>
        /// When the box loses focus, blank input reverts to the placeholder and anything else is
        /// validated at once, so the error shows before Apply.
        /// </summary>
        private void txtAlertEmailRecipient_LostFocus(object sender, EventArgs e)
        {
            TextBox txtBoxModified = sender as TextBox;
            if (null == txtBoxModified)
                return;

            if (string.IsNullOrEmpty(txtBoxModified.Text.Trim()))
            {
                SetDefaultText(txtBoxModified);
            }

            else
            {
                ValidateTextBox(txtBoxModified);
            }
        }

        private bool ValidateTextBox(TextBox txtBoxModified)
        {
            bool result = true;
            string[] arrEmailRecipients;
            arrEmailRecipients = txtBoxModified.Text.Split(m_emailSeparators, StringSplitOptions.RemoveEmptyEntries);

            AssociatedAlertData associatedAlertData = txtBoxModified.Tag as AssociatedAlertData;
            if (null == associatedAlertData)
                return true;

            associatedAlertData.AssociatedErrorLabel.Text = string.Empty;

            foreach (string email in arrEmailRecipients)
            {
                string failureReason = string.Empty;
                if (!ValidateEmail(email, out failureReason))
                {
                    result = false;
                    if (null != associatedAlertData.AssociatedAlertModel)
                    {
                        associatedAlertData.AssociatedErrorLabel.Text = failureReason;
                        break;
                    }
                    else
                    {
                        ServerNode.SnapIn.ShowMessageBox(failureReason, m_loadin.ProductInfo.DisplayName, MessageBoxButtons.OK, MessageBoxIcon.Stop);
                    }
                    break;
                }
            }

            return result;
        }

        private void txtAlertEmailRecipient_TextChanged(object sender, EventArgs e)
        {
            TextBox txtBoxModified = sender as TextBox;
            if (null == txtBoxModified)
                return;

            if (m_DefaultEmailRecipientText.Equals(txtBoxModified.Text, StringComparison.InvariantCultureIgnoreCase))
            {
                return;
            }

            Dirty = true;
        }

        internal void SetLoadin(Loadin loadin)
        {
            m_loadin = loadin;
            RefreshData();
        }

        private bool ValidateEmail(string email, out string failureReason)
        {
            bool result = true;
            failureReason = string.Empty;

            if (string.IsNullOrEmpty(email))
                return true;

            Regex emailRegex = new Regex("^([0-9a-zA-Z]([-.\\w]*[0-9a-zA-Z])*@([0-9a-zA-Z][-\\w]*[0-9a-zA-Z]\\.)+[a-zA-Z]{2,9})$");

            if (!emailRegex.IsMatch(email))
            {
                result = false;
                failureReason = ConsoleResourceMgr.GetString("tag_lat_InvalidEmailAddress");
            }

            return result;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the scrolling host panel holding the subtitle and the one-column outer table
        /// that AddAlertModelToUI fills at run time.
        /// </summary>
        private void InitializeComponent()
        {
            this.panel1 = new Panel();
            this.lblSubtitle = new Label();
            this.tblLayoutPanel = new TableLayoutPanel();
            this.panel1.SuspendLayout();
            this.SuspendLayout();

            this.panel1.AutoScroll = true;
            this.panel1.Controls.Add(this.lblSubtitle);
            this.panel1.Controls.Add(this.tblLayoutPanel);
            this.panel1.Dock = DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Margin = new Padding(3, 20, 3, 3);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(490, 220);
            this.panel1.TabIndex = 1;

            this.lblSubtitle.AutoSize = true;
            this.lblSubtitle.Location = new System.Drawing.Point(10, 9);
            this.lblSubtitle.Name = "lblSubtitle";
            this.lblSubtitle.Size = new System.Drawing.Size(0, 13);
            this.lblSubtitle.TabIndex = 3;

            this.tblLayoutPanel.AutoSize = true;
            this.tblLayoutPanel.ColumnCount = 1;
            this.tblLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            this.tblLayoutPanel.Location = new System.Drawing.Point(0, 27);
            this.tblLayoutPanel.Margin = new Padding(3, 20, 3, 20);
            this.tblLayoutPanel.Name = "tblLayoutPanel";
            this.tblLayoutPanel.Padding = new Padding(5);
            this.tblLayoutPanel.RowCount = 2;
            this.tblLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            this.tblLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            this.tblLayoutPanel.Size = new System.Drawing.Size(490, 41);
            this.tblLayoutPanel.TabIndex = 2;

            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.panel1);
            this.Name = "LoadinAlertsTabPage";
            this.Size = new System.Drawing.Size(490, 220);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
