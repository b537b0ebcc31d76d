/*
 * Edits the event and task history retention days, the addressing mode and the allowed server
 * actions, all held in the owner page's shared CoreConfiguration. RefreshData copies that
 * configuration into the controls and clears the page's Dirty flag. The change handlers set Dirty
 * again as the user edits. CanApplyChanges writes the values back, and a test pass can run before
 * the writing pass. The connect-by-name radio is the one control that writes into Configuration
 * straight away, so RefreshData keeps a snapshot of it that a cancel restores.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Microsoft.ManagementConsole;

namespace Obvilix.Console.MMC
{
    public partial class ServerPropertiesControl : UserControl
    {
        private enum PwSaveDataErr { IsOK, IsErr };
        private Tracing m_tracer;
        private string m_sign;
        /// <summary>
        /// Set by the task-days handlers. Task history days are written back only while this is
        /// true.
        /// </summary>
        private bool m_bTaskHistoryExpiryModified;

        /// <summary>
        /// The object read and written is the owner page's, so writes here are what
        /// ServerProperties later hands to the core service.
        /// </summary>
        private CoreConfiguration Configuration
        {
            get
            {
                return m_OwnerPropertyPage.Configuration;
            }
        }

        private ServerProperties m_OwnerPropertyPage;
        /// <summary>
        /// Connect-by-name state at the last non-cancel load or at the last apply. A cancel
        /// restores this value.
        /// </summary>
        private bool m_ConnectByNameOrigButtonState;
        /// <summary>
        /// No control on this page shows this bit. RefreshData keeps it so that
        /// SetAllowedServerActions can put it back after choosing the flags from the radios.
        /// </summary>
        private bool DisplayWarningForServerActions { get; set; }

        public ServerPropertiesControl(ServerProperties ownerPropertyPage)
        {
            this.m_tracer = new Tracing("CoreConsole", "MMC3Snapin");
            this.m_sign = "+-*/";
            // Runs before the range settings below so they replace the designer's values. The
            // designer default of 100 days fits both ranges.
            InitializeComponent();
            this.m_OwnerPropertyPage = ownerPropertyPage;
            this.m_bTaskHistoryExpiryModified = false;
            this.numericUpDown_DeleteEventsOlderThanDays.Minimum = 1;
            // RefreshData assigns stored values to Value, and NumericUpDown throws
            // ArgumentOutOfRangeException for values outside these bounds.
            this.numericUpDown_DeleteEventsOlderThanDays.Maximum = 365;
            this.numericUpDown_DeleteTasksOlderThanDays.Minimum = 1;
            this.numericUpDown_DeleteTasksOlderThanDays.Maximum = 180;
            // With the action-behaviour group hidden, the remaining three boxes move up into fixed
            // positions 56 to 58 pixels apart.
            if (!(ConsoleConstants.EnableActiveTime))
            {
                this.groupBox_ActionBehaviour.Visible = false;

                // Relocate the DataStore, TaskHistory and AddressingMode group boxes
                groupBox_DataStore.Location = new System.Drawing.Point(23, 68);
                groupBox_DataStore.Size = new System.Drawing.Size(397, 52);

                groupBox_TaskHistory.Location = new System.Drawing.Point(23, 124);
                groupBox_TaskHistory.Size = new System.Drawing.Size(397, 52);

                groupBox_AddressingMode.Location = new System.Drawing.Point(23, 182);
                groupBox_AddressingMode.Size = new System.Drawing.Size(397, 52);
            }
        }

        /// <summary>
        /// Loads every control from Configuration. bOnCancel chooses between saving the addressing
        /// snapshot and restoring Configuration from it.
        /// </summary>
        internal void RefreshData(bool bOnCancel)
        {
            this.numericUpDown_DeleteEventsOlderThanDays.Value = Configuration.LogEventsHistoryExpiryDays;
            this.numericUpDown_DeleteTasksOlderThanDays.Value = Configuration.TaskHistoryExpiryDays;
            this.radioButton_ConnectByName.Checked = (Configuration.AddressingMode == EAddressMode.HostName);
            this.radioButton_ConnectByIP.Checked = (Configuration.AddressingMode == EAddressMode.IPv4);
            this.DisplayWarningForServerActions = (Configuration.AllowedServerActions & ServerActionsFlags.DisplayWarning) == ServerActionsFlags.DisplayWarning;

            // The warning bit is masked off so the rest can be compared with the three radio
            // combinations. Example: Shutdown|Sleep|DisplayWarning becomes Shutdown|Sleep, which
            // checks AllExceptReboot and keeps the warning flag true.
            ServerActionsFlags selectedFlags = Configuration.AllowedServerActions & ~ServerActionsFlags.DisplayWarning;
            this.radioButton_None.Checked = (selectedFlags == ServerActionsFlags.None);
            this.radioButton_AllExceptReboot.Checked = (selectedFlags == (ServerActionsFlags.Shutdown | ServerActionsFlags.Sleep));
            this.radioButton_All.Checked = (selectedFlags == (ServerActionsFlags.Shutdown | ServerActionsFlags.Sleep | ServerActionsFlags.Reboot));

            if (!bOnCancel)
            {
                // save to restore the radios later
                m_ConnectByNameOrigButtonState = this.radioButton_ConnectByName.Checked;
            }
            else
            {
                // Needed because radioButton_ConnectByName_CheckedChanged has already written each
                // toggle into Configuration, and Cancel must undo that.
                Configuration.AddressingMode = m_ConnectByNameOrigButtonState ? EAddressMode.HostName
                                                                              : EAddressMode.IPv4;
            }

            // Setting the controls above raises their change handlers, and those mark the page
            // dirty, so the flag is cleared last.
            m_OwnerPropertyPage.Dirty = false;
        }

        /// <summary>
        /// With bTestOnly true this only checks that the event-days value can be read. With false
        /// it also writes every field into Configuration. It returns false only when that read
        /// throws, and then nothing is written.
        /// </summary>
        internal bool CanApplyChanges(bool bTestOnly)
        {
            bool bRet = true;
            int nLogEventsAutoDeleteOlderThanDays = 0;

            try
            {
                nLogEventsAutoDeleteOlderThanDays = (int)this.numericUpDown_DeleteEventsOlderThanDays.Value;
            }
            catch
            {
                bRet = false;
            }

            if (bRet && !bTestOnly)
            {
                Configuration.AddressingMode = radioButton_ConnectByName.Checked ? EAddressMode.HostName : EAddressMode.IPv4;
                Configuration.LogEventsHistoryExpiryDays = nLogEventsAutoDeleteOlderThanDays;

                // Updates the snapshot so a later Cancel restores the mode just applied, not the
                // one loaded earlier.
                this.m_ConnectByNameOrigButtonState = this.radioButton_ConnectByName.Checked;

                // Task days are written only after the user has touched that control, so otherwise
                // the stored value stays as it was.
                if (m_bTaskHistoryExpiryModified)
                {
                    Configuration.TaskHistoryExpiryDays = (int)this.numericUpDown_DeleteTasksOlderThanDays.Value;
                }

                SetAllowedServerActions();

                m_OwnerPropertyPage.Dirty = false;
            }

            return bRet;
        }

        /// <summary>
        /// Maps the checked radio to a flag set, then ORs the warning bit back in. Example: All
        /// checked with the warning on gives Shutdown|Sleep|Reboot|DisplayWarning. With no radio
        /// checked, the stored flags are left unchanged apart from the warning bit.
        /// </summary>
        private void SetAllowedServerActions()
        {
            if (radioButton_None.Checked)
            {
                Configuration.AllowedServerActions = ServerActionsFlags.None;
            }
            if (radioButton_AllExceptReboot.Checked)
            {
                Configuration.AllowedServerActions = ServerActionsFlags.Shutdown | ServerActionsFlags.Sleep;
            }
            if (radioButton_All.Checked)
            {
                Configuration.AllowedServerActions = ServerActionsFlags.Shutdown | ServerActionsFlags.Sleep | ServerActionsFlags.Reboot;
            }
            if (DisplayWarningForServerActions)
            {
                Configuration.AllowedServerActions |= ServerActionsFlags.DisplayWarning;
            }
        }

        private PwSaveDataErr ValidateUserInput(string ctrlText, string type, int minVal, int maxVal)
        {
            PwSaveDataErr bSuccess;

            bSuccess = ValidateUserInput(ctrlText, type);

            if (bSuccess == PwSaveDataErr.IsOK)
            {
                double val = Double.Parse(ctrlText);

                if (val < minVal)
                {
                    MessageBox.Show(string.Format(ConsoleResourceMgr.GetString("tag_cpc_MinimalValueIs"), minVal)
                                    , ConsoleResourceMgr.GetString("tag_ErrorMsgBoxTitle")
                                    , MessageBoxButtons.OK
                                    , MessageBoxIcon.Hand);

                    bSuccess = PwSaveDataErr.IsErr;
                }
                else if (val > maxVal)
                {
                    MessageBox.Show(string.Format(ConsoleResourceMgr.GetString("tag_cpc_MaximalValueIs"), maxVal)
                                    , ConsoleResourceMgr.GetString("tag_ErrorMsgBoxTitle")
                                    , MessageBoxButtons.OK
                                    , MessageBoxIcon.Hand);

                    bSuccess = PwSaveDataErr.IsErr;
                }
            }

            return bSuccess;
        }

        private PwSaveDataErr ValidateUserInput(string ctrlText, string type)
        {
            try
            {
                if (ctrlText.IndexOfAny(this.m_sign.ToCharArray()) != -1)
                {
                    throw new Exception();
                }

                switch (type)
                {
                    case "I":
                        decimal digit1 = Convert.ToInt16(ctrlText);
                        break;
                    case "D":
                        decimal digit2 = Convert.ToDecimal(ctrlText);
                        break;
                    default:
                        decimal digit3 = Convert.ToInt16(ctrlText);
                        break;
                }
            }
            catch
            {
                MessageBox.Show(ConsoleResourceMgr.GetString("tag_cpc_WrongFomat")
                                , ConsoleResourceMgr.GetString("tag_ErrorMsgBoxTitle")
                                , MessageBoxButtons.OK
                                , MessageBoxIcon.Hand);
                return ServerPropertiesControl.PwSaveDataErr.IsErr;
            }

            return ServerPropertiesControl.PwSaveDataErr.IsOK;
        }

        private void numericUpDown_DeleteEventsOlderThanDays_ValueChanged(object sender, EventArgs e)
        {
            m_OwnerPropertyPage.Dirty = true;
        }

        private void numericUpDown_DeleteEventsOlderThanDays_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Typing changes the text before the control parses it into Value, so a key press
            // already counts as an edit.
            m_OwnerPropertyPage.Dirty = true;
        }

        private void numericUpDown_DeleteTasksOlderThanDays_ValueChanged(object sender, EventArgs e)
        {
            m_OwnerPropertyPage.Dirty = true;
            m_bTaskHistoryExpiryModified = true;
        }

        private void numericUpDown_DeleteTasksOlderThanDays_KeyPress(object sender, KeyPressEventArgs e)
        {
            m_OwnerPropertyPage.Dirty = true;
            m_bTaskHistoryExpiryModified = true;
        }

        private void numericUpDown_DeleteTasksOlderThanDays_Validating(object sender, CancelEventArgs e)
        {
            // An emptied box is reset to Minimum, which is 1 day, so that Value and the displayed
            // text match before any apply.
            if (this.numericUpDown_DeleteTasksOlderThanDays.Text == string.Empty)
            {
                this.numericUpDown_DeleteTasksOlderThanDays.Value = this.numericUpDown_DeleteTasksOlderThanDays.Minimum;
                this.numericUpDown_DeleteTasksOlderThanDays.Text = this.numericUpDown_DeleteTasksOlderThanDays.Minimum.ToString();
            }
        }

        private void numericUpDown_DeleteEventsOlderThanDays_Validating(object sender, CancelEventArgs e)
        {
            if (this.numericUpDown_DeleteEventsOlderThanDays.Text == string.Empty)
            {
                this.numericUpDown_DeleteEventsOlderThanDays.Value = this.numericUpDown_DeleteEventsOlderThanDays.Minimum;
                this.numericUpDown_DeleteEventsOlderThanDays.Text = this.numericUpDown_DeleteEventsOlderThanDays.Minimum.ToString();
            }
        }

        /// <summary>
        /// Writes into Configuration at once, unlike the other fields. Selecting the IP radio
        /// unchecks this one, which also raises this handler and gives IPv4.
        /// </summary>
        private void radioButton_ConnectByName_CheckedChanged(object sender, EventArgs e)
        {
            m_OwnerPropertyPage.Dirty = true;
            Configuration.AddressingMode = radioButton_ConnectByName.Checked ? EAddressMode.HostName : EAddressMode.IPv4;
        }

        private void checkbox_promptForActiveTime_CheckedChanged(object sender, EventArgs e)
        {
            m_OwnerPropertyPage.Dirty = true;
        }

        private void numericUpDown_ActiveTime_ValueChanged(object sender, EventArgs e)
        {
            m_OwnerPropertyPage.Dirty = true;
        }

        private void ConfigActionBehaviour_BtnClick(object sender, EventArgs e)
        {
            var coreServer = m_OwnerPropertyPage.ServerNode.CoreService;
            // The dialog is shown through the owner page's snap-in and disposed when the call
            // returns. It does not touch this page's Dirty flag.
            using (var config = new ConfigureActionBehaviour(m_OwnerPropertyPage.ConsoleSnapin, coreServer))
            {
                m_OwnerPropertyPage.ConsoleSnapin.ShowDialog(config);
            }
        }

        private void radioButton_None_CheckedChanged(object sender, EventArgs e)
        {
            // The radios only mark the page dirty here. The flags are written by
            // SetAllowedServerActions during apply.
            m_OwnerPropertyPage.Dirty = true;
        }

        private void radioButton_AllExceptReboot_CheckedChanged(object sender, EventArgs e)
        {
            m_OwnerPropertyPage.Dirty = true;
        }

        private void radioButton_All_CheckedChanged(object sender, EventArgs e)
        {
            m_OwnerPropertyPage.Dirty = true;
        }
    }
}
