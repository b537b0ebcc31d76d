namespace Obvilix.Console.MMC
{
    partial class ServerPropertiesControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Component Designer generated code

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ServerPropertiesControl));
            label_AutoDeleteTasksOlderThan = new System.Windows.Forms.Label();
            numericUpDown_DeleteEventsOlderThanDays = new System.Windows.Forms.NumericUpDown();
            numericUpDown_DeleteTasksOlderThanDays = new System.Windows.Forms.NumericUpDown();
            groupBox_AddressingMode = new System.Windows.Forms.GroupBox();
            radioButton_ConnectByIP = new System.Windows.Forms.RadioButton();
            radioButton_ConnectByName = new System.Windows.Forms.RadioButton();
            label_Days = new System.Windows.Forms.Label();
            label_DeleteOldEvents = new System.Windows.Forms.Label();
            groupBox_ActionBehaviour = new System.Windows.Forms.GroupBox();
            button_ConfigureActionBehaviour = new System.Windows.Forms.Button();
            groupBox_DataStore = new System.Windows.Forms.GroupBox();
            label_Days2 = new System.Windows.Forms.Label();
            groupBox_TaskHistory = new System.Windows.Forms.GroupBox();
            groupBox_ActionsAllowedToRunonCoreServer = new System.Windows.Forms.GroupBox();
            radioButton_All = new System.Windows.Forms.RadioButton();
            radioButton_AllExceptReboot = new System.Windows.Forms.RadioButton();
            radioButton_None = new System.Windows.Forms.RadioButton();
            ((System.ComponentModel.ISupportInitialize)numericUpDown_DeleteEventsOlderThanDays).BeginInit();
            ((System.ComponentModel.ISupportInitialize)numericUpDown_DeleteTasksOlderThanDays).BeginInit();
            groupBox_AddressingMode.SuspendLayout();
            groupBox_ActionBehaviour.SuspendLayout();
            groupBox_DataStore.SuspendLayout();
            groupBox_TaskHistory.SuspendLayout();
            groupBox_ActionsAllowedToRunonCoreServer.SuspendLayout();
            SuspendLayout();
            // 
            // label_AutoDeleteTasksOlderThan
            // 
            resources.ApplyResources(label_AutoDeleteTasksOlderThan, "label_AutoDeleteTasksOlderThan");
            label_AutoDeleteTasksOlderThan.Name = "label_AutoDeleteTasksOlderThan";
            // 
            // numericUpDown_DeleteEventsOlderThanDays
            // 
            resources.ApplyResources(numericUpDown_DeleteEventsOlderThanDays, "numericUpDown_DeleteEventsOlderThanDays");
            numericUpDown_DeleteEventsOlderThanDays.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            numericUpDown_DeleteEventsOlderThanDays.Name = "numericUpDown_DeleteEventsOlderThanDays";
            numericUpDown_DeleteEventsOlderThanDays.Value = new decimal(new int[] { 100, 0, 0, 0 });
            numericUpDown_DeleteEventsOlderThanDays.ValueChanged += numericUpDown_DeleteEventsOlderThanDays_ValueChanged;
            numericUpDown_DeleteEventsOlderThanDays.KeyPress += numericUpDown_DeleteEventsOlderThanDays_KeyPress;
            numericUpDown_DeleteEventsOlderThanDays.Validating += numericUpDown_DeleteEventsOlderThanDays_Validating;
            // 
            // numericUpDown_DeleteTasksOlderThanDays
            // 
            resources.ApplyResources(numericUpDown_DeleteTasksOlderThanDays, "numericUpDown_DeleteTasksOlderThanDays");
            numericUpDown_DeleteTasksOlderThanDays.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            numericUpDown_DeleteTasksOlderThanDays.Name = "numericUpDown_DeleteTasksOlderThanDays";
            numericUpDown_DeleteTasksOlderThanDays.Value = new decimal(new int[] { 100, 0, 0, 0 });
            numericUpDown_DeleteTasksOlderThanDays.ValueChanged += numericUpDown_DeleteTasksOlderThanDays_ValueChanged;
            numericUpDown_DeleteTasksOlderThanDays.KeyPress += numericUpDown_DeleteTasksOlderThanDays_KeyPress;
            numericUpDown_DeleteTasksOlderThanDays.Validating += numericUpDown_DeleteTasksOlderThanDays_Validating;
            // 
            // groupBox_AddressingMode
            // 
            resources.ApplyResources(groupBox_AddressingMode, "groupBox_AddressingMode");
            groupBox_AddressingMode.Controls.Add(radioButton_ConnectByIP);
            groupBox_AddressingMode.Controls.Add(radioButton_ConnectByName);
            groupBox_AddressingMode.Name = "groupBox_AddressingMode";
            groupBox_AddressingMode.TabStop = false;
            // 
            // radioButton_ConnectByIP
            // 
            resources.ApplyResources(radioButton_ConnectByIP, "radioButton_ConnectByIP");
            radioButton_ConnectByIP.Name = "radioButton_ConnectByIP";
            radioButton_ConnectByIP.UseVisualStyleBackColor = true;
            // 
            // radioButton_ConnectByName
            // 
            resources.ApplyResources(radioButton_ConnectByName, "radioButton_ConnectByName");
            radioButton_ConnectByName.Checked = true;
            radioButton_ConnectByName.Name = "radioButton_ConnectByName";
            radioButton_ConnectByName.TabStop = true;
            radioButton_ConnectByName.UseVisualStyleBackColor = true;
            radioButton_ConnectByName.CheckedChanged += radioButton_ConnectByName_CheckedChanged;
            // 
            // label_Days
            // 
            resources.ApplyResources(label_Days, "label_Days");
            label_Days.Name = "label_Days";
            // 
            // label_DeleteOldEvents
            // 
            resources.ApplyResources(label_DeleteOldEvents, "label_DeleteOldEvents");
            label_DeleteOldEvents.Name = "label_DeleteOldEvents";
            // 
            // groupBox_ActionBehaviour
            // 
            resources.ApplyResources(groupBox_ActionBehaviour, "groupBox_ActionBehaviour");
            groupBox_ActionBehaviour.Controls.Add(button_ConfigureActionBehaviour);
            groupBox_ActionBehaviour.Name = "groupBox_ActionBehaviour";
            groupBox_ActionBehaviour.TabStop = false;
            // 
            // button_ConfigureActionBehaviour
            // 
            resources.ApplyResources(button_ConfigureActionBehaviour, "button_ConfigureActionBehaviour");
            button_ConfigureActionBehaviour.Name = "button_ConfigureActionBehaviour";
            button_ConfigureActionBehaviour.UseVisualStyleBackColor = true;
            button_ConfigureActionBehaviour.Click += ConfigActionBehaviour_BtnClick;
            // 
            // groupBox_DataStore
            // 
            resources.ApplyResources(groupBox_DataStore, "groupBox_DataStore");
            groupBox_DataStore.Controls.Add(numericUpDown_DeleteEventsOlderThanDays);
            groupBox_DataStore.Controls.Add(label_Days);
            groupBox_DataStore.Controls.Add(label_DeleteOldEvents);
            groupBox_DataStore.Name = "groupBox_DataStore";
            groupBox_DataStore.TabStop = false;
            // 
            // label_Days2
            // 
            resources.ApplyResources(label_Days2, "label_Days2");
            label_Days2.Name = "label_Days2";
            // 
            // groupBox_TaskHistory
            // 
            resources.ApplyResources(groupBox_TaskHistory, "groupBox_TaskHistory");
            groupBox_TaskHistory.Controls.Add(numericUpDown_DeleteTasksOlderThanDays);
            groupBox_TaskHistory.Controls.Add(label_AutoDeleteTasksOlderThan);
            groupBox_TaskHistory.Controls.Add(label_Days2);
            groupBox_TaskHistory.Name = "groupBox_TaskHistory";
            groupBox_TaskHistory.TabStop = false;
            // 
            // groupBox_ActionsAllowedToRunonCoreServer
            // 
            resources.ApplyResources(groupBox_ActionsAllowedToRunonCoreServer, "groupBox_ActionsAllowedToRunonCoreServer");
            groupBox_ActionsAllowedToRunonCoreServer.Controls.Add(radioButton_All);
            groupBox_ActionsAllowedToRunonCoreServer.Controls.Add(radioButton_AllExceptReboot);
            groupBox_ActionsAllowedToRunonCoreServer.Controls.Add(radioButton_None);
            groupBox_ActionsAllowedToRunonCoreServer.Name = "groupBox_ActionsAllowedToRunonCoreServer";
            groupBox_ActionsAllowedToRunonCoreServer.TabStop = false;
            // 
            // radioButton_All
            // 
            resources.ApplyResources(radioButton_All, "radioButton_All");
            radioButton_All.Name = "radioButton_All";
            radioButton_All.UseVisualStyleBackColor = true;
            radioButton_All.CheckedChanged += radioButton_All_CheckedChanged;
            // 
            // radioButton_AllExceptReboot
            // 
            resources.ApplyResources(radioButton_AllExceptReboot, "radioButton_AllExceptReboot");
            radioButton_AllExceptReboot.Name = "radioButton_AllExceptReboot";
            radioButton_AllExceptReboot.UseVisualStyleBackColor = true;
            radioButton_AllExceptReboot.CheckedChanged += radioButton_AllExceptReboot_CheckedChanged;
            // 
            // radioButton_None
            // 
            resources.ApplyResources(radioButton_None, "radioButton_None");
            radioButton_None.Checked = true;
            radioButton_None.Name = "radioButton_None";
            radioButton_None.TabStop = true;
            radioButton_None.UseVisualStyleBackColor = true;
            radioButton_None.CheckedChanged += radioButton_None_CheckedChanged;
            // 
            // ServerPropertiesControl
            // 
            resources.ApplyResources(this, "$this");
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            Controls.Add(groupBox_ActionsAllowedToRunonCoreServer);
            Controls.Add(groupBox_AddressingMode);
            Controls.Add(groupBox_ActionBehaviour);
            Controls.Add(groupBox_DataStore);
            Controls.Add(groupBox_TaskHistory);
            Name = "ServerPropertiesControl";
            ((System.ComponentModel.ISupportInitialize)numericUpDown_DeleteEventsOlderThanDays).EndInit();
            ((System.ComponentModel.ISupportInitialize)numericUpDown_DeleteTasksOlderThanDays).EndInit();
            groupBox_AddressingMode.ResumeLayout(false);
            groupBox_AddressingMode.PerformLayout();
            groupBox_ActionBehaviour.ResumeLayout(false);
            groupBox_DataStore.ResumeLayout(false);
            groupBox_DataStore.PerformLayout();
            groupBox_TaskHistory.ResumeLayout(false);
            groupBox_TaskHistory.PerformLayout();
            groupBox_ActionsAllowedToRunonCoreServer.ResumeLayout(false);
            groupBox_ActionsAllowedToRunonCoreServer.PerformLayout();
            ResumeLayout(false);
        }

        #endregion
        private System.Windows.Forms.Label label_AutoDeleteTasksOlderThan;
        private System.Windows.Forms.NumericUpDown numericUpDown_DeleteEventsOlderThanDays;
        private System.Windows.Forms.NumericUpDown numericUpDown_DeleteTasksOlderThanDays;
        private System.Windows.Forms.GroupBox groupBox_AddressingMode;
        private System.Windows.Forms.RadioButton radioButton_ConnectByIP;
        private System.Windows.Forms.RadioButton radioButton_ConnectByName;
        private System.Windows.Forms.Label label_Days;
        private System.Windows.Forms.Label label_DeleteOldEvents;
        private System.Windows.Forms.GroupBox groupBox_ActionBehaviour;
        private System.Windows.Forms.Button button_ConfigureActionBehaviour;
        private System.Windows.Forms.GroupBox groupBox_DataStore;
        private System.Windows.Forms.Label label_Days2;
        private System.Windows.Forms.GroupBox groupBox_TaskHistory;
        private System.Windows.Forms.GroupBox groupBox_ActionsAllowedToRunonCoreServer;
        private System.Windows.Forms.RadioButton radioButton_All;
        private System.Windows.Forms.RadioButton radioButton_AllExceptReboot;
        private System.Windows.Forms.RadioButton radioButton_None;
    }
}
