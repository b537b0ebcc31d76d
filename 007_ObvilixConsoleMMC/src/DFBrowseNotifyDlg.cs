using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// Picks the Deep Freeze workstation installer to install or upgrade with. OK takes only a
    /// readable file whose version information names the Deep Freeze product of its maker, at
    /// least of installer version DFInstallerVersion.
    /// </summary>
    public class DFBrowseNotifyDlg : CoreForm
    {
        #region Fields

        private TextBox m_fileTextBox;
        private string m_strProductVersion = "";

        #endregion

        #region Construction

        public DFBrowseNotifyDlg()
        {
            InitializeComponent();
        }

        #endregion

        #region Properties

        /// <summary>The installer's full path.</summary>
        public string FileName
        {
            get { return m_fileTextBox.Text.Trim(); }
        }

        /// <summary>The installer's product version.</summary>
        public string GetProductVersion
        {
            get { return m_strProductVersion; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The tag of what is wrong with the chosen file, or null.
        /// </summary>
        private string ValidateFile()
        {
            try
            {
                if (!File.Exists(Path.GetFullPath(FileName)))
                {
                    return "tag_wlv_FileNotFound_ErrorMsg";
                }
            }
            catch (Exception)
            {
                return "tag_wlv_InvalidFilePath_ErrorMsg";
            }
            try
            {
                File.OpenRead(FileName).Close();
            }
            catch (Exception)
            {
                return "tag_wlv_FileNotAccess_ErrorMsg";
            }
            FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(FileName);
            if (versionInfo.CompanyName != DFLoadInConstants.DFInstallerComapnyName || null == versionInfo.ProductName
                || !versionInfo.ProductName.Contains(DFLoadInConstants.DFProductName) || versionInfo.ProductMajorPart < DFLoadInConstants.DFInstallerVersion)
            {
                return "tag_DFInstallerNotSupport_MSg";
            }
            m_strProductVersion = versionInfo.ProductVersion;
            return null;
        }

        private void OkButton_Click(object sender, EventArgs e)
        {
            string error = ValidateFile();
            if (null != error)
            {
                MessageBox.Show(this, DFLoadinResourceMgr.GetString(error), Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            DialogResult = DialogResult.OK;
            Close();
        }

        private void BrowseButton_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog openDlg = new OpenFileDialog())
            {
                openDlg.Filter = "Deep Freeze installer (*.exe;*.msi)|*.exe;*.msi|All files (*.*)|*.*";
                if (DialogResult.OK == openDlg.ShowDialog(this))
                {
                    m_fileTextBox.Text = openDlg.FileName;
                }
            }
        }

        private void InitializeComponent()
        {
            SuspendLayout();
            Label caption = new Label();
            caption.Text = "Installation file:";
            caption.Location = new Point(12, 15);
            caption.AutoSize = true;
            m_fileTextBox = new TextBox();
            m_fileTextBox.Location = new Point(110, 12);
            m_fileTextBox.Size = new Size(270, 20);
            Button browseButton = new Button();
            browseButton.Text = "Browse...";
            browseButton.Location = new Point(386, 10);
            browseButton.Size = new Size(75, 25);
            browseButton.Click += BrowseButton_Click;

            Controls.AddRange(new Control[] { caption, m_fileTextBox, browseButton });

            Text = DFLoadinResourceMgr.GetString("tag_wlv_ProductName");
            AddOkCancelButtons(OkButton_Click, 305, 48, new Size(473, 85));
            ResumeLayout(false);
        }

        #endregion
    }
}
