/*
 * Shows the two license keys held in a server configuration object, each in its own group box with
 * its license type and expiry text, and lets the user replace either key or the customization
 * code. On load, each stored key is decrypted and checked by IsLicenseKeyValid. The license type
 * it returns then picks the localized labels to show. The Edit buttons open a license dialog and
 * copy its key, type and expiry into the same labels. Every accepted change sets flags on the
 * owning ServerProperties page. That page then reads the new values back through
 * EnterPriseLicenseKey, ServerLicenseKey and CustomizationCode.
 */
using System;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using Microsoft.ManagementConsole;

using Obvilix.Console.SDK;
using Obvilix.Console.Common;

namespace Obvilix.Console.MMC.PropertyPages
{
    public class ServerPropertiesControl : System.Windows.Forms.UserControl
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label lblVersion;
        private System.Windows.Forms.GroupBox grpBxEnt;
        private System.Windows.Forms.Label lblLicenseKey_Ent;
        private System.Windows.Forms.Label lblExipryDate_Ent;
        private System.Windows.Forms.Label lblExpiresOn_Ent;
        private System.Windows.Forms.Button btnEdit_Ent;
        private System.Windows.Forms.TextBox txbxLicense_Ent;
        private System.Windows.Forms.Label lblLicenseType_Ent;
        private System.Windows.Forms.GroupBox grpBxServer;
        private System.Windows.Forms.Button btnEdit_Server;
        private System.Windows.Forms.TextBox txtBxLicense_Server;
        private System.Windows.Forms.Label lblLicenseKey_Server;
        private System.Windows.Forms.Label lblExpiryDate_Server;
        private System.Windows.Forms.Label lblExpiresOn_Server;
        private System.Windows.Forms.Label lblLicenseType_Server;
        private System.Windows.Forms.Button btnCustomizationCode;
        
        /// <summary>
        /// Source of the stored, encrypted license keys and the object handed to the customization
        /// dialog; it may be null, in which case both license groups stay blank on load.
        /// </summary>
        private DFLoadinServerConfiguration m_serverConfiguration = null;
        /// <summary>
        /// Owning property page; this control only sets its ApplyEnabled and modified flags and
        /// never saves anything itself.
        /// </summary>
        private ServerProperties m_ownerPropertyPage;
        private Tracing m_tracer;
        /// <summary>
        /// Version text appended to the version label on load; it is set after the constructor's
        /// localization step, so it cannot be applied there.
        /// </summary>
        private string m_strVersion = "";
        /// <summary>
        /// Console used to show the license dialogs so they open through the console's own
        /// ShowDialog rather than directly.
        /// </summary>
        private Obvilix.Console.SDK.ICoreConsole m_ownerConsole = null;
        public ServerPropertiesControl(Obvilix.Console.SDK.ICoreConsole i_console, ServerProperties ownerPropertyPage, string i_strVersion, DFLoadinServerConfiguration i_serverConfiguration)
        {
            // Controls must exist before SetLocalizedString runs, because it assigns to their Text
            // properties and would hit null fields otherwise.
            InitializeComponent();
            SetLocalizedString();
            m_ownerPropertyPage = ownerPropertyPage;
            m_serverConfiguration = i_serverConfiguration;
            m_strVersion = i_strVersion;
            m_ownerConsole = i_console;
            m_tracer = new Tracing("Deep Freeze Loadin", "ServerPropertiesControl");
        }

       
        /// <summary>
        /// Replaces the designer's hard-coded captions with resource strings; the version label
        /// gets only its prefix here, and the version number is added in the Load handler.
        /// </summary>
        private void SetLocalizedString()
        {
            lblVersion.Text = DFLoadinResourceMgr.GetString("tag_LicenseProperyDlg_lblVersion");
            grpBxEnt.Text = DFLoadinResourceMgr.GetString("tag_LicenseProperyDlg_grpbxEnt");
            lblLicenseKey_Ent.Text = DFLoadinResourceMgr.GetString("tag_LicenseProperyDlg_lblLicenseKey_Ent");
            lblExpiresOn_Ent.Text = DFLoadinResourceMgr.GetString("tag_LicenseProperyDlg_lblExpiresOn");
            btnEdit_Ent.Text = DFLoadinResourceMgr.GetString("tag_LicenseProperyDlg_btnEdit_Ent");
            grpBxServer.Text = DFLoadinResourceMgr.GetString("tag_LicenseProperyDlg_grpBxServert");
            lblLicenseKey_Server.Text = DFLoadinResourceMgr.GetString("tag_LicenseProperyDlg_lblLicenseKey_Server");
            lblExpiresOn_Server.Text = DFLoadinResourceMgr.GetString("tag_LicenseProperyDlg_lblExpiresOn");
            btnEdit_Server.Text = DFLoadinResourceMgr.GetString("tag_LicenseProperyDlg_btnEdit_Server"); 
            btnCustomizationCode.Text = DFLoadinResourceMgr.GetString("tag_LicenseProperyDlg_btnCustomizationCode"); 
        }
       
        /// <summary>
        /// Runs once when the control is first shown, so the license labels are filled from the
        /// configuration captured in the constructor.
        /// </summary>
        private void ServerPropertiesControl_Load(object sender, System.EventArgs e)
        {
            UpdateStatusForEnterpriseServerLicense();
            // Uses += so the label reads as the localized prefix followed by the version, for
            // example a prefix of "Version: " plus "7.3" gives "Version: 7.3".
            lblVersion.Text += m_strVersion;
        }

        #region Refresh data
        internal void RefreshData(bool i_bOnCancel)
        {
        }
        #endregion

        #region License operation
        /// <summary>
        /// Handles the two keys independently: a missing configuration, an empty key or a failed
        /// decryption leaves only that group's text box and labels empty, and the other group is
        /// still filled.
        /// </summary>
        private void UpdateStatusForEnterpriseServerLicense()
        {
            if ((null != m_serverConfiguration) && (!string.IsNullOrEmpty(m_serverConfiguration.DFEnterpriseLicenseKey)))
            {
                string strDecrypted = ""; 
                // The stored key is encrypted, so only the decrypted text is validated and shown.
                if (MsiHelper.DecryptString(m_serverConfiguration.DFEnterpriseLicenseKey, ref strDecrypted))
                {
                    UpgradeEnterpriseStatus(strDecrypted);
                }
            }
           
            if ((null != m_serverConfiguration) && (!string.IsNullOrEmpty(m_serverConfiguration.DFServerLicenseKey)))
            {
                string strDecrypted = "";
                if (MsiHelper.DecryptString(m_serverConfiguration.DFServerLicenseKey, ref strDecrypted))
                {
                    UpgradeServerStatus(strDecrypted);
                }
            }
        }

        /// <summary>
        /// Fills the first group from a decrypted key; if the key is valid under neither product
        /// code, no control is changed.
        /// </summary>
        private void UpgradeEnterpriseStatus(string i_strLicenseKey)
        {
            string strExpiryDate = "";
            bool bIsLicenseExpired = false;
            // Starting value that matches none of the display branches below, so an unrecognized
            // type reported as valid still fills the text box but leaves the type and expiry
            // labels untouched.
            Lic_LicenseKeyType licenseKeyType = Lic_LicenseKeyType.Lic_LT_First;
            // The || short-circuits: the second product code is tried only when the key fails
            // under the first, and the outputs of whichever call succeeded drive the labels.
            if (IsLicenseKeyValid(i_strLicenseKey, DFLoadInConstants.GarteLixId, ref licenseKeyType, 
                                                    ref strExpiryDate, ref bIsLicenseExpired) ||
                IsLicenseKeyValid(i_strLicenseKey, "DFK", ref licenseKeyType,
                                                    ref strExpiryDate, ref bIsLicenseExpired))
            {
                txbxLicense_Ent.Text = i_strLicenseKey;
                // An expired key shows the evaluation type text plus the expired text, whatever
                // type the helper reported.
                if (bIsLicenseExpired)
                {
                    lblLicenseType_Ent.Text = DFLoadinResourceMgr.GetString("tag_ahi_License_Eval");
                    lblExipryDate_Ent.Text = DFLoadinResourceMgr.GetString("tag_About_Expired");
                }
                else
                {
                    // Evaluation and subscription types show the formatted expiry date; full and
                    // not-for-resale types show a fixed text instead of a date.
                    if (licenseKeyType == Lic_LicenseKeyType.Lic_LT_Eval)
                    {
                        lblExipryDate_Ent.Text = strExpiryDate;
                        lblLicenseType_Ent.Text = DFLoadinResourceMgr.GetString("tag_ahi_License_Eval");
                    }
                    else if ((Lic_LicenseKeyType)(licenseKeyType) == Lic_LicenseKeyType.Lic_LT_Standard)
                    {
                        lblLicenseType_Ent.Text = DFLoadinResourceMgr.GetString("tag_ahi_License_Full");
                        lblExipryDate_Ent.Text = DFLoadinResourceMgr.GetString("tag_About_FullLicenInfo");
                    }
                    else if ((Lic_LicenseKeyType)(licenseKeyType) == Lic_LicenseKeyType.Lic_LT_NotForResale)
                    {
                        lblLicenseType_Ent.Text = DFLoadinResourceMgr.GetString("tag_ahi_License_NotForResale");
                        lblExipryDate_Ent.Text = DFLoadinResourceMgr.GetString("tag_About_FullLicenInfo");
                    }
                    else if ((Lic_LicenseKeyType)(licenseKeyType) == Lic_LicenseKeyType.Lic_LT_Subscription)
                    {
                        lblLicenseType_Ent.Text = DFLoadinResourceMgr.GetString("tag_ahi_License_Subscription");
                        lblExipryDate_Ent.Text = strExpiryDate;
                    }
                    else if ((Lic_LicenseKeyType)(licenseKeyType) == Lic_LicenseKeyType.Lic_LT_Subscription_Eval)
                    {
                        lblLicenseType_Ent.Text = DFLoadinResourceMgr.GetString("tag_lt_SubscriptionEval");
                        lblExipryDate_Ent.Text = strExpiryDate;
                    }
                    else if ((Lic_LicenseKeyType)(licenseKeyType) == Lic_LicenseKeyType.Lic_LT_Subscription_NotForReseal)
                    {
                        lblLicenseType_Ent.Text = DFLoadinResourceMgr.GetString("tag_lt_SubscriptionNotForResale");
                        lblExipryDate_Ent.Text = strExpiryDate;
                    }
                    else if ((Lic_LicenseKeyType)(licenseKeyType) == Lic_LicenseKeyType.Lic_LT_Standard)
                    {
                        lblLicenseType_Ent.Text = DFLoadinResourceMgr.GetString("tag_ahi_License_Full");
                        lblExipryDate_Ent.Text = DFLoadinResourceMgr.GetString("tag_About_FullLicenInfo");
                    }   
                }
            } 
        }
       
        /// <summary>
        /// Same mapping as UpgradeEnterpriseStatus but for the second group, checking the key
        /// against a single product code only.
        /// </summary>
        private void UpgradeServerStatus(string i_strLicenseKey)
        {
            string strExpiryDate = "";
            bool bIsLicenseExpired = false;
            
            Lic_LicenseKeyType licenseKeyType = Lic_LicenseKeyType.Lic_LT_First;
            if (IsLicenseKeyValid(i_strLicenseKey, "DSE", ref licenseKeyType,
                                                            ref strExpiryDate, ref bIsLicenseExpired))
            {
                txtBxLicense_Server.Text = i_strLicenseKey;
                if (bIsLicenseExpired)
                {
                    lblLicenseType_Server.Text = DFLoadinResourceMgr.GetString("tag_ahi_License_Eval");
                    lblExpiryDate_Server.Text = DFLoadinResourceMgr.GetString("tag_About_Expired");
                }
                else
                {
                    if (licenseKeyType == Lic_LicenseKeyType.Lic_LT_Eval)
                    {
                        lblLicenseType_Server.Text = DFLoadinResourceMgr.GetString("tag_ahi_License_Eval");
                        lblExpiryDate_Server.Text = strExpiryDate;
                    }
                    else if ((Lic_LicenseKeyType)(licenseKeyType) == Lic_LicenseKeyType.Lic_LT_Standard)
                    {
                        lblLicenseType_Server.Text = DFLoadinResourceMgr.GetString("tag_ahi_License_Full");
                        lblExpiryDate_Server.Text = DFLoadinResourceMgr.GetString("tag_About_FullLicenInfo");
                    }
                    else if ((Lic_LicenseKeyType)(licenseKeyType) == Lic_LicenseKeyType.Lic_LT_NotForResale)
                    {
                        lblLicenseType_Server.Text = DFLoadinResourceMgr.GetString("tag_ahi_License_NotForResale");
                        lblExpiryDate_Server.Text = DFLoadinResourceMgr.GetString("tag_About_FullLicenInfo");
                    }
                    else if ((Lic_LicenseKeyType)(licenseKeyType) == Lic_LicenseKeyType.Lic_LT_Subscription)
                    {
                        lblLicenseType_Server.Text = DFLoadinResourceMgr.GetString("tag_ahi_License_Subscription");
                        lblExpiryDate_Server.Text = strExpiryDate;
                    }
                    else if ((Lic_LicenseKeyType)(licenseKeyType) == Lic_LicenseKeyType.Lic_LT_Subscription_Eval)
                    {
                        lblLicenseType_Server.Text = DFLoadinResourceMgr.GetString("tag_lt_SubscriptionEval");
                        lblExpiryDate_Server.Text = strExpiryDate;
                    }
                    else if ((Lic_LicenseKeyType)(licenseKeyType) == Lic_LicenseKeyType.Lic_LT_Subscription_NotForReseal)
                    {
                        lblLicenseType_Server.Text = DFLoadinResourceMgr.GetString("tag_lt_SubscriptionNotForResale");
                        lblExpiryDate_Server.Text = strExpiryDate;
                    }
                    else if ((Lic_LicenseKeyType)(licenseKeyType) == Lic_LicenseKeyType.Lic_LT_Standard)
                    {
                        lblLicenseType_Server.Text = DFLoadinResourceMgr.GetString("tag_ahi_License_Full");
                        lblExpiryDate_Server.Text = DFLoadinResourceMgr.GetString("tag_About_FullLicenInfo");
                    }   
                }
            }
            
        }

        /// <summary>
        /// Validates a key through ObvilixLicenseHelper for this assembly's major and reduced minor
        /// version, and returns the type, expiry text and expired flag through the ref parameters;
        /// the return is false for empty input, an empty product code or any exception.
        /// </summary>
        private bool IsLicenseKeyValid(string i_strLisenceKey, string i_strProductCode, ref Lic_LicenseKeyType o_licenseKeyType, 
                                        ref string o_strExpiryDate, ref bool o_bIsLicenseExpired)
        {
            bool bIsLicenseValid = false;
            

            // The version comes from the assembly that contains this control, not from the
            // configuration, so a rebuilt assembly with a new version changes which keys are
            // accepted.
            System.Version ver = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            string strProductMajor = ver.Major.ToString();
            string strProductMinor = ver.Minor.ToString();
            
            try
            {
                if (string.IsNullOrEmpty(i_strLisenceKey))
                {
                    return false;
                }

                ObvilixLicenseHelper licenseHelper = null;

                if ((string.IsNullOrEmpty(i_strProductCode))
                    || (string.IsNullOrEmpty(strProductMinor))
                    || (string.IsNullOrEmpty(strProductMajor)))
                {
                    return false;
                }
                // Integer division keeps only the tens digit of the minor version: minor 30
                // becomes 3, minor 35 also becomes 3, and minor 5 becomes 0.
                int minor = Convert.ToInt32(strProductMinor);
                minor = minor / 10;
                //Backdating the current time to one day to adjust the time zone difference
                long prevDay = Convert.ToInt64(DateTime.Now.Subtract(new TimeSpan(1, 0, 0, 0)).ToOADate());
                // Convert.ToByte throws for a major version or reduced minor above 255; the catch
                // below then makes the method return false.
                licenseHelper = new ObvilixLicenseHelper(i_strLisenceKey, Convert.ToByte(strProductMajor), Convert.ToByte(minor), i_strProductCode, 
                                                                                    prevDay, 1);
                if(null != licenseHelper)
                {
                    bIsLicenseValid = licenseHelper.IsValidLicense(ref o_licenseKeyType, ref o_strExpiryDate, ref o_bIsLicenseExpired);
                    DateTime DateTimeResult;
                    // Only a valid key's expiry text is reformatted; if it does not parse as a
                    // date, the helper's raw text is kept and shown as is.
                    if (bIsLicenseValid && !string.IsNullOrEmpty(o_strExpiryDate) && DateTime.TryParse(o_strExpiryDate, out DateTimeResult))
                    {
                        // ToLongDateString formats with the current culture, so the label text
                        // differs by machine locale.
                        o_strExpiryDate = DateTimeResult.ToLongDateString();
                    }
                }
            }
            catch (Exception e)
            {
                // The exception is logged rather than rethrown, and the method returns whatever
                // bIsLicenseValid held, which is false unless IsValidLicense had already returned
                // true.
                m_tracer.Trace("The excpetion occured in IsLicenseKeyValid" + e.Message);
            }
            return bIsLicenseValid;

        }
       
        /// <summary>
        /// The dialog validates the key itself, so on OK its type and expiry are used directly
        /// without calling IsLicenseKeyValid; unlike the load path, there is no expired branch
        /// here.
        /// </summary>
        private void btnEdit_Server_Click(object sender, System.EventArgs e)
		{
            DFLicenseDlg dlg = new DFLicenseDlg("DSE");
            dlg.StartPosition = FormStartPosition.CenterScreen;
            if (DialogResult.OK == m_ownerConsole.ShowDialog(dlg))
            {
                // The text box is disabled and read-only in the designer, so this assignment is
                // the only way its value, read back through ServerLicenseKey, can change.
                this.txtBxLicense_Server.Text = dlg.LicenseKey;
                Lic_LicenseKeyType slicType = dlg.GetLiceseneKeyType;
                string strExpirydate = dlg.GetExpiryDate;
                if (slicType == Lic_LicenseKeyType.Lic_LT_Eval)
                {
                    this.lblLicenseType_Server.Text = DFLoadinResourceMgr.GetString("tag_ahi_License_Eval");
                    this.lblExpiryDate_Server.Text = strExpirydate;
                }
                else if (slicType == Lic_LicenseKeyType.Lic_LT_NotForResale)
                {
                    this.lblLicenseType_Server.Text = DFLoadinResourceMgr.GetString("tag_ahi_License_NotForResale");
                    this.lblExpiryDate_Server.Text = DFLoadinResourceMgr.GetString("tag_About_FullLicenInfo");
                }
                else if (slicType == Lic_LicenseKeyType.Lic_LT_Subscription)
                {
                    this.lblLicenseType_Server.Text = DFLoadinResourceMgr.GetString("tag_ahi_License_Subscription");
                    this.lblExpiryDate_Server.Text = strExpirydate;
                }
                else if (slicType == Lic_LicenseKeyType.Lic_LT_Subscription_Eval)
                {
                    this.lblLicenseType_Server.Text = DFLoadinResourceMgr.GetString("tag_lt_SubscriptionEval");
                    this.lblExpiryDate_Server.Text = strExpirydate;
                }
                else if (slicType == Lic_LicenseKeyType.Lic_LT_Subscription_NotForReseal)
                {
                    this.lblLicenseType_Server.Text = DFLoadinResourceMgr.GetString("tag_lt_SubscriptionNotForResale");
                    this.lblExpiryDate_Server.Text = strExpirydate;
                }
                else if (slicType == Lic_LicenseKeyType.Lic_LT_Standard)
                {
                    this.lblLicenseType_Server.Text = DFLoadinResourceMgr.GetString("tag_ahi_License_Full");
                    this.lblExpiryDate_Server.Text = DFLoadinResourceMgr.GetString("tag_About_FullLicenInfo");
                }


                // Both flags are set only after OK; cancelling the dialog leaves the page and the
                // displayed key untouched.
                m_ownerPropertyPage.ApplyEnabled = true;
                m_ownerPropertyPage.LicenseKeyModified = true;
            }
	    }
        
        /// <summary>
        /// Mirror of btnEdit_Server_Click for the first group; the dialog gets the first product
        /// code only, although the load path also accepts a key under the second code.
        /// </summary>
        private void btnEdit_Ent_Click(object sender, System.EventArgs e)
		{
            DFLicenseDlg dlg = new DFLicenseDlg(DFLoadInConstants.GarteLixId);
            dlg.StartPosition = FormStartPosition.CenterScreen;
            if (DialogResult.OK == m_ownerConsole.ShowDialog(dlg))
            {
                this.txbxLicense_Ent.Text = dlg.LicenseKey;
                Lic_LicenseKeyType slicType = dlg.GetLiceseneKeyType;
                string strExpirydate = dlg.GetExpiryDate;
                if (slicType == Lic_LicenseKeyType.Lic_LT_Eval)
                {
                    this.lblLicenseType_Ent.Text = DFLoadinResourceMgr.GetString("tag_ahi_License_Eval");
                    this.lblExipryDate_Ent.Text = strExpirydate;
                }
                else if (slicType == Lic_LicenseKeyType.Lic_LT_NotForResale)
                {
                    this.lblLicenseType_Ent.Text =DFLoadinResourceMgr.GetString("tag_ahi_License_NotForResale");
                    this.lblExipryDate_Ent.Text = DFLoadinResourceMgr.GetString("tag_About_FullLicenInfo");
                }
                else if (slicType == Lic_LicenseKeyType.Lic_LT_Subscription)
                {
                    this.lblLicenseType_Ent.Text =DFLoadinResourceMgr.GetString("tag_ahi_License_Subscription");
                    this.lblExipryDate_Ent.Text = strExpirydate;
                }
                else if (slicType == Lic_LicenseKeyType.Lic_LT_Subscription_Eval)
                {
                    this.lblLicenseType_Ent.Text = DFLoadinResourceMgr.GetString("tag_lt_SubscriptionEval");
                    this.lblExipryDate_Ent.Text = strExpirydate;
                }
                else if (slicType == Lic_LicenseKeyType.Lic_LT_Subscription_NotForReseal)
                {
                    this.lblLicenseType_Ent.Text = DFLoadinResourceMgr.GetString("tag_lt_SubscriptionNotForResale");
                    this.lblExipryDate_Ent.Text = strExpirydate;
                }
                else if (slicType == Lic_LicenseKeyType.Lic_LT_Standard)
                {
                    this.lblLicenseType_Ent.Text = DFLoadinResourceMgr.GetString("tag_ahi_License_Full");
                    this.lblExipryDate_Ent.Text = DFLoadinResourceMgr.GetString("tag_About_FullLicenInfo");
                }

                m_ownerPropertyPage.ApplyEnabled = true;
                m_ownerPropertyPage.LicenseKeyModified = true;
            }
        }
        /// <summary>
        /// Returns the text currently shown, which is either the decrypted stored key or the last
        /// key accepted in the dialog, and an empty string if neither exists.
        /// </summary>
        public string EnterPriseLicenseKey
        {
            get { return this.txbxLicense_Ent.Text; }
        }
        public string ServerLicenseKey
        {
            get { return this.txtBxLicense_Server.Text; }
        }
        
        /// <summary>
        /// Stays empty until the customization dialog returns OK with changes, so an empty value
        /// means nothing was edited in this session.
        /// </summary>
        private string m_strCustomizationCode = "";
        public string CustomizationCode
        {
            get { return m_strCustomizationCode; }
        }
        #endregion

        /// <summary>
        /// The dialog is shown through its own ShowDialog rather than the console's, and centers on
        /// its parent instead of the screen.
        /// </summary>
        private void btnCustomizationCode_Click(object sender, EventArgs e)
        {
            DFCustomizationFromProperty dlg = new DFCustomizationFromProperty(m_ownerConsole, m_serverConfiguration);
            dlg.StartPosition = FormStartPosition.CenterParent;

           if (DialogResult.OK == dlg.ShowDialog()) 
           {
               // An OK without changes leaves both flags and the stored code as they were, so
               // Apply is not enabled for an unchanged code.
               if(dlg.IspageDirty)
               {
                   m_ownerPropertyPage.CustomizationCodeModified = true;
                   m_ownerPropertyPage.ApplyEnabled = true;
                   m_strCustomizationCode = dlg.CustomizationCode;
               }
           }
           	
        }

        /// <summary>
        /// Disposes the designer's component container when present, and then the base control with
        /// its child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Designer layout; the caption texts set here are overwritten by SetLocalizedString, and
        /// this method also attaches the Load and button Click handlers.
        /// </summary>
        private void InitializeComponent()
        {
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.btnCustomizationCode = new System.Windows.Forms.Button();
            this.lblVersion = new System.Windows.Forms.Label();
            this.grpBxEnt = new System.Windows.Forms.GroupBox();
            this.lblLicenseType_Ent = new System.Windows.Forms.Label();
            this.lblExipryDate_Ent = new System.Windows.Forms.Label();
            this.lblExpiresOn_Ent = new System.Windows.Forms.Label();
            this.btnEdit_Ent = new System.Windows.Forms.Button();
            this.txbxLicense_Ent = new System.Windows.Forms.TextBox();
            this.lblLicenseKey_Ent = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.grpBxServer = new System.Windows.Forms.GroupBox();
            this.lblLicenseType_Server = new System.Windows.Forms.Label();
            this.lblExpiryDate_Server = new System.Windows.Forms.Label();
            this.lblExpiresOn_Server = new System.Windows.Forms.Label();
            this.btnEdit_Server = new System.Windows.Forms.Button();
            this.txtBxLicense_Server = new System.Windows.Forms.TextBox();
            this.lblLicenseKey_Server = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            this.grpBxEnt.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.grpBxServer.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.btnCustomizationCode);
            this.groupBox1.Controls.Add(this.lblVersion);
            this.groupBox1.Controls.Add(this.grpBxEnt);
            this.groupBox1.Controls.Add(this.pictureBox1);
            this.groupBox1.Controls.Add(this.grpBxServer);
            this.groupBox1.Location = new System.Drawing.Point(4, 1);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(470, 342);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            // 
            // btnCustomizationCode
            // 
            this.btnCustomizationCode.AutoSize = true;
            this.btnCustomizationCode.Location = new System.Drawing.Point(325, 120);
            this.btnCustomizationCode.Name = "btnCustomizationCode";
            this.btnCustomizationCode.Size = new System.Drawing.Size(119, 23);
            this.btnCustomizationCode.TabIndex = 1;
            this.btnCustomizationCode.Text = "Customization Code";
            this.btnCustomizationCode.UseVisualStyleBackColor = true;
            this.btnCustomizationCode.Click += new System.EventHandler(this.btnCustomizationCode_Click);
            // 
            // lblVersion
            // 
            this.lblVersion.AutoSize = true;
            this.lblVersion.Location = new System.Drawing.Point(9, 120);
            this.lblVersion.Name = "lblVersion";
            this.lblVersion.Size = new System.Drawing.Size(48, 13);
            this.lblVersion.TabIndex = 4;
            this.lblVersion.Text = "Version: ";
            // 
            // grpBxEnt
            // 
            this.grpBxEnt.Controls.Add(this.lblLicenseType_Ent);
            this.grpBxEnt.Controls.Add(this.lblExipryDate_Ent);
            this.grpBxEnt.Controls.Add(this.lblExpiresOn_Ent);
            this.grpBxEnt.Controls.Add(this.btnEdit_Ent);
            this.grpBxEnt.Controls.Add(this.txbxLicense_Ent);
            this.grpBxEnt.Controls.Add(this.lblLicenseKey_Ent);
            this.grpBxEnt.Location = new System.Drawing.Point(12, 147);
            this.grpBxEnt.Name = "grpBxEnt";
            this.grpBxEnt.Size = new System.Drawing.Size(452, 86);
            this.grpBxEnt.TabIndex = 2;
            this.grpBxEnt.TabStop = false;
            this.grpBxEnt.Text = "Deep Freeze Enterprise";
            // 
            // lblLicenseType_Ent
            // 
            this.lblLicenseType_Ent.Location = new System.Drawing.Point(235, 48);
            this.lblLicenseType_Ent.Name = "lblLicenseType_Ent";
            this.lblLicenseType_Ent.Size = new System.Drawing.Size(211, 33);
            this.lblLicenseType_Ent.TabIndex = 5;
            // 
            // lblExipryDate_Ent
            // 
            this.lblExipryDate_Ent.Location = new System.Drawing.Point(108, 48);
            this.lblExipryDate_Ent.Name = "lblExipryDate_Ent";
            this.lblExipryDate_Ent.Size = new System.Drawing.Size(121, 29);
            this.lblExipryDate_Ent.TabIndex = 4;
            // 
            // lblExpiresOn_Ent
            // 
            this.lblExpiresOn_Ent.AutoSize = true;
            this.lblExpiresOn_Ent.Location = new System.Drawing.Point(8, 47);
            this.lblExpiresOn_Ent.Name = "lblExpiresOn_Ent";
            this.lblExpiresOn_Ent.Size = new System.Drawing.Size(64, 13);
            this.lblExpiresOn_Ent.TabIndex = 3;
            this.lblExpiresOn_Ent.Text = "Expires On: ";
            // 
            // btnEdit_Ent
            // 
            this.btnEdit_Ent.Location = new System.Drawing.Point(357, 17);
            this.btnEdit_Ent.Name = "btnEdit_Ent";
            this.btnEdit_Ent.Size = new System.Drawing.Size(75, 23);
            this.btnEdit_Ent.TabIndex = 2;
            this.btnEdit_Ent.Text = "Edit";
            this.btnEdit_Ent.UseVisualStyleBackColor = true;
            this.btnEdit_Ent.Click += new System.EventHandler(this.btnEdit_Ent_Click);
            // 
            // txbxLicense_Ent
            // 
            this.txbxLicense_Ent.Enabled = false;
            this.txbxLicense_Ent.Location = new System.Drawing.Point(109, 19);
            this.txbxLicense_Ent.Name = "txbxLicense_Ent";
            this.txbxLicense_Ent.ReadOnly = true;
            this.txbxLicense_Ent.Size = new System.Drawing.Size(218, 20);
            this.txbxLicense_Ent.TabIndex = 1;
            // 
            // lblLicenseKey_Ent
            // 
            this.lblLicenseKey_Ent.AutoSize = true;
            this.lblLicenseKey_Ent.Location = new System.Drawing.Point(8, 19);
            this.lblLicenseKey_Ent.Name = "lblLicenseKey_Ent";
            this.lblLicenseKey_Ent.Size = new System.Drawing.Size(71, 13);
            this.lblLicenseKey_Ent.TabIndex = 0;
            this.lblLicenseKey_Ent.Text = "License Key: ";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = DFLoadinResources.PropertiesDF;
            this.pictureBox1.Location = new System.Drawing.Point(6, 7);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(458, 108);
            this.pictureBox1.TabIndex = 3;
            this.pictureBox1.TabStop = false;
            // 
            // grpBxServer
            // 
            this.grpBxServer.Controls.Add(this.lblLicenseType_Server);
            this.grpBxServer.Controls.Add(this.lblExpiryDate_Server);
            this.grpBxServer.Controls.Add(this.lblExpiresOn_Server);
            this.grpBxServer.Controls.Add(this.btnEdit_Server);
            this.grpBxServer.Controls.Add(this.txtBxLicense_Server);
            this.grpBxServer.Controls.Add(this.lblLicenseKey_Server);
            this.grpBxServer.Location = new System.Drawing.Point(12, 239);
            this.grpBxServer.Name = "grpBxServer";
            this.grpBxServer.Size = new System.Drawing.Size(452, 98);
            this.grpBxServer.TabIndex = 3;
            this.grpBxServer.TabStop = false;
            this.grpBxServer.Text = "Deep Freeze Server Enterprise ";
            // 
            // lblLicenseType_Server
            // 
            this.lblLicenseType_Server.Location = new System.Drawing.Point(232, 56);
            this.lblLicenseType_Server.Name = "lblLicenseType_Server";
            this.lblLicenseType_Server.Size = new System.Drawing.Size(210, 29);
            this.lblLicenseType_Server.TabIndex = 7;
            // 
            // lblExpiryDate_Server
            // 
            this.lblExpiryDate_Server.Location = new System.Drawing.Point(102, 56);
            this.lblExpiryDate_Server.Name = "lblExpiryDate_Server";
            this.lblExpiryDate_Server.Size = new System.Drawing.Size(124, 29);
            this.lblExpiryDate_Server.TabIndex = 6;
            // 
            // lblExpiresOn_Server
            // 
            this.lblExpiresOn_Server.AutoSize = true;
            this.lblExpiresOn_Server.Location = new System.Drawing.Point(8, 56);
            this.lblExpiresOn_Server.Name = "lblExpiresOn_Server";
            this.lblExpiresOn_Server.Size = new System.Drawing.Size(64, 13);
            this.lblExpiresOn_Server.TabIndex = 6;
            this.lblExpiresOn_Server.Text = "Expires On: ";
            // 
            // btnEdit_Server
            // 
            this.btnEdit_Server.Location = new System.Drawing.Point(357, 22);
            this.btnEdit_Server.Name = "btnEdit_Server";
            this.btnEdit_Server.Size = new System.Drawing.Size(75, 23);
            this.btnEdit_Server.TabIndex = 4;
            this.btnEdit_Server.Text = "Edit";
            this.btnEdit_Server.UseVisualStyleBackColor = true;
            this.btnEdit_Server.Click += new System.EventHandler(this.btnEdit_Server_Click);
            // 
            // txtBxLicense_Server
            // 
            this.txtBxLicense_Server.Enabled = false;
            this.txtBxLicense_Server.Location = new System.Drawing.Point(108, 24);
            this.txtBxLicense_Server.Name = "txtBxLicense_Server";
            this.txtBxLicense_Server.ReadOnly = true;
            this.txtBxLicense_Server.Size = new System.Drawing.Size(219, 20);
            this.txtBxLicense_Server.TabIndex = 3;
            // 
            // lblLicenseKey_Server
            // 
            this.lblLicenseKey_Server.AutoSize = true;
            this.lblLicenseKey_Server.Location = new System.Drawing.Point(8, 24);
            this.lblLicenseKey_Server.Name = "lblLicenseKey_Server";
            this.lblLicenseKey_Server.Size = new System.Drawing.Size(71, 13);
            this.lblLicenseKey_Server.TabIndex = 2;
            this.lblLicenseKey_Server.Text = "License Key: ";
            // 
            // ServerPropertiesControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox1);
            this.Name = "ServerPropertiesControl";
            this.Size = new System.Drawing.Size(477, 351);
            this.Load += new System.EventHandler(this.ServerPropertiesControl_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.grpBxEnt.ResumeLayout(false);
            this.grpBxEnt.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.grpBxServer.ResumeLayout(false);
            this.grpBxServer.PerformLayout();
            this.ResumeLayout(false);
        }
        #endregion
    }

   
}
