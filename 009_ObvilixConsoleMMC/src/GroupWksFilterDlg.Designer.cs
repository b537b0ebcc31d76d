namespace Obvilix.Console.MMC
{
    internal partial class GroupWksFilterDlg
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GroupWksFilterDlg));
            this.m_TextLabel = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.m_btnAddRule = new System.Windows.Forms.Button();
            this.m_btnEditRule = new System.Windows.Forms.Button();
            this.m_btnDeleteRule = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.m_btnOK = new System.Windows.Forms.Button();
            this.m_btnCancel = new System.Windows.Forms.Button();
            this.m_DescriptionText = new System.Windows.Forms.TextBox();
            this.m_RulesListview = new System.Windows.Forms.ListView();
            this.SuspendLayout();
            // 
            // m_TextLabel
            // 
            resources.ApplyResources(this.m_TextLabel, "m_TextLabel");
            this.m_TextLabel.Name = "m_TextLabel";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // m_btnAddRule
            // 
            resources.ApplyResources(this.m_btnAddRule, "m_btnAddRule");
            this.m_btnAddRule.Name = "m_btnAddRule";
            this.m_btnAddRule.UseVisualStyleBackColor = true;
            this.m_btnAddRule.Click += new System.EventHandler(this.m_btnAddRule_Click);
            // 
            // m_btnEditRule
            // 
            resources.ApplyResources(this.m_btnEditRule, "m_btnEditRule");
            this.m_btnEditRule.Name = "m_btnEditRule";
            this.m_btnEditRule.UseVisualStyleBackColor = true;
            this.m_btnEditRule.Click += new System.EventHandler(this.m_btnEditRule_Click);
            // 
            // m_btnDeleteRule
            // 
            resources.ApplyResources(this.m_btnDeleteRule, "m_btnDeleteRule");
            this.m_btnDeleteRule.Name = "m_btnDeleteRule";
            this.m_btnDeleteRule.UseVisualStyleBackColor = true;
            this.m_btnDeleteRule.Click += new System.EventHandler(this.m_btnDeleteRule_Click);
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // m_btnOK
            // 
            this.m_btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            resources.ApplyResources(this.m_btnOK, "m_btnOK");
            this.m_btnOK.Name = "m_btnOK";
            this.m_btnOK.UseVisualStyleBackColor = true;
            this.m_btnOK.Click += new System.EventHandler(this.m_btnOK_Click);
            // 
            // m_btnCancel
            // 
            this.m_btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.m_btnCancel, "m_btnCancel");
            this.m_btnCancel.Name = "m_btnCancel";
            this.m_btnCancel.UseVisualStyleBackColor = true;
            // 
            // m_DescriptionText
            // 
            this.m_DescriptionText.AcceptsReturn = true;
            resources.ApplyResources(this.m_DescriptionText, "m_DescriptionText");
            this.m_DescriptionText.Name = "m_DescriptionText";
            // 
            // m_RulesListview
            // 
            this.m_RulesListview.CheckBoxes = true;
            this.m_RulesListview.HideSelection = false;
            resources.ApplyResources(this.m_RulesListview, "m_RulesListview");
            this.m_RulesListview.MultiSelect = false;
            this.m_RulesListview.Name = "m_RulesListview";
            this.m_RulesListview.UseCompatibleStateImageBehavior = false;
            this.m_RulesListview.View = System.Windows.Forms.View.List;
            this.m_RulesListview.SelectedIndexChanged += new System.EventHandler(this.OnRulesListSelectionChanged);
            this.m_RulesListview.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.OnItemCheck);
            // 
            // GroupWksFilterDlg
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_RulesListview);
            this.Controls.Add(this.m_DescriptionText);
            this.Controls.Add(this.m_btnCancel);
            this.Controls.Add(this.m_btnOK);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.m_btnDeleteRule);
            this.Controls.Add(this.m_btnEditRule);
            this.Controls.Add(this.m_btnAddRule);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.m_TextLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "GroupWksFilterDlg";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label m_TextLabel;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button m_btnAddRule;
        private System.Windows.Forms.Button m_btnEditRule;
        private System.Windows.Forms.Button m_btnDeleteRule;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Button m_btnOK;
        private System.Windows.Forms.Button m_btnCancel;
        private System.Windows.Forms.TextBox m_DescriptionText;
        private System.Windows.Forms.ListView m_RulesListview;
    }
}
