/*
 * Builds a dialog of configuration tabs for a core server: Status and Email Server tabs come
 * first, then one tab for each loadin that has alert models. Each tab is a BaseTabPage control
 * placed inside a WinForms TabPage, and each one's OnValueChanged event turns on Apply. Apply and
 * OK walk the tabs and call each page's OnApply, while Cancel calls each page's OnCancel and then
 * closes. All tabs get the same CoreServerNode and the core configuration read from its
 * CoreServiceClient.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

using Microsoft.ManagementConsole;

using Obvilix.Common.Loadins;
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC
{
    public class ConfigureAlertsForm : CoreForm
    {
        /// <summary>
        /// Read through ServerNode each time, so it only works after the constructor has set
        /// ServerNode.
        /// </summary>
        internal CoreServiceClient CoreClient
        {
            get { return ServerNode.CoreService; }
        }

        private CoreServerNode ServerNode { get; set; }
        private LoadinManager LoadinManager { get; set; }

        public ConfigureAlertsForm(ScopeNode serverNode, LoadinManager loadinManager)
        {
            InitializeComponent();

            this.Icon = ConsoleResourceMgr.GetIcon("ObvilixCoreConsole16");

            // btnOk & btnCancel should be enabled, btnApply should be disabled
            this.btnApply.Enabled = false;
            this.btnCancel.Enabled = true;
            this.btnOk.Enabled = true;

            // The cast throws InvalidCastException if the node is not a CoreServerNode. It must
            // run before AddTabs, which reads both ServerNode and CoreClient.
            this.ServerNode = (CoreServerNode)serverNode;
            this.LoadinManager = loadinManager;

            this.AddTabs();
        }

        private void AddTabs()
        {

            StatusTabPage tabStatus = new StatusTabPage(this.ServerNode, this.CoreClient.Configuration.Core);
            tabStatus.OnValueChanged += new OnValueChangedDelegate(this.OnValueChanged);
            TabPage tabStatusPage = new TabPage(ConsoleResourceMgr.GetString("tag_asn_StatusTabName"));
            tabStatusPage.Controls.Add(tabStatus);
            this.tabControl.Controls.Add(tabStatusPage);

            EmailServerTabPage tabEmailServer = new EmailServerTabPage(this.ServerNode, this.CoreClient.Configuration.Core);
            tabEmailServer.OnValueChanged += new OnValueChangedDelegate(this.OnValueChanged);
            TabPage tabEmailPage = new TabPage(ConsoleResourceMgr.GetString("tag_asn_EmailServerTabName"));
            tabEmailPage.Controls.Add(tabEmailServer);
            this.tabControl.Controls.Add(tabEmailPage);

            this.AddTabForAllLoadins();
        }

        private void AddTabForAllLoadins()
        {
            foreach (Obvilix.Console.SDK.Loadin loadin in this.LoadinManager.Loadins)
            {
                // A loadin whose AlertModels is null or has Count 0 gets no tab.
                if (loadin.AlertModels != null && loadin.AlertModels.Count > 0)
                {
                    this.AddTabForLoadin(loadin);
                }
            }
        }

        private void AddTabForLoadin(Obvilix.Console.SDK.Loadin loadin)
        {
            // SetLoadin binds the page to this loadin before the page is added. The tab caption is
            // the loadin's display name.
            LoadinAlertsTabPage loadinAlertTab = new LoadinAlertsTabPage(this.ServerNode, this.CoreClient.Configuration.Core);
            loadinAlertTab.SetLoadin(loadin);
            loadinAlertTab.OnValueChanged += new OnValueChangedDelegate(this.OnValueChanged);
            TabPage tabPage = new TabPage(loadin.ProductInfo.DisplayName);
            tabPage.Controls.Add(loadinAlertTab);
            this.tabControl.Controls.Add(tabPage);
        }

        /// <summary>
        /// Every tab shares this handler. It only turns Apply on; Apply is turned off only after a
        /// fully valid OnApply.
        /// </summary>
        private void OnValueChanged(object sender, EventArgs e)
        {
            this.EnableDisableApplyButton(true);
        }

        private void EnableDisableApplyButton(bool bEnable)
        {
            this.btnApply.Enabled = bEnable;
        }

        private bool OnApply()
        {
            bool bValid = true;

            // Each TabPage wraps one BaseTabPage. The inner loop stops at the first one it finds,
            // so only that control is applied for each tab.
            foreach (Control tabControl in this.tabControl.Controls)
            {
                foreach (Control control in tabControl.Controls)
                {
                    BaseTabPage tabPage = control as BaseTabPage;
                    if (tabPage != null)
                    {
                        if (tabPage.OnApply())
                        {
                            break;
                        }
                        else
                        {
                            // One failing tab makes the whole apply invalid, but the outer loop
                            // goes on and applies the remaining tabs. Apply then stays enabled.
                            bValid = false;
                            break;
                        }
                    }
                }
            }

            if (bValid)
                this.EnableDisableApplyButton(false);

            return bValid;
        }

        private void OnCancel()
        {
            // Calls OnCancel on the first BaseTabPage in each tab and then closes. For example,
            // the email tab reloads its fields from the configuration.
            foreach (Control tabControl in this.tabControl.Controls)
            {
                foreach (Control control in tabControl.Controls)
                {
                    BaseTabPage tabPage = control as BaseTabPage;
                    if (tabPage != null)
                    {
                        tabPage.OnCancel();
                        break;
                    }
                }
            }

            this.Close();
        }

        private void btnApply_Click(object sender, EventArgs e)
        {
            this.OnApply();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.OnCancel();
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            bool bValid = true;

            // When Apply is disabled nothing is pending, so OK just closes. When it is enabled, OK
            // applies first and keeps the dialog open if any tab fails.
            if (this.btnApply.Enabled)
                bValid = this.OnApply();
            if (bValid)
                this.Close();
        }

        #region Dispose
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConfigureAlertsForm));
            this.tabControl = new System.Windows.Forms.TabControl();
            this.btnApply = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOk = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // tabControl
            // 
            resources.ApplyResources(this.tabControl, "tabControl");
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            // 
            // btnApply
            // 
            resources.ApplyResources(this.btnApply, "btnApply");
            this.btnApply.Name = "btnApply";
            this.btnApply.UseVisualStyleBackColor = true;
            this.btnApply.Click += new System.EventHandler(this.btnApply_Click);
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnOk
            // 
            resources.ApplyResources(this.btnOk, "btnOk");
            this.btnOk.Name = "btnOk";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // ConfigureAlertsForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.btnApply);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.tabControl);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ConfigureAlerts";
            this.ResumeLayout(false);

        }

        private System.ComponentModel.IContainer components;
        private TabControl tabControl;
        private Button btnApply;
        private Button btnCancel;
        private Button btnOk;

        #endregion
    }
}
