/*
 * Modal form that lists server names and lets the user pick one. The public constructor fills a
 * sorted, single-select list box from the given ArrayList. It shows one pair of labels or the
 * other depending on the display mode, then preselects the first item, or disables OK when the
 * list is empty. Clicking OK stores the selected item's text and closes the form with
 * DialogResult.OK, and the caller then reads it through GetChosenServer. Cancel is the form's
 * CancelButton, so it closes with DialogResult.Cancel and leaves the stored name null.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using Obvilix.Console.Common;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// Display Database Server Dialog Box.
    /// </summary>
    public class ChooseDatabaseServerDlg : Form
    {
        /// <summary>
        /// Set only in btnOK_Click, so it stays null after Cancel or after closing the window, and
        /// GetChosenServer then returns null.
        /// </summary>
        private string selectedServerName;
        
        /// <summary>
        /// Constructor for Database Server Dialog Box.
        /// </summary>
        private ChooseDatabaseServerDlg()
        {
        }

        /// <summary>
        /// Constructor for Database Server Dialog Box.
        /// </summary>
        /// <param name="mode">Auto select or manual select.</param>
        /// <param name="availableServers">List of available servers.</param>
        public ChooseDatabaseServerDlg(ChooseServerDisplayMode mode, ArrayList availableServers)
        {
            // Must run before anything else here, because the labels, list box and buttons are
            // created in InitializeComponent and are null until it runs.
            InitializeComponent();
            
            Icon = ConsoleResourceMgr.GetIcon("ObvilixCoreConsole16");

            // ManualSelect shows label1 and label2; every other mode shows label3 and label4
            // instead.
            if (mode == ChooseServerDisplayMode.ManualSelect)
            {
                label1.Visible = true;
                label2.Visible = true;
                
                label3.Visible = false;
                label4.Visible = false;
            }
            else
            {
                label1.Visible = false;
                label2.Visible = false;

                label3.Visible = true;
                label4.Visible = true;
            }

            listBoxAvailableServers.SelectionMode = SelectionMode.One;
            listBoxAvailableServers.Items.Clear();
            
            // Each element is cast to string, so a non-string element throws InvalidCastException.
            // Because the designer sets Sorted, items appear in alphabetical order rather than
            // input order.
            foreach (string currentServerName in availableServers)
            {
                listBoxAvailableServers.Items.Add(currentServerName);
            }
            // Index 0 is taken from the sorted list, so the preselected server is the
            // alphabetically first one, not necessarily availableServers[0]. With no servers, OK
            // is disabled and only Cancel can close the dialog.
            if (availableServers.Count > 0)
            {
                listBoxAvailableServers.SetSelected(0, true);
            }
            else
            {
                btnOK.Enabled = false;
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ChooseDatabaseServerDlg));
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.listBoxAvailableServers = new System.Windows.Forms.ListBox();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AccessibleDescription = null;
            this.label1.AccessibleName = null;
            resources.ApplyResources(this.label1, "label1");
            this.label1.Font = null;
            this.label1.Name = "label1";
            // 
            // label2
            // 
            this.label2.AccessibleDescription = null;
            this.label2.AccessibleName = null;
            resources.ApplyResources(this.label2, "label2");
            this.label2.Font = null;
            this.label2.Name = "label2";
            // 
            // btnCancel
            // 
            this.btnCancel.AccessibleDescription = null;
            this.btnCancel.AccessibleName = null;
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.BackgroundImage = null;
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Font = null;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // btnOK
            // 
            this.btnOK.AccessibleDescription = null;
            this.btnOK.AccessibleName = null;
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.BackgroundImage = null;
            this.btnOK.Font = null;
            this.btnOK.Name = "btnOK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.AccessibleDescription = null;
            this.groupBox1.AccessibleName = null;
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.BackgroundImage = null;
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.listBoxAvailableServers);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Font = null;
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // label4
            // 
            this.label4.AccessibleDescription = null;
            this.label4.AccessibleName = null;
            resources.ApplyResources(this.label4, "label4");
            this.label4.Font = null;
            this.label4.Name = "label4";
            // 
            // label3
            // 
            this.label3.AccessibleDescription = null;
            this.label3.AccessibleName = null;
            resources.ApplyResources(this.label3, "label3");
            this.label3.Font = null;
            this.label3.Name = "label3";
            // 
            // listBoxAvailableServers
            // 
            this.listBoxAvailableServers.AccessibleDescription = null;
            this.listBoxAvailableServers.AccessibleName = null;
            resources.ApplyResources(this.listBoxAvailableServers, "listBoxAvailableServers");
            this.listBoxAvailableServers.BackgroundImage = null;
            this.listBoxAvailableServers.Font = null;
            this.listBoxAvailableServers.FormattingEnabled = true;
            this.listBoxAvailableServers.Name = "listBoxAvailableServers";
            this.listBoxAvailableServers.Sorted = true;
            // 
            // ChooseDatabaseServerDlg
            // 
            this.AcceptButton = this.btnOK;
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = null;
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Font = null;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ChooseDatabaseServerDlg";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// To display selected servers from list.
        /// </summary>
        /// <param name="sender">An object.</param>
        /// <param name="e">An object.</param>
        private void btnOK_Click(object sender, EventArgs e)
        {
            // With nothing selected the click does nothing and the dialog stays open.
            if (null != listBoxAvailableServers.SelectedItem)
            {
                selectedServerName = listBoxAvailableServers.SelectedItem.ToString();
                // btnOK has no DialogResult set in the designer, so this assignment is what the
                // caller's ShowDialog returns.
                this.DialogResult = DialogResult.OK;
                Close();
            }
        }

        /// <summary>
        /// To Get name of selected server.
        /// </summary>
        /// <returns>Name of selected server.</returns>
        internal string GetChosenServer()
        {
            return selectedServerName;
        }

        #region Declarations

        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Label for First message about searching SQL Server.
        /// </summary>
        private System.Windows.Forms.Label label1;
        /// <summary>
        /// Label for Second message about searching SQL Server.
        /// </summary>
        private System.Windows.Forms.Label label2;
        /// <summary>
        /// Cancel Button.
        /// </summary>
        private System.Windows.Forms.Button btnCancel;
        /// <summary>
        /// Ok Button.
        /// </summary>
        private System.Windows.Forms.Button btnOK;
        /// <summary>
        /// Group Box to group two labels.
        /// </summary>
        private System.Windows.Forms.GroupBox groupBox1;
        /// <summary>
        /// ListBox to display all SQL Servers.
        /// </summary>
        private System.Windows.Forms.ListBox listBoxAvailableServers;
        /// <summary>
        /// Label for Status after searching SQL Server.
        /// </summary>
        private System.Windows.Forms.Label label3;
        /// <summary>
        /// Label for Second message after searching SQL Server
        /// </summary>
        private System.Windows.Forms.Label label4;
        #endregion

        }
    }
