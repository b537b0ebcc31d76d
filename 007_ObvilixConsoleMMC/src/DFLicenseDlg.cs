using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// Takes a Deep Freeze licence key of one product code ("DSE" server, GarteLixId enterprise).
    /// OK takes only a key that the licence library accepts and that has not expired; without the
    /// library no key is accepted.
    /// </summary>
    public class DFLicenseDlg : CoreForm
    {
        #region Fields

        private readonly string m_strProductCode;
        private TextBox m_licenseKeyTextBox;
        private Lic_LicenseKeyType m_licenseKeyType = Lic_LicenseKeyType.Lic_LT_None;
        private string m_strExpiryDate = "";

        #endregion

        #region Construction

        public DFLicenseDlg(string i_strProductCode)
        {
            m_strProductCode = i_strProductCode;
            InitializeComponent();
        }

        #endregion

        #region Properties

        public string LicenseKey
        {
            get { return m_licenseKeyTextBox.Text.Trim(); }
        }

        /// <summary>The accepted key's type.</summary>
        public Lic_LicenseKeyType GetLiceseneKeyType
        {
            get { return m_licenseKeyType; }
        }

        /// <summary>The accepted key's expiry date, as a long date when it reads as one.</summary>
        public string GetExpiryDate
        {
            get { return m_strExpiryDate; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Validates the key as the property page does: for this assembly's major version and
        /// minor version / 10, as of yesterday.
        /// </summary>
        private void OkButton_Click(object sender, EventArgs e)
        {
            Lic_LicenseKeyType keyType = Lic_LicenseKeyType.Lic_LT_None;
            string strExpiryDate = "";
            bool bIsExpired = false;
            bool bIsValid = false;
            try
            {
                Version ver = Assembly.GetExecutingAssembly().GetName().Version;
                ObvilixLicenseHelper licenseHelper = new ObvilixLicenseHelper(LicenseKey, Convert.ToByte(ver.Major),
                    Convert.ToByte(ver.Minor / DFLoadInConstants.MINOR_VERSION_DEVISENT), m_strProductCode,
                    Convert.ToInt64(DateTime.Now.Subtract(new TimeSpan(1, 0, 0, 0)).ToOADate()), 1);
                bIsValid = licenseHelper.IsValidLicense(ref keyType, ref strExpiryDate, ref bIsExpired);
            }
            catch (Exception ex)
            {
                DeepFreezeLoadIn.Tracer.Trace("Exception in DFLicenseDlg: " + ex.Message);
            }
            if (!bIsValid || bIsExpired)
            {
                MessageBox.Show(this, DFLoadinResourceMgr.GetString(bIsExpired ? "tag_wlv_Wks_DFLicenseKeyExpired_msg" : "tag_wlv_Wks_DFLicenseKeyInvalid_msg"),
                    Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            DateTime expiryDate;
            m_strExpiryDate = DateTime.TryParse(strExpiryDate, out expiryDate) ? expiryDate.ToLongDateString() : strExpiryDate;
            m_licenseKeyType = keyType;
            DialogResult = DialogResult.OK;
            Close();
        }

        private void InitializeComponent()
        {
            SuspendLayout();
            Label caption = new Label();
            caption.Text = "License key:";
            caption.Location = new Point(12, 15);
            caption.AutoSize = true;
            m_licenseKeyTextBox = new TextBox();
            m_licenseKeyTextBox.Location = new Point(100, 12);
            m_licenseKeyTextBox.Size = new Size(280, 20);

            Controls.AddRange(new Control[] { caption, m_licenseKeyTextBox });

            Text = DFLoadinResourceMgr.GetString("tag_wlv_DFAction_EnterLicenseKey");
            AddOkCancelButtons(OkButton_Click, 224, 48, new Size(392, 85));
            ResumeLayout(false);
        }

        #endregion
    }
}
