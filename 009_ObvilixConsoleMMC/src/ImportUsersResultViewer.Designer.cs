namespace Obvilix.Console.MMC 
{
    partial class ImportUsersResultViewer
    {
       
       /// <summary>
       /// Required designer variable.
       /// </summary>
       private System.ComponentModel.IContainer components = null;
       private System.Windows.Forms.GroupBox groupBox1;
       private System.Windows.Forms.ListView listViewImportResult;
       private System.Windows.Forms.Button buttonClose;
       private System.Windows.Forms.ColumnHeader columnHeaderIndex;
       private System.Windows.Forms.ColumnHeader columnHeaderUserName;
       private System.Windows.Forms.ColumnHeader columnHeaderImportResult;
       private System.Windows.Forms.ColumnHeader columnHeaderFailureReason;
       private System.Windows.Forms.GroupBox groupBoxSummary;
       private System.Windows.Forms.Label labelUsersFailedToImport;
       private System.Windows.Forms.Label labelUnchangedUsers;
       private System.Windows.Forms.Label labelUsersImportedSuccessfully;
       private System.Windows.Forms.Label labelTotalUsers;
       private System.Windows.Forms.Label labelUsersImportedPartially;
   
       /// <summary>
       /// Clean up any resources being used.
       /// </summary>
       /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
       protected override void Dispose( bool disposing )
       {
           if( disposing && (components != null) )
           {
               components.Dispose();
           }
           base.Dispose( disposing );
       }
   
       #region Windows Form Designer generated code
   
       /// <summary>
       /// Required method for Designer support - do not modify
       /// the contents of this method with the code editor.
       /// </summary>
       private void InitializeComponent()
       {
           System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ImportUsersResultViewer));
           this.groupBox1 = new System.Windows.Forms.GroupBox();
           this.groupBoxSummary = new System.Windows.Forms.GroupBox();
           this.labelUsersFailedToImport = new System.Windows.Forms.Label();
           this.labelUnchangedUsers = new System.Windows.Forms.Label();
           this.labelUsersImportedPartially = new System.Windows.Forms.Label();
           this.labelUsersImportedSuccessfully = new System.Windows.Forms.Label();
           this.labelTotalUsers = new System.Windows.Forms.Label();
           this.buttonClose = new System.Windows.Forms.Button();
           this.listViewImportResult = new System.Windows.Forms.ListView();
           this.columnHeaderIndex = new System.Windows.Forms.ColumnHeader();
           this.columnHeaderUserName = new System.Windows.Forms.ColumnHeader();
           this.columnHeaderImportResult = new System.Windows.Forms.ColumnHeader();
           this.columnHeaderFailureReason = new System.Windows.Forms.ColumnHeader();
           this.groupBox1.SuspendLayout();
           this.groupBoxSummary.SuspendLayout();
           this.SuspendLayout();
           // 
           // groupBox1
           // 
           this.groupBox1.AccessibleDescription = null;
           this.groupBox1.AccessibleName = null;
           resources.ApplyResources(this.groupBox1, "groupBox1");
           this.groupBox1.BackgroundImage = null;
           this.groupBox1.Controls.Add(this.groupBoxSummary);
           this.groupBox1.Controls.Add(this.buttonClose);
           this.groupBox1.Controls.Add(this.listViewImportResult);
           this.groupBox1.Font = null;
           this.groupBox1.Name = "groupBox1";
           this.groupBox1.TabStop = false;
           // 
           // groupBoxSummary
           // 
           this.groupBoxSummary.AccessibleDescription = null;
           this.groupBoxSummary.AccessibleName = null;
           resources.ApplyResources(this.groupBoxSummary, "groupBoxSummary");
           this.groupBoxSummary.BackgroundImage = null;
           this.groupBoxSummary.Controls.Add(this.labelUsersFailedToImport);
           this.groupBoxSummary.Controls.Add(this.labelUnchangedUsers);
           this.groupBoxSummary.Controls.Add(this.labelUsersImportedPartially);
           this.groupBoxSummary.Controls.Add(this.labelUsersImportedSuccessfully);
           this.groupBoxSummary.Controls.Add(this.labelTotalUsers);
           this.groupBoxSummary.Font = null;
           this.groupBoxSummary.Name = "groupBoxSummary";
           this.groupBoxSummary.TabStop = false;
           // 
           // labelUsersFailedToImport
           // 
           this.labelUsersFailedToImport.AccessibleDescription = null;
           this.labelUsersFailedToImport.AccessibleName = null;
           resources.ApplyResources(this.labelUsersFailedToImport, "labelUsersFailedToImport");
           this.labelUsersFailedToImport.Font = null;
           this.labelUsersFailedToImport.Name = "labelUsersFailedToImport";
           // 
           // labelUnchangedUsers
           // 
           this.labelUnchangedUsers.AccessibleDescription = null;
           this.labelUnchangedUsers.AccessibleName = null;
           resources.ApplyResources(this.labelUnchangedUsers, "labelUnchangedUsers");
           this.labelUnchangedUsers.Font = null;
           this.labelUnchangedUsers.Name = "labelUnchangedUsers";
           // 
           // labelUsersImportedPartially
           // 
           this.labelUsersImportedPartially.AccessibleDescription = null;
           this.labelUsersImportedPartially.AccessibleName = null;
           resources.ApplyResources(this.labelUsersImportedPartially, "labelUsersImportedPartially");
           this.labelUsersImportedPartially.Font = null;
           this.labelUsersImportedPartially.Name = "labelUsersImportedPartially";
           // 
           // labelUsersImportedSuccessfully
           // 
           this.labelUsersImportedSuccessfully.AccessibleDescription = null;
           this.labelUsersImportedSuccessfully.AccessibleName = null;
           resources.ApplyResources(this.labelUsersImportedSuccessfully, "labelUsersImportedSuccessfully");
           this.labelUsersImportedSuccessfully.Font = null;
           this.labelUsersImportedSuccessfully.Name = "labelUsersImportedSuccessfully";
           // 
           // labelTotalUsers
           // 
           this.labelTotalUsers.AccessibleDescription = null;
           this.labelTotalUsers.AccessibleName = null;
           resources.ApplyResources(this.labelTotalUsers, "labelTotalUsers");
           this.labelTotalUsers.Font = null;
           this.labelTotalUsers.Name = "labelTotalUsers";
           // 
           // buttonClose
           // 
           this.buttonClose.AccessibleDescription = null;
           this.buttonClose.AccessibleName = null;
           resources.ApplyResources(this.buttonClose, "buttonClose");
           this.buttonClose.BackgroundImage = null;
           this.buttonClose.Font = null;
           this.buttonClose.Name = "buttonClose";
           this.buttonClose.UseVisualStyleBackColor = true;
           this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
           // 
           // listViewImportResult
           // 
           this.listViewImportResult.AccessibleDescription = null;
           this.listViewImportResult.AccessibleName = null;
           resources.ApplyResources(this.listViewImportResult, "listViewImportResult");
           this.listViewImportResult.BackgroundImage = null;
           this.listViewImportResult.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderIndex,
            this.columnHeaderUserName,
            this.columnHeaderImportResult,
            this.columnHeaderFailureReason});
           this.listViewImportResult.Font = null;
           this.listViewImportResult.FullRowSelect = true;
           this.listViewImportResult.GridLines = true;
           this.listViewImportResult.MultiSelect = false;
           this.listViewImportResult.Name = "listViewImportResult";
           this.listViewImportResult.UseCompatibleStateImageBehavior = false;
           this.listViewImportResult.View = System.Windows.Forms.View.Details;
           // 
           // columnHeaderIndex
           // 
           resources.ApplyResources(this.columnHeaderIndex, "columnHeaderIndex");
           // 
           // columnHeaderUserName
           // 
           resources.ApplyResources(this.columnHeaderUserName, "columnHeaderUserName");
           // 
           // columnHeaderImportResult
           // 
           resources.ApplyResources(this.columnHeaderImportResult, "columnHeaderImportResult");
           // 
           // columnHeaderFailureReason
           // 
           resources.ApplyResources(this.columnHeaderFailureReason, "columnHeaderFailureReason");
           // 
           // ImportUsersResultViewer
           // 
           this.AccessibleDescription = null;
           this.AccessibleName = null;
           resources.ApplyResources(this, "$this");
           this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
           this.BackgroundImage = null;
           this.Controls.Add(this.groupBox1);
           this.Font = null;
           this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
           this.MaximizeBox = false;
           this.MinimizeBox = false;
           this.Name = "ImportUsersResultViewer";
           this.Load += new System.EventHandler(this.UsersImportResultViewer_Load);
           this.groupBox1.ResumeLayout(false);
           this.groupBoxSummary.ResumeLayout(false);
           this.groupBoxSummary.PerformLayout();
           this.ResumeLayout(false);

       }
   
       #endregion
    }
}
