/*
 * A modal Windows Forms dialog that lets the user edit one action's behaviour settings on a
 * private copy, which the caller reads back through Behaviour after the dialog closes. The
 * constructor copies the behaviour, loads it into the controls through InitializeFromBehaviour,
 * and rearranges the layout when the dialog is shown just before execution. The radio buttons set
 * the upper limit of the time spinner. Clicking OK writes the controls back into the copy.
 * FormClosing then compares the new active time with MaxActiveTime and may keep the dialog open.
 */
namespace Obvilix.Server.TaskProcessor
{
	using System;
	using System.Windows.Forms;
	using System.Drawing;
	using System.ComponentModel;

	using Obvilix.Console.SDK;
	using Obvilix.Console.Common;

	/// <summary>
	/// This dialog allows the user to specify the behaviour of a task
	/// </summary>
	public class EditActionBehaviour : CoreForm
	{
		/// <summary>
		/// Source of the display name shown in the dialog and of the DefaultBehaviour used by
		/// Restore Defaults.
		/// </summary>
		private ActionInfo m_info;
		/// <summary>
		/// The copy that every edit is written into; the behaviour object passed to the constructor
		/// is not modified.
		/// </summary>
		private ActionBehaviour m_behaviour;
		/// <summary>
		/// Threshold for the long-active-time warning in FormClosing; the three-argument
		/// constructor passes TimeSpan.MaxValue, so that warning can never fire there.
		/// </summary>
		private TimeSpan m_maxActiveTime;
		/// <summary>
		/// Used only to show the warning box; when it is null, an OK close is never blocked.
		/// </summary>
		private Obvilix.Console.SDK.ICoreConsole m_ownerConsole;

        /// <summary>
        /// Time category of an action's active time
        /// </summary>
        public enum EActiveTimeForAction
        {
            /// <summary>
            /// Unit chosen for displaying an active time; GetActiveTimeCategory returns only the
            /// first three values.
            /// </summary>
            ActiveTime_Minutes,
            ActiveTime_Hours,
            ActiveTime_Days,
			ActiveTime_NotAvailable,
        };
		/// <summary>
		/// This is the ActionInfo for the Action that the user wishes to
		/// set the behaviour.
		/// </summary>
		private ActionInfo ActionInfo
		{
			get { return m_info; }
			set { m_info = value; }
		}

		/// <summary>
		/// This is the maximum time that the action can be active for (used for conditions).
		/// </summary>
		private TimeSpan MaxActiveTime
		{
			get
			{
				return m_maxActiveTime;
			}
		}

		/// <summary>
		/// This is the Behaviour to allow the user to set.
		/// </summary>
		public ActionBehaviour Behaviour
		{
			get { return m_behaviour; }
			private set { m_behaviour = value; }
		}

		/// <summary>
		/// The flag selects between the edit-configuration layout (Always Prompt box) and the
		/// pre-execution layout (Do Not Show Again box).
		/// </summary>
		public EditActionBehaviour(ICoreConsole console, ActionInfo info, ActionBehaviour behaviour, bool displayedFromEditConfigurationDialog, TimeSpan maxActiveTime)
		{
			// Must run first, because every statement below touches designer-created controls.
			InitializeComponent();

			m_ownerConsole = console;
			ActionInfo = info;
			// Copy the behaviour to avoid messing with the original
			Behaviour = new ActionBehaviour(behaviour);
			m_maxActiveTime = maxActiveTime;

			m_ActionNameTextBox.Text = info.DisplayName;

			// Set before InitializeFromBehaviour assigns Value, which must lie between Minimum and
			// Maximum; checking a radio button there fires RadioButton_CheckedChanged, raising
			// Maximum first.
			m_TimeNumericUpDown.Minimum = 1;

			InitializeFromBehaviour();

            // The notes text is formatted only when it carries a placeholder, which is filled with
            // the action's display name.
            if (label_Notes.Text.Contains("{0}"))
            {
                label_Notes.Text = string.Format(label_Notes.Text, m_ActionNameTextBox.Text);
            }

			// If this was brought up from the Edit Configuration dialog, then we have to give
			// users the ability to check/uncheck the Always Prompt option.
			// Else, if this was brought up right before execution, give users the ability to stop
			// from being shown in the future
			if (displayedFromEditConfigurationDialog == false)
			{
				m_AlwaysPromptCheckBox.Visible = false;
				checkBox_DoNotShowAgain.Visible = true;
				checkBox_DoNotShowAgain.Checked = false;
				// The choice can only be changed when the behaviour allows its prompt flag to be
				// edited.
				checkBox_DoNotShowAgain.Enabled = this.Behaviour.IsAlwaysPromptEditable;

				// Need to move these controls up (Since the Behaviour Changed message will appear too)
				int nXDif = m_AlwaysPromptCheckBox.Location.X - m_ActiveCheckBox.Location.X;
				int nYDif = m_AlwaysPromptCheckBox.Location.Y - m_ActiveCheckBox.Location.Y;
				
				this.label4.Location = new Point(this.label4.Location.X + nXDif, this.label4.Location.Y + nYDif);
				m_ActiveCheckBox.Location = new Point(m_ActiveCheckBox.Location.X + nXDif, m_ActiveCheckBox.Location.Y + nYDif);
				m_TimeNumericUpDown.Location = new Point(m_TimeNumericUpDown.Location.X + nXDif, m_TimeNumericUpDown.Location.Y + nYDif);
				m_MinutesRadioButton.Location = new Point(m_MinutesRadioButton.Location.X + nXDif, m_MinutesRadioButton.Location.Y + nYDif);
				m_HoursRadioButton.Location = new Point(m_HoursRadioButton.Location.X + nXDif, m_HoursRadioButton.Location.Y + nYDif);
				m_DaysRadioButton.Location = new Point(m_DaysRadioButton.Location.X + nXDif, m_DaysRadioButton.Location.Y + nYDif);
				m_AutoWolCheckBox.Location = new Point(m_AutoWolCheckBox.Location.X + nXDif, m_AutoWolCheckBox.Location.Y + nYDif);
				m_NotifyComplCheckBox.Location = new Point(m_NotifyComplCheckBox.Location.X + nXDif, m_NotifyComplCheckBox.Location.Y + nYDif);
				groupBox_Notes.Location = new Point(groupBox_Notes.Location.X + nXDif, groupBox_Notes.Location.Y + nYDif);
			}
		}

		/// <summary>
		/// Uses the edit-configuration layout, with no active-time limit.
		/// </summary>
		public EditActionBehaviour(ICoreConsole console, ActionInfo info, ActionBehaviour behaviour) : this(console, info, behaviour, true, TimeSpan.MaxValue)
		{
		}

		/// <summary>
		/// Return the time category for the specified active time
		/// </summary>
		/// <param name="activeTime">The active time</param>
		/// <returns>The category of the specified active time</returns>
		public static EActiveTimeForAction GetActiveTimeCategory(TimeSpan activeTime)
		{
			// Both casts truncate toward zero, so 90.5 minutes counts as 90. Below
			// ActionBehaviour_MaxMinutes, 90 minutes gives Minutes and 120 gives Hours.
			long totalTimeInMinutes = (long)activeTime.TotalMinutes;
			long totalTimeInHours = (long)activeTime.TotalHours;
			EActiveTimeForAction actionTimeCategory;
			if (totalTimeInHours > ConsoleConstants.ActionBehaviour_MaxHours)
			{
				actionTimeCategory = EActiveTimeForAction.ActiveTime_Days;
			}
			else if (totalTimeInMinutes >= ConsoleConstants.ActionBehaviour_MaxMinutes)
			{
				// The remainder test uses truncated hours: 48h gives Days, 30h gives Hours, and
				// 24h30m also gives Days because TotalHours truncates to 24.
				if ( (totalTimeInHours % 24) == 0)
				{
					actionTimeCategory = EActiveTimeForAction.ActiveTime_Days;
				}
				else
				{
					actionTimeCategory = EActiveTimeForAction.ActiveTime_Hours;
				}
			}
			else
			{
				if ( (totalTimeInMinutes % 60) == 0)
				{
					actionTimeCategory = EActiveTimeForAction.ActiveTime_Hours;
				}
				else
				{
					actionTimeCategory = EActiveTimeForAction.ActiveTime_Minutes;
				}
			}

			return actionTimeCategory;
		}

		/// <summary>
		/// Set initial settings of controls on this dialog
		/// </summary>
		private void InitializeFromBehaviour()
		{
			// The two prompt checkboxes always hold opposite values; setting this one fires its
			// handler, and the next line sets the partner explicitly anyway.
			checkBox_DoNotShowAgain.Checked = !this.Behaviour.AlwaysShowBehaviourPrompt;
			m_AlwaysPromptCheckBox.Checked = Behaviour.AlwaysShowBehaviourPrompt;
			m_AlwaysPromptCheckBox.Enabled = Behaviour.IsAlwaysPromptEditable;
							
			// Setting Checked may fire m_ActiveCheckBox_CheckedChanged, so the Enabled states are
			// set again below to get the same result whether or not the event fired.
			m_ActiveCheckBox.Checked = Behaviour.EnableActiveTime;
			m_ActiveCheckBox.Enabled = Behaviour.IsActiveTimeEditable;

			m_AutoWolCheckBox.Checked = Behaviour.EnableAutomaticWOL;
			// Wake-on-LAN stays editable only while active time is enabled in the loaded
			// behaviour.
			m_AutoWolCheckBox.Enabled = Behaviour.IsAutomaticWOLEditable && Behaviour.EnableActiveTime;

			// The box is always hidden, but its value still round-trips into the behaviour when OK
			// is clicked.
			m_NotifyComplCheckBox.Visible = false;
			m_NotifyComplCheckBox.Checked = Behaviour.NotifyOnCompletion;
			m_NotifyComplCheckBox.Enabled = Behaviour.IsNotifyOnCompletionEditable;

			m_MinutesRadioButton.Enabled = (m_ActiveCheckBox.Checked && Behaviour.IsActiveTimeEditable);
			m_HoursRadioButton.Enabled = (m_ActiveCheckBox.Checked && Behaviour.IsActiveTimeEditable);
			m_DaysRadioButton.Enabled = (m_ActiveCheckBox.Checked && Behaviour.IsActiveTimeEditable);
			m_TimeNumericUpDown.Enabled = (m_ActiveCheckBox.Checked && Behaviour.IsActiveTimeEditable);
			label4.Enabled = (m_ActiveCheckBox.Checked && Behaviour.IsActiveTimeEditable);
			// When active time is not editable, the radio buttons and spinner keep their previous
			// values.
			if (Behaviour.IsActiveTimeEditable)
			{
				switch (GetActiveTimeCategory(Behaviour.ActiveTime))
				{
					case EditActionBehaviour.EActiveTimeForAction.ActiveTime_Minutes:
						m_MinutesRadioButton.Checked = true;
						m_TimeNumericUpDown.Value = (Decimal)Behaviour.ActiveTime.TotalMinutes;
						break;
					case EditActionBehaviour.EActiveTimeForAction.ActiveTime_Hours:
						m_HoursRadioButton.Checked = true;
						m_TimeNumericUpDown.Value = (Decimal)Behaviour.ActiveTime.TotalHours;
						break;
					case EditActionBehaviour.EActiveTimeForAction.ActiveTime_Days:
						m_DaysRadioButton.Checked = true;
						m_TimeNumericUpDown.Value = (Decimal)Behaviour.ActiveTime.TotalDays;
						break;
					default:
						break;
				}
			}
		}

		private void RestoreDefaultsBtn_Click(object sender, EventArgs e)
		{
			// Overwrites the working copy with the defaults and reloads the controls; nothing is
			// written back to the caller's original object.
			Behaviour.CopySettingsFrom(ActionInfo.DefaultBehaviour);
			InitializeFromBehaviour();
		}

		/// <summary>
		/// Days are converted through a double; hours and minutes go into the TimeSpan constructor,
		/// where only the checked unit is non-zero (3 with Hours gives 03:00:00). With no unit
		/// checked, the result is zero.
		/// </summary>
		private void OkBtn_Click(object sender, EventArgs e)
		{
			// Update the Behaviour Class
			TimeSpan processingTime = m_DaysRadioButton.Checked ? TimeSpan.FromDays((double)m_TimeNumericUpDown.Value) : new TimeSpan(0,
				m_HoursRadioButton.Checked ? (int)m_TimeNumericUpDown.Value : 0,
				m_MinutesRadioButton.Checked ? (int)m_TimeNumericUpDown.Value : 0,
				0);
			// ActiveTime is stored only when editable, while the flags below are always stored;
			// this click runs before FormClosing, so the check there sees the new value.
			if (Behaviour.IsActiveTimeEditable)
			{
				Behaviour.ActiveTime = processingTime;
			}

			Behaviour.EnableActiveTime = m_ActiveCheckBox.Checked;
			Behaviour.AlwaysShowBehaviourPrompt = m_AlwaysPromptCheckBox.Checked;
			Behaviour.EnableAutomaticWOL = m_AutoWolCheckBox.Checked;
			Behaviour.NotifyOnCompletion = m_NotifyComplCheckBox.Checked;
		}

		/// <summary>
		/// Fires for both the radio button being cleared and the one being checked, so the else-if
		/// chain uses whichever is now checked. Lowering Maximum below the current Value makes
		/// NumericUpDown clamp Value down to the new maximum.
		/// </summary>
		private void RadioButton_CheckedChanged(object sender, EventArgs e)
		{
			if (m_MinutesRadioButton.Checked)
			{
				m_TimeNumericUpDown.Maximum = ConsoleConstants.ActionBehaviour_MaxMinutes;
			}
			else if (m_HoursRadioButton.Checked)
			{
				m_TimeNumericUpDown.Maximum = ConsoleConstants.ActionBehaviour_MaxHours;
			}
			else if (m_DaysRadioButton.Checked)
			{
				m_TimeNumericUpDown.Maximum = ConsoleConstants.ActionBehaviour_MaxDays;
			}
		}

		/// <summary>
		/// Applies the same enabling rules as InitializeFromBehaviour, using the live checkbox
		/// state.
		/// </summary>
		private void m_ActiveCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			// Update Dependent Controls
			m_AutoWolCheckBox.Enabled = (m_ActiveCheckBox.Checked && Behaviour.IsAutomaticWOLEditable);
			m_MinutesRadioButton.Enabled = (m_ActiveCheckBox.Checked && Behaviour.IsActiveTimeEditable);
			m_HoursRadioButton.Enabled = (m_ActiveCheckBox.Checked && Behaviour.IsActiveTimeEditable);
			m_DaysRadioButton.Enabled = (m_ActiveCheckBox.Checked && Behaviour.IsActiveTimeEditable);
			m_TimeNumericUpDown.Enabled = (m_ActiveCheckBox.Checked && Behaviour.IsActiveTimeEditable);
			label4.Enabled = (m_ActiveCheckBox.Checked && Behaviour.IsActiveTimeEditable);
		}

		/// <summary>
		/// Keeps the hidden Always Prompt box opposite to this one, because OK reads only
		/// m_AlwaysPromptCheckBox.
		/// </summary>
		private void checkBox_DoNotShowAgain_CheckedChanged(object sender, EventArgs e)
		{
			m_AlwaysPromptCheckBox.Checked = !checkBox_DoNotShowAgain.Checked;
		}

		/// <summary>
		/// Runs only when closing with OK and the new active time exceeds the limit. Whole days are
		/// printed, and any count of 1 or less uses the singular word (e.g. 10 days against a 7-day
		/// limit).
		/// </summary>
		private void EditActionBehaviour_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Validate settings Before Closing
			if (Behaviour.ActiveTime > MaxActiveTime 
				 && DialogResult == DialogResult.OK)
			{
				#region Display Long Active Time Message
				string messageTitle = ConsoleResourceMgr.GetString("tag_editBehaviour_LongActiveTimeTitle");
				string daySingular = ConsoleResourceMgr.GetString("tag_cab_Day").Trim();
				string dayPlural = ConsoleResourceMgr.GetString("tag_cab_Days").Trim();
				string messageText = String.Format(ConsoleResourceMgr.GetString("tag_editBehaviour_LongActiveTimeText"),
					Behaviour.ActiveTime.Days,
					((Behaviour.ActiveTime.Days > 1) ? dayPlural : daySingular),
					MaxActiveTime.Days,
					((MaxActiveTime.Days > 1) ? dayPlural : daySingular));
				// Answering No cancels the close so the user can change the time; Yes, or a null
				// console, lets the dialog close with the values already stored.
				if ((m_ownerConsole != null) && (DialogResult.No == m_ownerConsole.ShowMessageBox(messageText, 
					messageTitle, 
					MessageBoxButtons.YesNo, 
					MessageBoxIcon.Warning, 
					MessageBoxDefaultButton.Button1)))
				{
					// Cancel Closing Event
					e.Cancel = true;
				}
				#endregion
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EditActionBehaviour));
            this.button_OK = new System.Windows.Forms.Button();
            this.button_Cancel = new System.Windows.Forms.Button();
            this.button_RestoreDefaults = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.m_ActionNameTextBox = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.m_AlwaysPromptCheckBox = new System.Windows.Forms.CheckBox();
            this.m_ActiveCheckBox = new System.Windows.Forms.CheckBox();
            this.m_NotifyComplCheckBox = new System.Windows.Forms.CheckBox();
            this.m_AutoWolCheckBox = new System.Windows.Forms.CheckBox();
            this.m_TimeNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.m_MinutesRadioButton = new System.Windows.Forms.RadioButton();
            this.m_HoursRadioButton = new System.Windows.Forms.RadioButton();
            this.m_DaysRadioButton = new System.Windows.Forms.RadioButton();
            this.checkBox_DoNotShowAgain = new System.Windows.Forms.CheckBox();
            this.groupBox_Notes = new System.Windows.Forms.GroupBox();
            this.label_Notes = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.m_TimeNumericUpDown)).BeginInit();
            this.groupBox_Notes.SuspendLayout();
            this.SuspendLayout();
            // 
            // button_OK
            // 
            resources.ApplyResources(this.button_OK, "button_OK");
            this.button_OK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.button_OK.Name = "button_OK";
            this.button_OK.UseVisualStyleBackColor = true;
            this.button_OK.Click += new System.EventHandler(this.OkBtn_Click);
            // 
            // button_Cancel
            // 
            resources.ApplyResources(this.button_Cancel, "button_Cancel");
            this.button_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button_Cancel.Name = "button_Cancel";
            this.button_Cancel.UseVisualStyleBackColor = true;
            // 
            // button_RestoreDefaults
            // 
            resources.ApplyResources(this.button_RestoreDefaults, "button_RestoreDefaults");
            this.button_RestoreDefaults.Name = "button_RestoreDefaults";
            this.button_RestoreDefaults.UseVisualStyleBackColor = true;
            this.button_RestoreDefaults.Click += new System.EventHandler(this.RestoreDefaultsBtn_Click);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // m_ActionNameTextBox
            // 
            resources.ApplyResources(this.m_ActionNameTextBox, "m_ActionNameTextBox");
            this.m_ActionNameTextBox.Name = "m_ActionNameTextBox";
            this.m_ActionNameTextBox.ReadOnly = true;
            this.m_ActionNameTextBox.TabStop = false;
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // m_AlwaysPromptCheckBox
            // 
            resources.ApplyResources(this.m_AlwaysPromptCheckBox, "m_AlwaysPromptCheckBox");
            this.m_AlwaysPromptCheckBox.Name = "m_AlwaysPromptCheckBox";
            this.m_AlwaysPromptCheckBox.UseVisualStyleBackColor = true;
            // 
            // m_ActiveCheckBox
            // 
            resources.ApplyResources(this.m_ActiveCheckBox, "m_ActiveCheckBox");
            this.m_ActiveCheckBox.Name = "m_ActiveCheckBox";
            this.m_ActiveCheckBox.UseVisualStyleBackColor = true;
            this.m_ActiveCheckBox.CheckedChanged += new System.EventHandler(this.m_ActiveCheckBox_CheckedChanged);
            // 
            // m_NotifyComplCheckBox
            // 
            resources.ApplyResources(this.m_NotifyComplCheckBox, "m_NotifyComplCheckBox");
            this.m_NotifyComplCheckBox.Name = "m_NotifyComplCheckBox";
            this.m_NotifyComplCheckBox.UseVisualStyleBackColor = true;
            // 
            // m_AutoWolCheckBox
            // 
            resources.ApplyResources(this.m_AutoWolCheckBox, "m_AutoWolCheckBox");
            this.m_AutoWolCheckBox.Name = "m_AutoWolCheckBox";
            this.m_AutoWolCheckBox.UseVisualStyleBackColor = true;
            // 
            // m_TimeNumericUpDown
            // 
            resources.ApplyResources(this.m_TimeNumericUpDown, "m_TimeNumericUpDown");
            this.m_TimeNumericUpDown.Name = "m_TimeNumericUpDown";
            // 
            // m_MinutesRadioButton
            // 
            resources.ApplyResources(this.m_MinutesRadioButton, "m_MinutesRadioButton");
            this.m_MinutesRadioButton.Name = "m_MinutesRadioButton";
            this.m_MinutesRadioButton.TabStop = true;
            this.m_MinutesRadioButton.UseVisualStyleBackColor = true;
            this.m_MinutesRadioButton.CheckedChanged += new System.EventHandler(this.RadioButton_CheckedChanged);
            // 
            // m_HoursRadioButton
            // 
            resources.ApplyResources(this.m_HoursRadioButton, "m_HoursRadioButton");
            this.m_HoursRadioButton.Name = "m_HoursRadioButton";
            this.m_HoursRadioButton.TabStop = true;
            this.m_HoursRadioButton.UseVisualStyleBackColor = true;
            this.m_HoursRadioButton.CheckedChanged += new System.EventHandler(this.RadioButton_CheckedChanged);
            // 
            // m_DaysRadioButton
            // 
            resources.ApplyResources(this.m_DaysRadioButton, "m_DaysRadioButton");
            this.m_DaysRadioButton.Name = "m_DaysRadioButton";
            this.m_DaysRadioButton.TabStop = true;
            this.m_DaysRadioButton.UseVisualStyleBackColor = true;
            this.m_DaysRadioButton.CheckedChanged += new System.EventHandler(this.RadioButton_CheckedChanged);
            // 
            // checkBox_DoNotShowAgain
            // 
            resources.ApplyResources(this.checkBox_DoNotShowAgain, "checkBox_DoNotShowAgain");
            this.checkBox_DoNotShowAgain.Name = "checkBox_DoNotShowAgain";
            this.checkBox_DoNotShowAgain.UseVisualStyleBackColor = true;
            this.checkBox_DoNotShowAgain.CheckedChanged += new System.EventHandler(this.checkBox_DoNotShowAgain_CheckedChanged);
            // 
            // groupBox_Notes
            // 
            this.groupBox_Notes.Controls.Add(this.label_Notes);
            resources.ApplyResources(this.groupBox_Notes, "groupBox_Notes");
            this.groupBox_Notes.Name = "groupBox_Notes";
            this.groupBox_Notes.TabStop = false;
            // 
            // label_Notes
            // 
            resources.ApplyResources(this.label_Notes, "label_Notes");
            this.label_Notes.Name = "label_Notes";
            // 
            // EditActionBehaviour
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.button_Cancel;
            this.Controls.Add(this.checkBox_DoNotShowAgain);
            this.Controls.Add(this.groupBox_Notes);
            this.Controls.Add(this.m_DaysRadioButton);
            this.Controls.Add(this.m_HoursRadioButton);
            this.Controls.Add(this.m_MinutesRadioButton);
            this.Controls.Add(this.m_TimeNumericUpDown);
            this.Controls.Add(this.m_AutoWolCheckBox);
            this.Controls.Add(this.m_ActiveCheckBox);
            this.Controls.Add(this.m_AlwaysPromptCheckBox);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.m_ActionNameTextBox);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.button_RestoreDefaults);
            this.Controls.Add(this.button_Cancel);
            this.Controls.Add(this.button_OK);
            this.Controls.Add(this.m_NotifyComplCheckBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EditActionBehaviour";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.EditActionBehaviour_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.m_TimeNumericUpDown)).EndInit();
            this.groupBox_Notes.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

		}
        #endregion

        #region Data Members
        private IContainer components;
        private Button button_OK;
        private Button button_Cancel;
        private Button button_RestoreDefaults;
        private Label label1;
        private TextBox m_ActionNameTextBox;
        private Label label4;
        private CheckBox m_AlwaysPromptCheckBox;
        private CheckBox m_ActiveCheckBox;
        private CheckBox m_NotifyComplCheckBox;
        private CheckBox m_AutoWolCheckBox;
        private NumericUpDown m_TimeNumericUpDown;
        private RadioButton m_MinutesRadioButton;
        private RadioButton m_HoursRadioButton;
        private RadioButton m_DaysRadioButton;
        private CheckBox checkBox_DoNotShowAgain;
        private GroupBox groupBox_Notes;
        private Label label_Notes;
        #endregion
    }
}
