/*
 * Composes a wake-on-LAN reminder email for the selected workstations and turns it into a mailto:
 * URL stored in m_sMessage. The constructor fills the read-only workstation list and builds a
 * "wks=" query of GUIDs, then loads the last template from the configured reminder file or falls
 * back to resource defaults. Sending replaces macros in the body, builds the URL, and checks its
 * length and characters, closing with OK only when no error is found. Templates are text files
 * whose optional first line starts with "Subject:", and the current template is written back to
 * the configured file whenever the form closes, whatever its result.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Obvilix.Console.Common;
using System.IO;
using Obvilix.Console.SDK;

using System.Collections.Generic;
using System.Text;

using Obvilix.Common.Services;

namespace Obvilix.Console.MMC
{
	public class WOLReminderEmail : Obvilix.Console.SDK.CoreForm
	{
		private CoreServiceClient CoreClient { get; set; }

		private IContainer components;
		private System.Windows.Forms.Button m_SaveTemplateBtn;
		private System.Windows.Forms.Button m_LoadTemplateBtn;
		private System.Windows.Forms.Button m_SendEmailBtn;
		private System.Windows.Forms.Button m_CancelBtn;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.TextBox m_EmailsTextbox;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox m_BodyTextbox;
		private System.Windows.Forms.TextBox m_WorkstationsTextbox;
		private System.Windows.Forms.Label label4;
		private string m_sSeparator = "; ";
		private System.Windows.Forms.Button m_LegendBtn;
		/// <summary>
		/// Built as "wks=" followed by comma-separated GUIDs, for example
		/// "wks=&lt;guid1&gt;,&lt;guid2&gt;" for two workstations, and appended after "?" to the
		/// web console URL.
		/// </summary>
		private string m_sWksIds = "";
		private System.Windows.Forms.TextBox m_SubjectTextbox;
		private System.Windows.Forms.Label label5;
		/// <summary>
		/// Maximum length, in characters, of the whole mailto string after newline escaping.
		/// </summary>
		private int m_iMaxLimit = 2000;

		//default values
		private string m_sEmailFullMacro = "%email-full%";
		private string m_sEmailMacro = "%email-recipient%";
		private string m_sComputerMacro = "%computer%";
		private string m_sWOLlinkMacro = "%WOLlink%";
		/// <summary>
		/// Marks the first line of a template file as the subject; it is stripped on load and
		/// written back on save rather than replaced in the body.
		/// </summary>
		private string m_sSubjectMacro = "Subject:";
		
		/// <summary>
		/// Assigned before validation, so it holds a finished message only when the dialog closes
		/// with OK.
		/// </summary>
		public string m_sMessage = "";

		public WOLReminderEmail(System.Collections.Generic.List< Obvilix.Console.SDK.WorkstationInfo > selectedWks, CoreServiceClient coreClient)
		{
			InitializeComponent();
            CoreClient = coreClient;

			foreach( Obvilix.Console.SDK.WorkstationInfo workstation in selectedWks )
			{
				if (m_WorkstationsTextbox.Text.Length > 0)
					m_WorkstationsTextbox.Text += m_sSeparator;

				m_WorkstationsTextbox.Text += workstation.DisplayName;

				// The first id gets the "wks=" prefix and each later one a comma.
				if ( m_sWksIds.Length > 0)
					m_sWksIds += ",";
				else
					m_sWksIds += "wks=";
				m_sWksIds += workstation.Id.guid.ToString();
			}

			// A saved template takes precedence; any read failure, including a missing or empty
			// file, falls back to the resource subject and a body built from the recipient and
			// link macros.
			if (!ReadFromTextFile(ConsoleConfig.WOLReminderFile))
			{
				m_BodyTextbox.Text = string.Format(ConsoleResourceMgr.GetString("tag_wol_DefaultMessage"), m_sEmailMacro, m_sWOLlinkMacro);
				m_SubjectTextbox.Text = ConsoleResourceMgr.GetString("tag_wol_DefaultSubject");
			}

			// select to non editable control to remove white border around button (Win 7 specific?)
			m_SendEmailBtn.Select();
		}

        //-----------------------------------------------------------------------
		//
		// Event handlers of this Form
		//
		//-----------------------------------------------------------------------
		#region Event Handlers

		private void m_SendEmailBtn_Click(object sender, System.EventArgs e)
		{
            var sErrorMsg = "";
            var body      = m_BodyTextbox.Text;

			// The link macro is required, but processing continues, and a later length or
			// character error replaces this message, so only one error is shown.
			if ( -1 == body.IndexOf(m_sWOLlinkMacro) )
				sErrorMsg = string.Format(ConsoleResourceMgr.GetString ("tag_wol_UseMacro"), m_sWOLlinkMacro);

            var sEmailRecipient = "";

			// email addresses need to be separated by comma
			if( m_EmailsTextbox.Text.Length > 0 )
			{
                var emails = m_EmailsTextbox.Text.Split(",;".ToCharArray());
				for (var i = 0; i < emails.Length; i++)
				{
                    var email = emails[i];

                    int index = email.IndexOf('@');
                    if(index != -1)
                        sEmailRecipient += email.Remove(index);
                    else
                        sEmailRecipient += email;

                    if (i != emails.Length -1)
                        sEmailRecipient += ",";
				}
			}

            var webConsoleConfig = CoreClient.Configuration.Core.WebConsole;

			// replace macros
			body = body.Replace(m_sEmailMacro, sEmailRecipient);
			// The full macro receives the address text exactly as typed.
			body = body.Replace(m_sEmailFullMacro, m_EmailsTextbox.Text);
			body = body.Replace(m_sComputerMacro, m_WorkstationsTextbox.Text);
			body = body.Replace(m_sWOLlinkMacro, webConsoleConfig.URL + "?" + m_sWksIds);

			
			// prepare url message
			m_sMessage = "mailto:" + m_EmailsTextbox.Text + "?";

			//separate subject
			if (m_SubjectTextbox.Text.Length > 0)
			{
				// Subject and body are not URL-encoded; only CRLF is escaped below, which is why
				// reserved characters are rejected afterwards.
				m_sMessage += "subject=" + m_SubjectTextbox.Text + "&";
			}

			m_sMessage += "body=" + body;

			// Replace new lines with Escape Sequences accepted in Url
			m_sMessage = m_sMessage.Replace("\r\n", "%0A");

			// check url length
			if (m_sMessage.Length > m_iMaxLimit)
				sErrorMsg = ConsoleResourceMgr.GetString ("tag_wol_EmailLimit");			
			else
			// check special characters in url message
			if (-1 != body.IndexOfAny("%&\"".ToCharArray()) ||
				-1 != m_SubjectTextbox.Text.IndexOfAny("?%&\"".ToCharArray()))
				sErrorMsg = ConsoleResourceMgr.GetString ("tag_wol_SpecialChars");

			// display error message
			if (sErrorMsg.Length > 0)
			{
				// Returning keeps the dialog open so the user can edit.
				MessageBox.Show(sErrorMsg, ConsoleResourceMgr.GetString("tag_ErrorMsgBoxTitle") );
				return;
			}

			// Closing raises FormClosed, which saves the template.
			DialogResult = System.Windows.Forms.DialogResult.OK;
			Close();
		}

		private void m_LegendBtn_Click(object sender, System.EventArgs e)
		{
			// The first placeholder lists all four macros and the second names the required link
			// macro.
			var sMessage = string.Format(ConsoleResourceMgr.GetString ("tag_wol_UseMacros"),
				m_sWOLlinkMacro + ", " + m_sComputerMacro + ", " + m_sEmailMacro + ", " + m_sEmailFullMacro,
				m_sWOLlinkMacro);

			MessageBox.Show (this, sMessage, ConsoleResourceMgr.GetString("tag_wol_LegendTitle"), MessageBoxButtons.OK);
		}

		private void m_LoadTemplateBtn_Click(object sender, System.EventArgs e)
		{
            var openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "txt files (*.txt)|*.txt";
			openFileDialog.RestoreDirectory = true ;

			if(openFileDialog.ShowDialog() == DialogResult.OK)
			{
				if(!ReadFromTextFile(openFileDialog.FileName))
				{
					MessageBox.Show(ConsoleResourceMgr.GetString("tag_wol_FailedOpenFile"));
				}
			}
		}

		/// <summary>
		/// Returns false on any exception. An empty file makes ReadLine return null, so IndexOf
		/// throws and the method returns false.
		/// </summary>
		private bool ReadFromTextFile(string sPath)
		{
			try
			{	
                using (var reader = new StreamReader(sPath))
                {
                    var line = reader.ReadLine();

                    // The subject is recognised only at position 0 of the first line; everything
                    // after that line becomes the body.
                    if (line.IndexOf(m_sSubjectMacro) == 0)
                    {
                        m_SubjectTextbox.Text = line.Remove(0, m_sSubjectMacro.Length);
                        m_BodyTextbox.Text = reader.ReadToEnd();
                    }
                    else
                    {  // if no subject, the subject box is cleared
                        m_SubjectTextbox.Clear();
                        m_BodyTextbox.Text = line;
                        // The line break is restored only when more text follows. For example,
                        // "Hi\r\nThere" loads as "Hi", NewLine, "There", while a file holding just
                        // "Hi" loads as "Hi".
                        m_BodyTextbox.Text += (reader.EndOfStream ? "" : Environment.NewLine) + reader.ReadToEnd();
                    }
                }				
			}
			catch (Exception)
			{
				return false;
			}

			return true;
		}

		private void m_SaveTemplateBtn_Click(object sender, System.EventArgs e)
		{
            var saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = "txt files (*.txt)|*.txt";
			saveFileDialog.RestoreDirectory = true ;

			if(saveFileDialog.ShowDialog() == DialogResult.OK)
			{
				if(!WriteToTextFile(saveFileDialog.FileName))
				{
					MessageBox.Show(ConsoleResourceMgr.GetString("tag_wol_FailedSaveFile"));
				}
			}
		}

		/// <summary>
		/// Overwrites the file as UTF-16 and writes the subject line only when a subject is set,
		/// matching the format ReadFromTextFile expects.
		/// </summary>
		private bool WriteToTextFile(string sPath)
		{
			try
			{	
				using (var writer = new StreamWriter(sPath, false, Encoding.Unicode))
				{
					// write subject + body of message
					if (m_SubjectTextbox.Text.Length > 0)
						writer.WriteLine(m_sSubjectMacro + m_SubjectTextbox.Text);

					writer.Write (m_BodyTextbox.Text);
				}			
			}
			catch (Exception)
			{
				return false;
			}

			return true;
		}

		private void OnClose(object sender, FormClosedEventArgs e)
		{
			// Runs on every close, including Cancel, and ignores the result, so a failed save goes
			// unreported.
			WriteToTextFile(ConsoleConfig.WOLReminderFile);

			return;
		}

		#endregion


		//-----------------------------------------------------------------------
		//
		// Windows Form Designer generated code
		//
		//-----------------------------------------------------------------------
		#region Windows Form Designer generated code

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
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


		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			var resources = new System.ComponentModel.ComponentResourceManager(typeof(WOLReminderEmail));
			this.m_SaveTemplateBtn = new System.Windows.Forms.Button();
			this.m_LoadTemplateBtn = new System.Windows.Forms.Button();
			this.m_SendEmailBtn = new System.Windows.Forms.Button();
			this.m_CancelBtn = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.m_WorkstationsTextbox = new System.Windows.Forms.TextBox();
			this.m_EmailsTextbox = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.m_BodyTextbox = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.m_LegendBtn = new System.Windows.Forms.Button();
			this.m_SubjectTextbox = new System.Windows.Forms.TextBox();
			this.label5 = new System.Windows.Forms.Label();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_SaveTemplateBtn
			// 
			resources.ApplyResources(this.m_SaveTemplateBtn, "m_SaveTemplateBtn");
			this.m_SaveTemplateBtn.Name = "m_SaveTemplateBtn";
			this.m_SaveTemplateBtn.UseVisualStyleBackColor = true;
			this.m_SaveTemplateBtn.Click += new System.EventHandler(this.m_SaveTemplateBtn_Click);
			// 
			// m_LoadTemplateBtn
			// 
			resources.ApplyResources(this.m_LoadTemplateBtn, "m_LoadTemplateBtn");
			this.m_LoadTemplateBtn.Name = "m_LoadTemplateBtn";
			this.m_LoadTemplateBtn.UseVisualStyleBackColor = true;
			this.m_LoadTemplateBtn.Click += new System.EventHandler(this.m_LoadTemplateBtn_Click);
			// 
			// m_SendEmailBtn
			// 
			resources.ApplyResources(this.m_SendEmailBtn, "m_SendEmailBtn");
			this.m_SendEmailBtn.Name = "m_SendEmailBtn";
			this.m_SendEmailBtn.UseVisualStyleBackColor = true;
			this.m_SendEmailBtn.Click += new System.EventHandler(this.m_SendEmailBtn_Click);
			// 
			// m_CancelBtn
			// 
			resources.ApplyResources(this.m_CancelBtn, "m_CancelBtn");
			this.m_CancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.m_CancelBtn.Name = "m_CancelBtn";
			this.m_CancelBtn.UseVisualStyleBackColor = true;
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// groupBox1
			// 
			resources.ApplyResources(this.groupBox1, "groupBox1");
			this.groupBox1.Controls.Add(this.m_WorkstationsTextbox);
			this.groupBox1.Controls.Add(this.m_EmailsTextbox);
			this.groupBox1.Controls.Add(this.label3);
			this.groupBox1.Controls.Add(this.label2);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.TabStop = false;
			// 
			// m_WorkstationsTextbox
			// 
			resources.ApplyResources(this.m_WorkstationsTextbox, "m_WorkstationsTextbox");
			this.m_WorkstationsTextbox.Name = "m_WorkstationsTextbox";
			this.m_WorkstationsTextbox.ReadOnly = true;
			// 
			// m_EmailsTextbox
			// 
			resources.ApplyResources(this.m_EmailsTextbox, "m_EmailsTextbox");
			this.m_EmailsTextbox.Name = "m_EmailsTextbox";
			// 
			// label3
			// 
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// m_BodyTextbox
			// 
			resources.ApplyResources(this.m_BodyTextbox, "m_BodyTextbox");
			this.m_BodyTextbox.Name = "m_BodyTextbox";
			// 
			// label4
			// 
			resources.ApplyResources(this.label4, "label4");
			this.label4.Name = "label4";
			// 
			// m_LegendBtn
			// 
			resources.ApplyResources(this.m_LegendBtn, "m_LegendBtn");
			this.m_LegendBtn.Name = "m_LegendBtn";
			this.m_LegendBtn.UseVisualStyleBackColor = true;
			this.m_LegendBtn.Click += new System.EventHandler(this.m_LegendBtn_Click);
			// 
			// m_SubjectTextbox
			// 
			resources.ApplyResources(this.m_SubjectTextbox, "m_SubjectTextbox");
			this.m_SubjectTextbox.Name = "m_SubjectTextbox";
			// 
			// label5
			// 
			resources.ApplyResources(this.label5, "label5");
			this.label5.Name = "label5";
			// 
			// WOLReminderEmail
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.m_SubjectTextbox);
			this.Controls.Add(this.m_LegendBtn);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.m_BodyTextbox);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.m_CancelBtn);
			this.Controls.Add(this.m_SendEmailBtn);
			this.Controls.Add(this.m_LoadTemplateBtn);
			this.Controls.Add(this.m_SaveTemplateBtn);
			this.Name = "WOLReminderEmail";
			this.TopMost = true;
			this.FormClosed += new FormClosedEventHandler(OnClose);
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
