using System;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// The customization code dialog of the Deep Freeze property page: it saves nothing itself,
    /// but hands the page the new code, encrypted, when it differs from the stored one.
    /// </summary>
    public class DFCustomizationFromProperty : CustomizationCodeDlg
    {
        #region Fields

        private bool m_bIsPageDirty;
        private string m_strCustomizationCode = "";

        #endregion

        #region Construction

        public DFCustomizationFromProperty(ICoreConsole i_ownerConsole, DFLoadinServerConfiguration i_serverConfiguration)
            : base(i_ownerConsole.CoreServerNodeName, i_serverConfiguration, i_ownerConsole)
        {
        }

        #endregion

        #region Properties

        /// <summary>Whether the user entered a code other than the stored one.</summary>
        public bool IspageDirty
        {
            get { return m_bIsPageDirty; }
        }

        /// <summary>The new code, encrypted as the server settings keep it.</summary>
        public string CustomizationCode
        {
            get { return m_strCustomizationCode; }
        }

        #endregion

        #region Methods

        protected override void Accept(string i_strCode)
        {
            string strStoredCode = "";
            if (null != m_serverConfiguration)
            {
                MsiHelper.DecryptString(m_serverConfiguration.CustmizationCode, ref strStoredCode);
            }
            m_bIsPageDirty = i_strCode != strStoredCode && MsiHelper.EncryptString(i_strCode, ref m_strCustomizationCode);
        }

        #endregion
    }
}
