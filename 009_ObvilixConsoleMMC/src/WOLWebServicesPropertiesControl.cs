/*
 * A property page control that edits a WebConsoleConfiguration for the WOL web console and the
 * wakeup API. Data and services come through the owner page: WebConfiguration, CoreClient,
 * ConsoleSnapin and its Dirty flag. RefreshData copies the configuration into the controls.
 * Clicking either enable checkbox may run CreateNewWebSite, which checks the port and then opens
 * WebConsoleCreatorForm through ConfigureWebConsole. IsWakeupServiceEnabled tells that path which
 * feature to turn back off when the user cancels or an error occurs. ApplyChanges writes the
 * control values back and assigns the whole configuration to CoreClient.Configuration.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using Microsoft.ManagementConsole;
using Obvilix.Console.Common;
using Obvilix.Server.WebConsole;
using Obvilix.Common.Services;
using System.IO;
namespace Obvilix.Console.MMC
{
    public class WOLWebServicesPropertiesControl : System.Windows.Forms.UserControl
    {
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.CheckBox checkBoxAllManagedWks;
        private System.Windows.Forms.CheckBox checkBoxEnableWol;
        private System.Windows.Forms.Button btnCopyWakeupAPIUrl;
        private System.Windows.Forms.CheckBox checkBoxEnableWakeupAPI;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.TextBox textBoxWakeupAPIURL;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Button btnCopy;
        private System.Windows.Forms.TextBox textBoxWebURL;
        private System.Windows.Forms.NumericUpDown numericPortNumber;
        /// <summary>
        /// Every property and handler here dereferences this field, so it must be non-null; the
        /// constructor always sets it.
        /// </summary>
        private WOLWebServiceProperties m_OwnerPropertyPage = null;
        private Tracing m_tracer;
        /// <summary>
        /// Set to false by the WOL click handler and to true by the wakeup click handler, just
        /// before CreateNewWebSite runs. ConfigureWebConsole and the catch blocks in
        /// CreateNewWebSite read it to choose between reverting Enable and reverting
        /// WakeupApiEnabled.
        /// </summary>
        private bool IsWakeupServiceEnabled = false;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Reads through the owner page on every access, so all edits go straight to the
        /// configuration object the owner holds.
        /// </summary>
        internal WebConsoleConfiguration WebConsole
        {
            get
            {
                return m_OwnerPropertyPage.WebConfiguration;
            }
        }


        internal Obvilix.Console.MMC.CoreServiceClient CoreClient
        {
            get
            {
                return m_OwnerPropertyPage.CoreClient;
            }
        }

        /// <summary>
        /// InitializeComponent runs while m_OwnerPropertyPage is still null. The designer code sets
        /// Checked and Value before it attaches the event handlers, so none of the Dirty-setting
        /// handlers fire at that point.
        /// </summary>
        public WOLWebServicesPropertiesControl(WOLWebServiceProperties ownerPropertyPage)
        {
            this.InitializeComponent();
            m_OwnerPropertyPage = ownerPropertyPage;
            m_tracer = new Tracing("ConsoleSnapin", "WOLWebServicesPropertiesControl");
        }

        /// <summary>
        /// Setting Value and Checked here raises ValueChanged and CheckedChanged, and those
        /// handlers mark the page dirty. Dirty is therefore reset last, and any exception from that
        /// setter is ignored. NumericUpDown.Value throws ArgumentOutOfRangeException if PortNumber
        /// lies outside the 81 to 65535 range set in the designer.
        /// </summary>
        internal void RefreshData()
        {
            this.checkBoxEnableWol.Checked =  SynchronizeCheckBoxEnableWol();
            this.checkBoxEnableWakeupAPI.Checked = SynchronizeCheckBoxEnableWakeup();
            SetUrlTextField();
            this.numericPortNumber.Value = WebConsole.PortNumber;
            this.checkBoxAllManagedWks.Checked = WebConsole.ShowAllManagedWorkstations;
            SetStatusForAllControls();
            try
            {
                m_OwnerPropertyPage.Dirty = false;
            }
            catch
            {
            }
        }

        /// <summary>
        /// The wakeup URL box is written only when the web URL is non-empty. When the web URL is
        /// empty, the wakeup box keeps its current text.
        /// </summary>
        private void SetUrlTextField()
        {
            if (WebConsole.URL == null || WebConsole.URL == string.Empty)
            {
                textBoxWebURL.Text = string.Empty;
            }
            else
            {
                textBoxWebURL.Text = WebConsole.URL;

                if (WebConsole.WakeupApiURL == null || WebConsole.WakeupApiURL == string.Empty)
                {
                    textBoxWakeupAPIURL.Text = string.Empty;
                }
                else
                {
                    textBoxWakeupAPIURL.Text = WebConsole.WakeupApiURL;
                }
            }

        }

        private bool SynchronizeCheckBoxEnableWol()
        {
            return WebConsole.Enable;
        }

        private bool SynchronizeCheckBoxEnableWakeup()
        {
            return WebConsole.WakeupApiEnabled;
        }

        /// <summary>
        /// The port is queried only when the spinner differs from the stored value. For example,
        /// with 81 stored and 8080 entered, IsPortAvailable(8080) is called. If that returns false
        /// but WebConsole.Created is true, the port is still accepted. A rejection shows a warning
        /// box and returns false.
        /// </summary>
        public bool CheckPortNumber()
        {
            bool res;
            if (WebConsole.PortNumber != (int)this.numericPortNumber.Value)
            {
                res = CoreClient.Configuration.IsPortAvailable((int)this.numericPortNumber.Value);
                res = res || WebConsole.Created;

                if (res == false)
                {
                    string MessageTitle = ConsoleResourceMgr.GetString("tag_pp_TitleErrorMsg");
                    string ErrorMessage = ConsoleResourceMgr.GetString("tag_pp_PortNumberTaken");
                    m_OwnerPropertyPage.ConsoleSnapin.ShowMessageBox(ErrorMessage, MessageTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            else //port number unchanged. nothing to check
            {
                res = true;
            }

            return res;
        }

        // we may change the port number when configuring the web site
        public void SetPortNumber()
        {
            WebConsole.PortNumber = (int)this.numericPortNumber.Value;
        }

        /// <summary>
        /// If the dialog is cancelled, only the feature that started the creation is switched off,
        /// in both the configuration and its checkbox, and false is returned. On OK, the show-all
        /// setting, the port and the feature-specific fields are copied into the configuration.
        /// </summary>
        private bool ConfigureWebConsole()
        {
            WebConsoleCreatorForm dlg = new WebConsoleCreatorForm(this.m_OwnerPropertyPage.CoreClient, this.WebConsole, this.IsWakeupServiceEnabled);

            //show the user settings so user can do the modifications
            DialogResult res = m_OwnerPropertyPage.ConsoleSnapin.ShowDialog(dlg);
            // Any result other than OK, including Cancel or closing the window, counts as a
            // cancellation.
            if (res != DialogResult.OK)
            {
                if (!IsWakeupServiceEnabled)
                {
                    this.WebConsole.Enable = false;
                    this.checkBoxEnableWol.Checked = false;
                }
                else
                {
                    this.WebConsole.WakeupApiEnabled = false;
                    this.checkBoxEnableWakeupAPI.Checked = false;
                }
                SetStatusForAllControls();
                return false;
            }

            SetStatusForAllControls();
            ProcesWebPageConfigurationCtrl();

            if (!IsWakeupServiceEnabled)
            {
                WebConsole.Enable = checkBoxEnableWol.Checked;
                textBoxWebURL.Text = GetURLAddress();
            }
            else
            {
                WebConsole.WakeupApiEnabled = false;
                textBoxWakeupAPIURL.Text = WebConsole.WakeupApiURL;
            }


            // The port is written on both paths, which skips the availability check that
            // CheckPortNumber performs in ApplyChanges.
            WebConsole.PortNumber = (int)this.numericPortNumber.Value;
            WebConsole.ShowAllManagedWorkstations = checkBoxAllManagedWks.Checked;
            return true;
        }

        /// <summary>
        /// Only the port change depends on CheckPortNumber, which may show a warning box. The
        /// Enable, ShowAllManagedWorkstations and WakeupApiEnabled values are written whether or
        /// not the port passes. The assignment to CoreClient.Configuration comes last so that it
        /// carries every edit made above.
        /// </summary>
        public void ApplyChanges()
        {
            //save port number change
            if (CheckPortNumber())
            {
                SetPortNumber();
                textBoxWebURL.Text = GetURLAddress();
                textBoxWakeupAPIURL.Text = WebConsole.WakeupApiURL;
            }

            ProcesWebPageConfigurationCtrl();           

            WebConsole.Enable = checkBoxEnableWol.Checked;

            if (WebConsole.ShowAllManagedWorkstations != checkBoxAllManagedWks.Checked)
            {
                WebConsole.ShowAllManagedWorkstations = checkBoxAllManagedWks.Checked;
            }

            WebConsole.WakeupApiEnabled = checkBoxEnableWakeupAPI.Checked;

            CoreClient.Configuration.WebConsole = WebConsole;
        }

        /// <summary>
        /// Returns true when neither feature is checked, since there is nothing to create. It also
        /// returns true when CheckPortNumber rejects the port, because control then falls through
        /// to the final return. Only FileNotFoundException and ApplicationException are handled
        /// here; any other exception propagates to the click handler that called this method.
        /// </summary>
        internal bool CreateNewWebSite()
        {
            
            if (this.checkBoxEnableWol.Checked || this.checkBoxEnableWakeupAPI.Checked)
            {
                if (CheckPortNumber())
                {
                    try
                    {  
                            return ConfigureWebConsole();                                        
                    }
                    //when uninstaller component does not exist. this is an internal error 
                    catch (FileNotFoundException fnfe)
                    {
                        if (!IsWakeupServiceEnabled)
                        {
                            this.WebConsole.Enable = false;
                            this.checkBoxEnableWol.Checked = false;
                        }
                        else
                        {
                            this.WebConsole.WakeupApiEnabled = false;
                            this.checkBoxEnableWakeupAPI.Checked = false;
                        }
                        SetStatusForAllControls();
                        m_tracer.Error(fnfe);

                        string ErrorMessage = ConsoleResourceMgr.GetString("tag_lhpp_WOL_Web_Service_Missing_DLL");
                        string MessageTitle = ConsoleResourceMgr.GetString("tag_pp_TitleErrorMsg");
                        m_OwnerPropertyPage.ConsoleSnapin.ShowMessageBox(ErrorMessage, MessageTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                    catch (ApplicationException ae)
                    {  
                        if (!IsWakeupServiceEnabled)
                        {
                            this.WebConsole.Enable = false;
                            this.checkBoxEnableWol.Checked = false;
                        }
                        else
                        {
                            this.WebConsole.WakeupApiEnabled = false;
                            this.checkBoxEnableWakeupAPI.Checked = false;
                        }
                        SetStatusForAllControls();
                        m_tracer.Error(ae);
                        return false;
                    }
                }
            }
            return true;

        }

        private string GetURLAddress()
        {
            return WebConsole.URL;


        }

        /// <summary>
        /// Both URL text boxes are always disabled, so they serve only as display fields. The port
        /// spinner is enabled when either feature is checked. The all-workstations checkbox and the
        /// web URL copy button follow the WOL checkbox. The wakeup copy button follows the wakeup
        /// checkbox.
        /// </summary>
        private void SetStatusForAllControls()
        {

            textBoxWebURL.Enabled = false; 

            if (this.checkBoxEnableWol.Checked || this.checkBoxEnableWakeupAPI.Checked)
                this.numericPortNumber.Enabled = true;
            else
                this.numericPortNumber.Enabled = false;


            if (checkBoxEnableWol.Checked)    
            {
                this.checkBoxAllManagedWks.Enabled = true;        
                this.btnCopy.Enabled = true;
            }
            else
            {
                checkBoxAllManagedWks.Enabled = false;                
                this.btnCopy.Enabled = false;
            }

            //textboxwakup
            textBoxWakeupAPIURL.Enabled = false;
            this.btnCopyWakeupAPIUrl.Enabled = checkBoxEnableWakeupAPI.Checked;

        }

        /// <summary>
        /// A CheckBox toggles Checked before it raises Click, so Checked already holds the new
        /// state here. Unchecking only marks the page dirty and does not recompute which controls
        /// are enabled.
        /// </summary>
        private void checkBoxEnableWol_Click(object sender, System.EventArgs e)
        {         
            m_OwnerPropertyPage.Dirty = true;
            if (checkBoxEnableWol.Checked)
            {
                SetStatusForAllControls();

                // When ASP.NET is not enabled, the creation dialog runs. When it is enabled, the
                // console is initialized directly if it is either unmapped or mapped but not yet
                // created; nothing happens when it is both mapped and created.
                if (WebConsole.AspNetEnabled == false)
                {
                    try
                    {
                        IsWakeupServiceEnabled = false;
                        bool isWebsiteCreated = CreateNewWebSite();

                        // Dirty follows the result of CreateNewWebSite, so a cancelled dialog
                        // leaves the page clean.
                        m_OwnerPropertyPage.Dirty = isWebsiteCreated;
                    }
                    //when uninstaller component does not exist. this is an internal error
                    catch (FileNotFoundException fnfe)
                    {
                        string ErrorMessage = ConsoleResourceMgr.GetString("tag_lhpp_WOL_Web_Service_Missing_DLL");
                        string MessageTitle = ConsoleResourceMgr.GetString("tag_pp_TitleErrorMsg");
                        m_OwnerPropertyPage.ConsoleSnapin.ShowMessageBox(ErrorMessage, MessageTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        this.WebConsole.Enable = false;
                        this.checkBoxEnableWol.Checked = false;
                        SetStatusForAllControls();
                        m_tracer.Error(fnfe);
                        m_OwnerPropertyPage.Dirty = false;
                    }
                    catch (Exception ex)
                    {
                        this.WebConsole.Enable = false;
                        this.checkBoxEnableWol.Checked = false;
                        SetStatusForAllControls();
                        m_OwnerPropertyPage.Dirty = false;
                        m_tracer.Error(ex);
                    }
                }
                else
                {
                    //need to configure web site
                    if (!WebConsole.Mapped)
                    {
                        //setup module mapping
                        CoreClient.Configuration.InitializeWebWolConsole(WebConsole);
                    }
                    else
                    {
                        if (!WebConsole.Created)
                        {
                            //configure virtual dir
                            CoreClient.Configuration.InitializeWebWolConsole(WebConsole);
                        }
                    }
                }   //else apsnet
            }
        }

        private void checkBoxMustLogin_CheckedChanged(object sender, System.EventArgs e)
        {
            m_OwnerPropertyPage.Dirty = true;
        }

        private void checkBoxWksInURL_CheckedChanged(object sender, System.EventArgs e)
        {
            m_OwnerPropertyPage.Dirty = true;
        }

        private void checkBoxAllManagedWks_CheckedChanged(object sender, System.EventArgs e)
        {
            m_OwnerPropertyPage.Dirty = true;
        }

        private void textBoxWebURL_TextChanged(object sender, System.EventArgs e)
        {
            m_OwnerPropertyPage.Dirty = true;
        }

        private void numericPortNumber_ValueChanged(object sender, System.EventArgs e)
        {
            m_OwnerPropertyPage.Dirty = true;
        }



        /// <summary>
        /// The only setting copied from the controls here is the all-workstations flag.
        /// </summary>
        private void ProcesWebPageConfigurationCtrl()
        {
            WebConsole.ShowAllManagedWorkstations = checkBoxAllManagedWks.Checked;                 
        }

        private void btnCopy_Click(object sender, System.EventArgs e)
        {
            System.Windows.Forms.Clipboard.SetDataObject(textBoxWebURL.Text);
        }

        private void btnCopyWakeupAPIUrl_Click(object sender, EventArgs e)
        {
            Clipboard.SetDataObject(textBoxWakeupAPIURL.Text);
        }

        /// <summary>
        /// AspNetEnabled is switched on first whenever IIS is installed, which decides the branch
        /// below. The InitializeWakeupService calls do not look at the checkbox state, so they also
        /// run when the user unchecks the box.
        /// </summary>
        private void checkBoxEnableWakeupAPI_Click(object sender, EventArgs e)
        {
            if (CoreClient.Configuration.IsIISInstalled() && WebConsole.AspNetEnabled == false)
                WebConsole.AspNetEnabled = true;

            SetStatusForAllControls();
            m_OwnerPropertyPage.Dirty = true;
            // With ASP.NET still off, an existing site only gets its wakeup mapping when it is
            // missing. Without a site, checking the box starts the creation dialog in wakeup mode.
            if (WebConsole.AspNetEnabled == false)
            {
                if (WebConsole.Created)
                {
                    //need to configure web site
                    if (!WebConsole.WakeupApiMapped)
                    {
                        //setup module mapping
                        CoreClient.Configuration.InitializeWakeupService(WebConsole);
                    }
                }
                else
                {
                    if (checkBoxEnableWakeupAPI.Checked)
                    {
                        try
                        {
                            if (!WebConsole.Created)
                            {
                                this.IsWakeupServiceEnabled = true;
                                bool isWebsiteCreated = CreateNewWebSite();

                                m_OwnerPropertyPage.Dirty = isWebsiteCreated;
                            }
                        }
                        //when uninstaller component does not exist. this is an internal error
                        catch (FileNotFoundException fnfe)
                        {
                            string ErrorMessage = ConsoleResourceMgr.GetString("tag_lhpp_WOL_Web_Service_Missing_DLL");
                            string MessageTitle = ConsoleResourceMgr.GetString("tag_pp_TitleErrorMsg");
                            m_OwnerPropertyPage.ConsoleSnapin.ShowMessageBox(ErrorMessage, MessageTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                            this.WebConsole.WakeupApiEnabled = false;
                            this.checkBoxEnableWakeupAPI.Checked = false;
                            SetStatusForAllControls();
                            m_tracer.Error(fnfe);
                            m_OwnerPropertyPage.Dirty = false;
                        }
                        catch (Exception ex)
                        {
                            this.WebConsole.WakeupApiEnabled = false;
                            this.checkBoxEnableWakeupAPI.Checked = false;
                            SetStatusForAllControls();
                            m_OwnerPropertyPage.Dirty = false;
                            m_tracer.Error(ex);
                        }
                    }
                }

            }  //if aspnetenabled
            else
            {
                // With ASP.NET on, the wakeup service is initialized whenever either the mapping
                // or the site is missing.
                if (!WebConsole.WakeupApiMapped || !WebConsole.Created)
                {
                    CoreClient.Configuration.InitializeWakeupService(WebConsole);
                }
            }
        }

        /// <summary>
        /// Disposes the designer's components container only when disposing is true, that is, when
        /// called from Dispose() rather than from a finalizer.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WOLWebServicesPropertiesControl));
            this.label2 = new System.Windows.Forms.Label();
            this.checkBoxAllManagedWks = new System.Windows.Forms.CheckBox();
            this.checkBoxEnableWol = new System.Windows.Forms.CheckBox();
            this.btnCopyWakeupAPIUrl = new System.Windows.Forms.Button();
            this.checkBoxEnableWakeupAPI = new System.Windows.Forms.CheckBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.textBoxWakeupAPIURL = new System.Windows.Forms.TextBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.btnCopy = new System.Windows.Forms.Button();
            this.textBoxWebURL = new System.Windows.Forms.TextBox();
            this.numericPortNumber = new System.Windows.Forms.NumericUpDown();
            this.groupBox3.SuspendLayout();
            this.groupBox2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericPortNumber)).BeginInit();
            this.SuspendLayout();
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // checkBoxAllManagedWks
            // 
            resources.ApplyResources(this.checkBoxAllManagedWks, "checkBoxAllManagedWks");
            this.checkBoxAllManagedWks.Checked = true;
            this.checkBoxAllManagedWks.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxAllManagedWks.Name = "checkBoxAllManagedWks";
            this.checkBoxAllManagedWks.UseVisualStyleBackColor = true;
            this.checkBoxAllManagedWks.CheckedChanged += new System.EventHandler(this.checkBoxAllManagedWks_CheckedChanged);
            // 
            // checkBoxEnableWol
            // 
            resources.ApplyResources(this.checkBoxEnableWol, "checkBoxEnableWol");
            this.checkBoxEnableWol.Checked = true;
            this.checkBoxEnableWol.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxEnableWol.Name = "checkBoxEnableWol";
            this.checkBoxEnableWol.UseVisualStyleBackColor = true;
            this.checkBoxEnableWol.Click += new System.EventHandler(this.checkBoxEnableWol_Click);
            // 
            // btnCopyWakeupAPIUrl
            // 
            resources.ApplyResources(this.btnCopyWakeupAPIUrl, "btnCopyWakeupAPIUrl");
            this.btnCopyWakeupAPIUrl.Name = "btnCopyWakeupAPIUrl";
            this.btnCopyWakeupAPIUrl.UseVisualStyleBackColor = true;
            this.btnCopyWakeupAPIUrl.Click += new System.EventHandler(this.btnCopyWakeupAPIUrl_Click);
            // 
            // checkBoxEnableWakeupAPI
            // 
            resources.ApplyResources(this.checkBoxEnableWakeupAPI, "checkBoxEnableWakeupAPI");
            this.checkBoxEnableWakeupAPI.Checked = true;
            this.checkBoxEnableWakeupAPI.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxEnableWakeupAPI.Name = "checkBoxEnableWakeupAPI";
            this.checkBoxEnableWakeupAPI.UseVisualStyleBackColor = true;
            this.checkBoxEnableWakeupAPI.Click += new System.EventHandler(this.checkBoxEnableWakeupAPI_Click);
            // 
            // groupBox3
            // 
            resources.ApplyResources(this.groupBox3, "groupBox3");
            this.groupBox3.Controls.Add(this.btnCopyWakeupAPIUrl);
            this.groupBox3.Controls.Add(this.checkBoxEnableWakeupAPI);
            this.groupBox3.Controls.Add(this.textBoxWakeupAPIURL);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.TabStop = false;
            // 
            // textBoxWakeupAPIURL
            // 
            resources.ApplyResources(this.textBoxWakeupAPIURL, "textBoxWakeupAPIURL");
            this.textBoxWakeupAPIURL.Name = "textBoxWakeupAPIURL";
            this.textBoxWakeupAPIURL.ReadOnly = true;
            // 
            // groupBox2
            // 
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.Controls.Add(this.checkBoxAllManagedWks);
            this.groupBox2.Controls.Add(this.checkBoxEnableWol);
            this.groupBox2.Controls.Add(this.btnCopy);
            this.groupBox2.Controls.Add(this.textBoxWebURL);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
            // 
            // btnCopy
            // 
            resources.ApplyResources(this.btnCopy, "btnCopy");
            this.btnCopy.Name = "btnCopy";
            this.btnCopy.UseVisualStyleBackColor = true;
            this.btnCopy.Click += new System.EventHandler(this.btnCopy_Click);
            // 
            // textBoxWebURL
            // 
            resources.ApplyResources(this.textBoxWebURL, "textBoxWebURL");
            this.textBoxWebURL.Name = "textBoxWebURL";
            this.textBoxWebURL.ReadOnly = true;
            // 
            // numericPortNumber
            // 
            resources.ApplyResources(this.numericPortNumber, "numericPortNumber");
            this.numericPortNumber.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.numericPortNumber.Minimum = new decimal(new int[] {
            81,
            0,
            0,
            0});
            this.numericPortNumber.Name = "numericPortNumber";
            this.numericPortNumber.Value = new decimal(new int[] {
            81,
            0,
            0,
            0});
            this.numericPortNumber.ValueChanged += new System.EventHandler(this.numericPortNumber_ValueChanged);
            // 
            // WOLWebServicesPropertiesControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.label2);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.numericPortNumber);
            this.Name = "WOLWebServicesPropertiesControl";
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericPortNumber)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
