namespace Obvilix.Console.MMC
{
    partial class LoadinVersionUpdatedDiaolg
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LoadinVersionUpdatedDiaolg));
            this.lblUpdate = new System.Windows.Forms.Label();
            this.lblLoadins = new System.Windows.Forms.Label();
            this.labelReason1 = new System.Windows.Forms.Label();
            this.labelReason2 = new System.Windows.Forms.Label();
            this.button_OK = new System.Windows.Forms.Button();
            this.listBoxLoadins = new System.Windows.Forms.ListBox();
            this.SuspendLayout();
            // 
            // lblUpdate
            // 
            resources.ApplyResources(this.lblUpdate, "lblUpdate");
            this.lblUpdate.Name = "lblUpdate";
            // 
            // lblLoadins
            // 
            resources.ApplyResources(this.lblLoadins, "lblLoadins");
            this.lblLoadins.Name = "lblLoadins";
            // 
            // labelReason1
            // 
            resources.ApplyResources(this.labelReason1, "labelReason1");
            this.labelReason1.Name = "labelReason1";
            // 
            // labelReason2
            // 
            resources.ApplyResources(this.labelReason2, "labelReason2");
            this.labelReason2.Name = "labelReason2";
            // 
            // button_OK
            // 
            resources.ApplyResources(this.button_OK, "button_OK");
            this.button_OK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.button_OK.Name = "button_OK";
            this.button_OK.UseVisualStyleBackColor = true;
            this.button_OK.Click += new System.EventHandler(this.button_OK_Click);
            // 
            // listBoxLoadins
            // 
            this.listBoxLoadins.FormattingEnabled = true;
            resources.ApplyResources(this.listBoxLoadins, "listBoxLoadins");
            this.listBoxLoadins.Name = "listBoxLoadins";
            this.listBoxLoadins.SelectionMode = System.Windows.Forms.SelectionMode.None;
            // 
            // LoadinVersionUpdatedDiaolg
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ControlBox = false;
            this.Controls.Add(this.listBoxLoadins);
            this.Controls.Add(this.button_OK);
            this.Controls.Add(this.labelReason2);
            this.Controls.Add(this.labelReason1);
            this.Controls.Add(this.lblLoadins);
            this.Controls.Add(this.lblUpdate);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LoadinVersionUpdatedDiaolg";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lblUpdate;
        private System.Windows.Forms.Label lblLoadins;
        private System.Windows.Forms.Label labelReason1;
        private System.Windows.Forms.Label labelReason2;
        private System.Windows.Forms.Button button_OK;
        private System.Windows.Forms.ListBox listBoxLoadins;
    }
}
