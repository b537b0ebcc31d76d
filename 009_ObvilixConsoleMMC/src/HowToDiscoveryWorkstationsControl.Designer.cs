namespace Obvilix.Console.MMC
{
    partial class HowToDiscoveryWorkstationsControl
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

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(HowToDiscoveryWorkstationsControl));
            this.flowLayoutPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.label_Title = new System.Windows.Forms.Label();
            this.label_SubTitle = new System.Windows.Forms.Label();
            this.label_NetworkWorkstationsTitle = new System.Windows.Forms.Label();
            this.flowLayout_NetworkWorkstations = new System.Windows.Forms.FlowLayoutPanel();
            this.label_NetworkWorkstations = new System.Windows.Forms.Label();
            this.linkLabel_NetworkWorkstationsHelp = new System.Windows.Forms.LinkLabel();
            this.label_LdapConnectionsTitle = new System.Windows.Forms.Label();
            this.flowLayoutPanel_LdapConnections = new System.Windows.Forms.FlowLayoutPanel();
            this.label_LdapConnections = new System.Windows.Forms.Label();
            this.linkLabel_LdapConnectionsHelp = new System.Windows.Forms.LinkLabel();
            this.label_InstallCoreAgentTitle = new System.Windows.Forms.Label();
            this.flowLayout_InstallCoreAgent = new System.Windows.Forms.FlowLayoutPanel();
            this.label_InstallCoreAgent = new System.Windows.Forms.Label();
            this.linkLabel_InstallCoreAgentHelp = new System.Windows.Forms.LinkLabel();
            this.flowLayoutPanel.SuspendLayout();
            this.flowLayout_NetworkWorkstations.SuspendLayout();
            this.flowLayoutPanel_LdapConnections.SuspendLayout();
            this.flowLayout_InstallCoreAgent.SuspendLayout();
            this.SuspendLayout();
            // 
            // flowLayoutPanel
            // 
            this.flowLayoutPanel.Controls.Add(this.label_Title);
            this.flowLayoutPanel.Controls.Add(this.label_SubTitle);
            this.flowLayoutPanel.Controls.Add(this.label_NetworkWorkstationsTitle);
            this.flowLayoutPanel.Controls.Add(this.flowLayout_NetworkWorkstations);
            this.flowLayoutPanel.Controls.Add(this.label_LdapConnectionsTitle);
            this.flowLayoutPanel.Controls.Add(this.flowLayoutPanel_LdapConnections);
            this.flowLayoutPanel.Controls.Add(this.label_InstallCoreAgentTitle);
            this.flowLayoutPanel.Controls.Add(this.flowLayout_InstallCoreAgent);
            resources.ApplyResources(this.flowLayoutPanel, "flowLayoutPanel");
            this.flowLayoutPanel.Name = "flowLayoutPanel";
            // 
            // label_Title
            // 
            resources.ApplyResources(this.label_Title, "label_Title");
            this.label_Title.Name = "label_Title";
            // 
            // label_SubTitle
            // 
            resources.ApplyResources(this.label_SubTitle, "label_SubTitle");
            this.label_SubTitle.Name = "label_SubTitle";
            // 
            // label_NetworkWorkstationsTitle
            // 
            resources.ApplyResources(this.label_NetworkWorkstationsTitle, "label_NetworkWorkstationsTitle");
            this.label_NetworkWorkstationsTitle.Name = "label_NetworkWorkstationsTitle";
            // 
            // flowLayout_NetworkWorkstations
            // 
            resources.ApplyResources(this.flowLayout_NetworkWorkstations, "flowLayout_NetworkWorkstations");
            this.flowLayout_NetworkWorkstations.Controls.Add(this.label_NetworkWorkstations);
            this.flowLayout_NetworkWorkstations.Controls.Add(this.linkLabel_NetworkWorkstationsHelp);
            this.flowLayout_NetworkWorkstations.Name = "flowLayout_NetworkWorkstations";
            // 
            // label_NetworkWorkstations
            // 
            resources.ApplyResources(this.label_NetworkWorkstations, "label_NetworkWorkstations");
            this.label_NetworkWorkstations.Name = "label_NetworkWorkstations";
            // 
            // linkLabel_NetworkWorkstationsHelp
            // 
            resources.ApplyResources(this.linkLabel_NetworkWorkstationsHelp, "linkLabel_NetworkWorkstationsHelp");
            this.linkLabel_NetworkWorkstationsHelp.Name = "linkLabel_NetworkWorkstationsHelp";
            this.linkLabel_NetworkWorkstationsHelp.TabStop = true;
            this.linkLabel_NetworkWorkstationsHelp.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel_NetworkWorkstationsHelp_LinkClicked);
            // 
            // label_LdapConnectionsTitle
            // 
            resources.ApplyResources(this.label_LdapConnectionsTitle, "label_LdapConnectionsTitle");
            this.label_LdapConnectionsTitle.Name = "label_LdapConnectionsTitle";
            // 
            // flowLayoutPanel_LdapConnections
            // 
            resources.ApplyResources(this.flowLayoutPanel_LdapConnections, "flowLayoutPanel_LdapConnections");
            this.flowLayoutPanel_LdapConnections.Controls.Add(this.label_LdapConnections);
            this.flowLayoutPanel_LdapConnections.Controls.Add(this.linkLabel_LdapConnectionsHelp);
            this.flowLayoutPanel_LdapConnections.Name = "flowLayoutPanel_LdapConnections";
            // 
            // label_LdapConnections
            // 
            resources.ApplyResources(this.label_LdapConnections, "label_LdapConnections");
            this.label_LdapConnections.Name = "label_LdapConnections";
            // 
            // linkLabel_LdapConnectionsHelp
            // 
            resources.ApplyResources(this.linkLabel_LdapConnectionsHelp, "linkLabel_LdapConnectionsHelp");
            this.linkLabel_LdapConnectionsHelp.Name = "linkLabel_LdapConnectionsHelp";
            this.linkLabel_LdapConnectionsHelp.TabStop = true;
            this.linkLabel_LdapConnectionsHelp.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel_LdapConnectionsHelp_LinkClicked);
            // 
            // label_InstallCoreAgentTitle
            // 
            resources.ApplyResources(this.label_InstallCoreAgentTitle, "label_InstallCoreAgentTitle");
            this.label_InstallCoreAgentTitle.Name = "label_InstallCoreAgentTitle";
            // 
            // flowLayout_InstallCoreAgent
            // 
            resources.ApplyResources(this.flowLayout_InstallCoreAgent, "flowLayout_InstallCoreAgent");
            this.flowLayout_InstallCoreAgent.Controls.Add(this.label_InstallCoreAgent);
            this.flowLayout_InstallCoreAgent.Controls.Add(this.linkLabel_InstallCoreAgentHelp);
            this.flowLayout_InstallCoreAgent.Name = "flowLayout_InstallCoreAgent";
            // 
            // label_InstallCoreAgent
            // 
            resources.ApplyResources(this.label_InstallCoreAgent, "label_InstallCoreAgent");
            this.label_InstallCoreAgent.Name = "label_InstallCoreAgent";
            // 
            // linkLabel_InstallCoreAgentHelp
            // 
            resources.ApplyResources(this.linkLabel_InstallCoreAgentHelp, "linkLabel_InstallCoreAgentHelp");
            this.linkLabel_InstallCoreAgentHelp.Name = "linkLabel_InstallCoreAgentHelp";
            this.linkLabel_InstallCoreAgentHelp.TabStop = true;
            this.linkLabel_InstallCoreAgentHelp.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel_InstallCoreAgentHelp_LinkClicked);
            // 
            // HowToDiscoveryWorkstationsControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.flowLayoutPanel);
            this.Name = "HowToDiscoveryWorkstationsControl";
            this.flowLayoutPanel.ResumeLayout(false);
            this.flowLayoutPanel.PerformLayout();
            this.flowLayout_NetworkWorkstations.ResumeLayout(false);
            this.flowLayout_NetworkWorkstations.PerformLayout();
            this.flowLayoutPanel_LdapConnections.ResumeLayout(false);
            this.flowLayoutPanel_LdapConnections.PerformLayout();
            this.flowLayout_InstallCoreAgent.ResumeLayout(false);
            this.flowLayout_InstallCoreAgent.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel;
        private System.Windows.Forms.Label label_Title;
        private System.Windows.Forms.Label label_SubTitle;
        private System.Windows.Forms.Label label_NetworkWorkstationsTitle;
        private System.Windows.Forms.FlowLayoutPanel flowLayout_NetworkWorkstations;
        private System.Windows.Forms.Label label_NetworkWorkstations;
        private System.Windows.Forms.LinkLabel linkLabel_NetworkWorkstationsHelp;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel_LdapConnections;
        private System.Windows.Forms.Label label_LdapConnections;
        private System.Windows.Forms.LinkLabel linkLabel_LdapConnectionsHelp;
        private System.Windows.Forms.Label label_LdapConnectionsTitle;
        private System.Windows.Forms.Label label_InstallCoreAgentTitle;
        private System.Windows.Forms.FlowLayoutPanel flowLayout_InstallCoreAgent;
        private System.Windows.Forms.Label label_InstallCoreAgent;
        private System.Windows.Forms.LinkLabel linkLabel_InstallCoreAgentHelp;
    }
}
