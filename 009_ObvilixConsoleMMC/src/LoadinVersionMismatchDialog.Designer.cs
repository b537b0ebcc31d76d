using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace Obvilix.Console.MMC
{
    internal partial class LoadinVersionMismatchDialog
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LoadinVersionMismatchDialog));
            this.splitContainer = new System.Windows.Forms.SplitContainer();
            this.tableLayout = new System.Windows.Forms.TableLayoutPanel();
            this.groupBox_ServerLoadins = new System.Windows.Forms.GroupBox();
            this.listView_ServerLoadins = new System.Windows.Forms.ListView();
            this.groupBox_ConsoleLoadins = new System.Windows.Forms.GroupBox();
            this.listView_ConsoleLoadins = new System.Windows.Forms.ListView();
            this.Loadin = new System.Windows.Forms.ColumnHeader();
            this.Version = new System.Windows.Forms.ColumnHeader();
            this.imageList_LoadinIcons = new System.Windows.Forms.ImageList(this.components);
            this.groupBox_Description = new System.Windows.Forms.GroupBox();
            this.labelUpgradeCoreServer = new System.Windows.Forms.Label();
            this.label_Problem = new System.Windows.Forms.Label();
            this.button_OK = new System.Windows.Forms.Button();
            this.splitContainer.Panel1.SuspendLayout();
            this.splitContainer.Panel2.SuspendLayout();
            this.splitContainer.SuspendLayout();
            this.tableLayout.SuspendLayout();
            this.groupBox_ServerLoadins.SuspendLayout();
            this.groupBox_ConsoleLoadins.SuspendLayout();
            this.groupBox_Description.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer
            // 
            resources.ApplyResources(this.splitContainer, "splitContainer");
            this.splitContainer.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
            this.splitContainer.Name = "splitContainer";
            // 
            // splitContainer.Panel1
            // 
            this.splitContainer.Panel1.Controls.Add(this.tableLayout);
            // 
            // splitContainer.Panel2
            // 
            this.splitContainer.Panel2.Controls.Add(this.button_OK);
            this.splitContainer.TabStop = false;
            // 
            // tableLayout
            // 
            resources.ApplyResources(this.tableLayout, "tableLayout");
            this.tableLayout.Controls.Add(this.groupBox_ServerLoadins, 1, 0);
            this.tableLayout.Controls.Add(this.groupBox_ConsoleLoadins, 0, 0);
            this.tableLayout.Controls.Add(this.groupBox_Description, 0, 1);
            this.tableLayout.Name = "tableLayout";
            // 
            // groupBox_ServerLoadins
            // 
            this.groupBox_ServerLoadins.Controls.Add(this.listView_ServerLoadins);
            resources.ApplyResources(this.groupBox_ServerLoadins, "groupBox_ServerLoadins");
            this.groupBox_ServerLoadins.Name = "groupBox_ServerLoadins";
            this.groupBox_ServerLoadins.TabStop = false;
            // 
            // listView_ServerLoadins
            // 
            resources.ApplyResources(this.listView_ServerLoadins, "listView_ServerLoadins");
            this.listView_ServerLoadins.Name = "listView_ServerLoadins";
            this.listView_ServerLoadins.TabStop = false;
            this.listView_ServerLoadins.UseCompatibleStateImageBehavior = false;
            this.listView_ServerLoadins.View = System.Windows.Forms.View.Details;
            // 
            // groupBox_ConsoleLoadins
            // 
            this.groupBox_ConsoleLoadins.Controls.Add(this.listView_ConsoleLoadins);
            resources.ApplyResources(this.groupBox_ConsoleLoadins, "groupBox_ConsoleLoadins");
            this.groupBox_ConsoleLoadins.Name = "groupBox_ConsoleLoadins";
            this.groupBox_ConsoleLoadins.TabStop = false;
            // 
            // listView_ConsoleLoadins
            // 
            this.listView_ConsoleLoadins.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.Loadin,
            this.Version});
            resources.ApplyResources(this.listView_ConsoleLoadins, "listView_ConsoleLoadins");
            this.listView_ConsoleLoadins.FullRowSelect = true;
            this.listView_ConsoleLoadins.Name = "listView_ConsoleLoadins";
            this.listView_ConsoleLoadins.SmallImageList = this.imageList_LoadinIcons;
            this.listView_ConsoleLoadins.TabStop = false;
            this.listView_ConsoleLoadins.UseCompatibleStateImageBehavior = false;
            this.listView_ConsoleLoadins.View = System.Windows.Forms.View.Details;
            // 
            // Loadin
            // 
            resources.ApplyResources(this.Loadin, "Loadin");
            // 
            // Version
            // 
            resources.ApplyResources(this.Version, "Version");
            // 
            // imageList_LoadinIcons
            // 
            this.imageList_LoadinIcons.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
            resources.ApplyResources(this.imageList_LoadinIcons, "imageList_LoadinIcons");
            this.imageList_LoadinIcons.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // groupBox_Description
            // 
            this.tableLayout.SetColumnSpan(this.groupBox_Description, 2);
            this.groupBox_Description.Controls.Add(this.labelUpgradeCoreServer);
            this.groupBox_Description.Controls.Add(this.label_Problem);
            resources.ApplyResources(this.groupBox_Description, "groupBox_Description");
            this.groupBox_Description.Name = "groupBox_Description";
            this.groupBox_Description.TabStop = false;
            // 
            // labelUpgradeCoreServer
            // 
            resources.ApplyResources(this.labelUpgradeCoreServer, "labelUpgradeCoreServer");
            this.labelUpgradeCoreServer.Name = "labelUpgradeCoreServer";
            // 
            // label_Problem
            // 
            resources.ApplyResources(this.label_Problem, "label_Problem");
            this.label_Problem.Name = "label_Problem";
            // 
            // button_OK
            // 
            resources.ApplyResources(this.button_OK, "button_OK");
            this.button_OK.Name = "button_OK";
            this.button_OK.UseVisualStyleBackColor = true;
            this.button_OK.Click += new System.EventHandler(this.button_OK_Click);
            // 
            // LoadinVersionMismatchDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitContainer);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LoadinVersionMismatchDialog";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.splitContainer.Panel1.ResumeLayout(false);
            this.splitContainer.Panel2.ResumeLayout(false);
            this.splitContainer.ResumeLayout(false);
            this.tableLayout.ResumeLayout(false);
            this.groupBox_ServerLoadins.ResumeLayout(false);
            this.groupBox_ConsoleLoadins.ResumeLayout(false);
            this.groupBox_Description.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel tableLayout;
        private System.Windows.Forms.GroupBox groupBox_ServerLoadins;
        private System.Windows.Forms.GroupBox groupBox_ConsoleLoadins;
        private System.Windows.Forms.ListView listView_ServerLoadins;
        private System.Windows.Forms.ListView listView_ConsoleLoadins;
        private System.Windows.Forms.ImageList imageList_LoadinIcons;
        private System.Windows.Forms.ColumnHeader Loadin;
        private System.Windows.Forms.ColumnHeader Version;
        private System.Windows.Forms.GroupBox groupBox_Description;
        private System.Windows.Forms.Label label_Problem;
        private System.Windows.Forms.SplitContainer splitContainer;
        private System.Windows.Forms.Button button_OK;
        private System.Windows.Forms.Label labelUpgradeCoreServer;
    }
}
