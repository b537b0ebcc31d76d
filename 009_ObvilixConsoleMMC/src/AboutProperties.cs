/*
 * Builds the About property page: the title comes from the resource manager, and the hosted
 * control is built from the loadin manager, product name and version, with its expiry date column
 * hidden.
 */
using System;
using System.Text;
using Microsoft.ManagementConsole;
using Obvilix.Console.Common;

namespace Obvilix.Console.MMC
{
    public class AboutProperties : PropertyPage
    {
        private AboutPropertiesControl m_AboutControl;

        public AboutProperties(ScopeNode rootNode, LoadinManager loadinManager, string productName, string productVersion)
        {
            this.Title = ConsoleResourceMgr.GetString("tag_app_About_title"); 
            this.m_AboutControl = new AboutPropertiesControl(loadinManager, productName, productVersion);
            m_AboutControl.HideExpiryDateColumn();
            this.Control = this.m_AboutControl;
        }
    }
}
