namespace Obvilix.Console.MMC
{
	partial class CertificatesPropertiesControl
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button btn_ExportCertificate;
		private System.Windows.Forms.Label label_Certificate;
		private System.Windows.Forms.Label label_Export;

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CertificatesPropertiesControl));
			this.btn_ExportCertificate = new System.Windows.Forms.Button();
			this.label_Certificate = new System.Windows.Forms.Label();
			this.label_Export = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// btn_ExportCertificate
			// 
			resources.ApplyResources(this.btn_ExportCertificate, "btn_ExportCertificate");
			this.btn_ExportCertificate.Name = "btn_ExportCertificate";
			this.btn_ExportCertificate.UseVisualStyleBackColor = true;
			this.btn_ExportCertificate.Click += new System.EventHandler(this.btn_ExportCertificate_Click);
			// 
			// label_Certificate
			// 
			resources.ApplyResources(this.label_Certificate, "label_Certificate");
			this.label_Certificate.Name = "label_Certificate";
			// 
			// label_Export
			// 
			resources.ApplyResources(this.label_Export, "label_Export");
			this.label_Export.Name = "label_Export";
			// 
			// CertificatesPropertiesControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.label_Export);
			this.Controls.Add(this.label_Certificate);
			this.Controls.Add(this.btn_ExportCertificate);
			this.Name = "CertificatesPropertiesControl";
			this.ResumeLayout(false);
		}
	}
}
