/*
 * A fixed, always-on-top dialog that runs in either immediate or scheduled mode, chosen once at
 * construction. The constructor shows only that mode's picture box and labels, and in scheduled
 * mode swaps the main text for a console resource string. The OK button saves the inverse of the
 * checkbox into that mode's config flag.
 */
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using System;
using System.Resources;
using System.ComponentModel;
using System.Windows.Forms;

namespace Obvilix.Server.TaskProcessor
{
    public class InfoDlg : CoreForm
    {
        private bool m_bImmediate;
        private IContainer components;
        private Label m_InfoLabel;
        private Button button1;
        private PictureBox m_ImmediatePictureBox;
        private CheckBox m_NotShowCheckBox;
        private PictureBox m_ScheduledPictureBox;
        private Label label_CreateTaskImmediately;
        private Label label_TaskCompleted;
        private Label label_ScheduledTaskIsScheduled;
        private Label label_ScheduledTaskIsRunning;
        private Label label_ScheduledTaskCompleted;

        public InfoDlg(bool bImmediate)
        {
            // Must run first, because the visibility and text changes below act on the controls it
            // creates.
            InitializeComponent();
            m_bImmediate = bImmediate;
            m_ImmediatePictureBox.Visible = bImmediate;
            m_ScheduledPictureBox.Visible = !bImmediate;
            if (bImmediate)
            {
                label_ScheduledTaskCompleted.Visible = false;
                label_ScheduledTaskIsRunning.Visible = false;
                label_ScheduledTaskIsScheduled.Visible = false;
            }
            else
            {
                m_InfoLabel.Text = ConsoleResourceMgr.GetString("tag_idlg_ScheduledTask");
                label_CreateTaskImmediately.Visible = false;
                label_TaskCompleted.Visible = false;
            }
        }

        private void OkBtn_Click(object sender, EventArgs e)
        {
            if (m_bImmediate)
            {
                // A checked box stores false here. The scheduled-mode flag is left as it was.
                ConsoleConfig.NagImmediateTaskInfoDlg = !m_NotShowCheckBox.Checked;
            }
            else
            {
                ConsoleConfig.NagScheduledTaskInfoDlg = !m_NotShowCheckBox.Checked;
            }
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
        /// Each control's text, layout and images are looked up by the key string passed to
        /// ApplyResources, so those keys must match the resource entries.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InfoDlg));
            this.m_InfoLabel = new System.Windows.Forms.Label();
            this.button1 = new System.Windows.Forms.Button();
            this.m_ImmediatePictureBox = new System.Windows.Forms.PictureBox();
            this.m_NotShowCheckBox = new System.Windows.Forms.CheckBox();
            this.m_ScheduledPictureBox = new System.Windows.Forms.PictureBox();
            this.label_CreateTaskImmediately = new System.Windows.Forms.Label();
            this.label_TaskCompleted = new System.Windows.Forms.Label();
            this.label_ScheduledTaskIsScheduled = new System.Windows.Forms.Label();
            this.label_ScheduledTaskIsRunning = new System.Windows.Forms.Label();
            this.label_ScheduledTaskCompleted = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.m_ImmediatePictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_ScheduledPictureBox)).BeginInit();
            this.SuspendLayout();
            this.m_InfoLabel.AccessibleDescription = null;
            this.m_InfoLabel.AccessibleName = null;
            resources.ApplyResources(this.m_InfoLabel, "m_InfoLabel");
            this.m_InfoLabel.Name = "m_InfoLabel";
            this.button1.AccessibleDescription = null;
            this.button1.AccessibleName = null;
            resources.ApplyResources(this.button1, "button1");
            this.button1.BackgroundImage = null;
            this.button1.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.button1.Font = null;
            this.button1.Name = "button1";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.OkBtn_Click);
            this.m_ImmediatePictureBox.AccessibleDescription = null;
            this.m_ImmediatePictureBox.AccessibleName = null;
            resources.ApplyResources(this.m_ImmediatePictureBox, "m_ImmediatePictureBox");
            this.m_ImmediatePictureBox.BackgroundImage = null;
            this.m_ImmediatePictureBox.Font = null;
            this.m_ImmediatePictureBox.ImageLocation = null;
            this.m_ImmediatePictureBox.InitialImage = null;
            this.m_ImmediatePictureBox.Name = "m_ImmediatePictureBox";
            this.m_ImmediatePictureBox.TabStop = false;
            this.m_NotShowCheckBox.AccessibleDescription = null;
            this.m_NotShowCheckBox.AccessibleName = null;
            resources.ApplyResources(this.m_NotShowCheckBox, "m_NotShowCheckBox");
            this.m_NotShowCheckBox.BackgroundImage = null;
            this.m_NotShowCheckBox.Font = null;
            this.m_NotShowCheckBox.Name = "m_NotShowCheckBox";
            this.m_NotShowCheckBox.UseVisualStyleBackColor = true;
            this.m_ScheduledPictureBox.AccessibleDescription = null;
            this.m_ScheduledPictureBox.AccessibleName = null;
            resources.ApplyResources(this.m_ScheduledPictureBox, "m_ScheduledPictureBox");
            this.m_ScheduledPictureBox.BackgroundImage = null;
            this.m_ScheduledPictureBox.Font = null;
            this.m_ScheduledPictureBox.ImageLocation = null;
            this.m_ScheduledPictureBox.Name = "m_ScheduledPictureBox";
            this.m_ScheduledPictureBox.TabStop = false;
            this.label_CreateTaskImmediately.AccessibleDescription = null;
            this.label_CreateTaskImmediately.AccessibleName = null;
            resources.ApplyResources(this.label_CreateTaskImmediately, "label_CreateTaskImmediately");
            this.label_CreateTaskImmediately.Font = null;
            this.label_CreateTaskImmediately.Name = "label_CreateTaskImmediately";
            this.label_TaskCompleted.AccessibleDescription = null;
            this.label_TaskCompleted.AccessibleName = null;
            resources.ApplyResources(this.label_TaskCompleted, "label_TaskCompleted");
            this.label_TaskCompleted.Font = null;
            this.label_TaskCompleted.Name = "label_TaskCompleted";
            this.label_ScheduledTaskIsScheduled.AccessibleDescription = null;
            this.label_ScheduledTaskIsScheduled.AccessibleName = null;
            resources.ApplyResources(this.label_ScheduledTaskIsScheduled, "label_ScheduledTaskIsScheduled");
            this.label_ScheduledTaskIsScheduled.Font = null;
            this.label_ScheduledTaskIsScheduled.Name = "label_ScheduledTaskIsScheduled";
            this.label_ScheduledTaskIsRunning.AccessibleDescription = null;
            this.label_ScheduledTaskIsRunning.AccessibleName = null;
            resources.ApplyResources(this.label_ScheduledTaskIsRunning, "label_ScheduledTaskIsRunning");
            this.label_ScheduledTaskIsRunning.Font = null;
            this.label_ScheduledTaskIsRunning.Name = "label_ScheduledTaskIsRunning";
            this.label_ScheduledTaskCompleted.AccessibleDescription = null;
            this.label_ScheduledTaskCompleted.AccessibleName = null;
            resources.ApplyResources(this.label_ScheduledTaskCompleted, "label_ScheduledTaskCompleted");
            this.label_ScheduledTaskCompleted.Font = null;
            this.label_ScheduledTaskCompleted.Name = "label_ScheduledTaskCompleted";
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = null;
            this.Controls.Add(this.label_ScheduledTaskCompleted);
            this.Controls.Add(this.label_ScheduledTaskIsRunning);
            this.Controls.Add(this.label_ScheduledTaskIsScheduled);
            this.Controls.Add(this.label_TaskCompleted);
            this.Controls.Add(this.label_CreateTaskImmediately);
            this.Controls.Add(this.m_NotShowCheckBox);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.m_InfoLabel);
            this.Controls.Add(this.m_ScheduledPictureBox);
            this.Controls.Add(this.m_ImmediatePictureBox);
            this.Font = null;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "InfoDlg";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.TopMost = true;
            ((System.ComponentModel.ISupportInitialize)(this.m_ImmediatePictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_ScheduledPictureBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
