/*
 * Holds server-side settings for the load-in as plain get/set properties over private fields, with
 * the constructor supplying every starting value. Setters store what they receive without checks,
 * so negative, null or out-of-range values pass straight through to whatever reads them.
 */
using Obvilix.Console.SDK;
using System;

namespace Obvilix.Console.MMC
{
    public class DFLoadinServerConfiguration : ServerLoadinConfiguration
    {
        public DFLoadinServerConfiguration()
        {
            // Ties this configuration to the load-in's product identifier, read from a static
            // member when the object is constructed.
            Product = Obvilix.Console.MMC.DeepFreezeLoadIn.ProductId;
            m_strCustomizationCode =  "";
            // The three int settings start at -1, and callers receive that value until a setter
            // replaces it.
            m_CheckEventLoopCount = -1;
            m_SleepTimeOut = -1;
            m_logHistoryTimeWindow = -1;
            m_strDFEnterpriseLicenseKey = "";
            m_strDFServerLicenseKey = "";
            // The default sync period is two hours: TimeSpan(2, 0, 0) means 2 hours, 0 minutes and
            // 0 seconds.
            m_SyncWksSettingsPeriod = new TimeSpan(2, 0, 0);
        }

        private string m_strCustomizationCode;
        private int m_CheckEventLoopCount;
        private int m_SleepTimeOut;
        private int m_logHistoryTimeWindow;
        private string m_strDFEnterpriseLicenseKey;
        private string m_strDFServerLicenseKey;

        private TimeSpan m_SyncWksSettingsPeriod;


        /// <summary>
        /// The property is spelled CustmizationCode, so callers must use that spelling; it reads
        /// and writes m_strCustomizationCode.
        /// </summary>
        public string CustmizationCode
        {
            get
            {
                return m_strCustomizationCode;
            }
            set
            {
                m_strCustomizationCode = value;
            }
        }

        public int EventCheckLoopCount
        {
            get
            {
                return m_CheckEventLoopCount;
            }
            set
            {
                m_CheckEventLoopCount = value;
            }
        }

        public int SleepTimeOut
        {
            get
            {
                return m_SleepTimeOut;
            }
            set
            {
                m_SleepTimeOut = value;
            }
        }

        public int LogHistoryTimeWindow
        {
            get
            {
                return m_logHistoryTimeWindow;
            }
            set
            {
                m_logHistoryTimeWindow = value;
            }
        }


        public string DFEnterpriseLicenseKey
        {
            get
            {
                return m_strDFEnterpriseLicenseKey;
            }
            set
            {
                m_strDFEnterpriseLicenseKey=value;
            }
        }


        public string DFServerLicenseKey
        {
            get
            {
                return m_strDFServerLicenseKey;
            }
            set
            {
                m_strDFServerLicenseKey=value;
            }
        }

        /// <summary>
        /// TimeSpan is a value type, so get and set copy the period, and zero or negative spans are
        /// accepted as given.
        /// </summary>
        public TimeSpan SyncWksSettingsPeriod
        {
            get
            {
                return m_SyncWksSettingsPeriod;
            }
            set 
            { 
                m_SyncWksSettingsPeriod = value; 
            }
        }
    }
}
