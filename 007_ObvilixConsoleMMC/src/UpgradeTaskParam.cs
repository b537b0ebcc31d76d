/*
 * Defines serializable task-action parameter types that carry what a queued console task needs:
 * upgrade file and timing settings, uninstall settings, a customization code for a locked action,
 * and license keys. Each type passes its action id to the base class and also keeps its own copy.
 * Each type has a copy constructor, and Clone builds a new instance through it, so a clone starts
 * with the same field values as its source. ServerProperties fills DFLicenseKeyActionParam with
 * decrypted keys before queuing it.
 */
using System;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// Bundles the file id and name, customization code and product version with three integer
    /// settings for an upgrade action.
    /// </summary>
    [Serializable]
    class UpgradeActionParams : TaskActionParams
    {
        private ActionId m_actionId;
        private FileId m_FileID;
        private string m_strFileName;
        private string m_strCustomizationCode;
        private string m_strProductVersion;
        /// <summary>
        /// These three integers are stored exactly as given; no range or sign is checked anywhere
        /// in the class.
        /// </summary>
        private int m_nCheckEventLoopCount;
        private int m_sleepTimeOut;
        private int m_logHistoryTimeWindow;

        public UpgradeActionParams(ActionId action, FileId i_FileId, string i_strFileName, string i_strCustCode, string i_strProductVersion,
                                        int i_loopEventCount, int i_sleepTimeOut, int i_logHistoryTimeWindow)
            : base(action)
        {
            m_actionId = action;
            m_FileID = i_FileId;
            m_strFileName = i_strFileName;
            m_strCustomizationCode = i_strCustCode;
            m_strProductVersion = i_strProductVersion;
            m_nCheckEventLoopCount = i_loopEventCount;
            m_sleepTimeOut = i_sleepTimeOut;
            m_logHistoryTimeWindow = i_logHistoryTimeWindow;
        }

        public UpgradeActionParams(UpgradeActionParams src)
            : base(src)
        {
            // Id and string fields are read through src's properties, while the integers are read
            // from its private fields, which hold the same values.
            m_actionId = src.ActionId;
            m_FileID = src.FileID;
            m_strFileName = src.FileName;
            m_strCustomizationCode = src.strCustomizationCode;
            m_strProductVersion = src.ProductVersion;
            m_nCheckEventLoopCount = src.m_nCheckEventLoopCount;
            m_sleepTimeOut = src.m_sleepTimeOut;
            m_logHistoryTimeWindow = src.m_logHistoryTimeWindow;
        }

        /// <summary>
        /// Returning a fresh instance lets a caller change the copy's properties without touching
        /// the source object.
        /// </summary>
        public override TaskActionParams Clone()
        {
            return new UpgradeActionParams(this);
        }

        public FileId FileID
        {
            get
            {
                return m_FileID;
            }
            set
            {
                m_FileID = value;
            }
        }

        public string FileName
        {
            get
            {
                return m_strFileName;
            }
            set
            {
                m_strFileName = value;
            }
        }

        /// <summary>
        /// The str prefix is part of the public name. UnInstallActionParams calls the same value
        /// CustomizationCode, so callers must use each class's own property name.
        /// </summary>
        public string strCustomizationCode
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

        public string ProductVersion
        {
            get
            {
                return m_strProductVersion;
            }
            set
            {
                m_strProductVersion = value;
            }
        }
        public int CheckEventLoopCount
        {
            get
            {
                return m_nCheckEventLoopCount;
            }
            set
            {
                m_nCheckEventLoopCount = value;
            }
        }

        /// <summary>
        /// The setter is listed before the getter, which does not change behaviour.
        /// </summary>
        public int SleepTimeOut
        {
            set
            {
                m_sleepTimeOut = value;
            }

            get
            {
                return m_sleepTimeOut;
            }
        }
        public int LogHistoryTimeWindow
        {
            set
            {
                m_logHistoryTimeWindow = value;
            }

            get
            {
                return m_logHistoryTimeWindow;
            }
        }
    }

    /// <summary>
    /// Carries the customization code and a loop count for an uninstall action, with no file or
    /// version data.
    /// </summary>
    [Serializable]
    class UnInstallActionParams : TaskActionParams
    {
        private ActionId m_actionId;
        private string m_strCustomizationCode;
        int m_nCheckEventLoopCount;

        public UnInstallActionParams(ActionId action, string i_strCustCode, int i_EvnetloopCount)
            : base(action)
        {
            m_actionId = action;
            m_strCustomizationCode = i_strCustCode;
            m_nCheckEventLoopCount = i_EvnetloopCount;
        }

        public UnInstallActionParams(UnInstallActionParams src)
            : base(src)
        {
            m_actionId = src.ActionId;
            // Reads src's private fields directly, which a class may do for another instance of
            // the same type.
            m_strCustomizationCode = src.m_strCustomizationCode;
            m_nCheckEventLoopCount = src.m_nCheckEventLoopCount;
        }

        public override TaskActionParams Clone()
        {
            return new UnInstallActionParams(this);
        }
        public string CustomizationCode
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
        public int CheckEventLoopCount
        {
            get
            {
                return m_nCheckEventLoopCount;
            }
            set
            {
                m_nCheckEventLoopCount = value;
            }
        }
    }

    /// <summary>
    /// Holds only the action id and a customization code.
    /// </summary>
    [Serializable]
    class LockedActionParams : TaskActionParams
    {
        private ActionId m_actionId;

        private string m_strCustomizationCode;

        public LockedActionParams(ActionId action, string i_strCustomizationCode)
            : base(action)
        {
            m_actionId = action;
            m_strCustomizationCode = i_strCustomizationCode;
        }

        public LockedActionParams(LockedActionParams src)
            : base(src)
        {
            m_actionId = src.ActionId;
            // The code is copied through the public property, so the clone holds the same string
            // as the source.
            m_strCustomizationCode = src.strCustomizationCode;
        }

        public override TaskActionParams Clone()
        {
            return new LockedActionParams(this);
        }
        public string strCustomizationCode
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
    }

    /// <summary>
    /// Carries the plain enterprise and server keys and the customization code. Either key may be
    /// empty. When built by ServerProperties.AutoLicenseDFClient, at least one key is non-empty.
    /// </summary>
    [Serializable]
    class DFLicenseKeyActionParam : TaskActionParams
    {
        private ActionId m_actionId;

        private string m_strEnterpriseLicenseKey;
        private string m_strServerLicenseKey;
        private string m_strCustomizationCode;

        public DFLicenseKeyActionParam(ActionId action, string i_strEntLicenseKey, string i_strServerLicenseKey, string i_strCustomizationCode)
            : base(action)
        {
            m_actionId = action;
            m_strEnterpriseLicenseKey = i_strEntLicenseKey;
            m_strServerLicenseKey = i_strServerLicenseKey;
            m_strCustomizationCode = i_strCustomizationCode;
        }

        public DFLicenseKeyActionParam(DFLicenseKeyActionParam src)
            : base(src)
        {
            m_actionId = src.ActionId;
            m_strEnterpriseLicenseKey = src.EnterpriseLicenseKey;
            m_strServerLicenseKey = src.ServerLicenseKey;
            // Each of the four values is copied, so the clone carries the same keys as the queued
            // original.
            m_strCustomizationCode = src.strCustomizationCode;
        }

        public override TaskActionParams Clone()
        {
            return new DFLicenseKeyActionParam(this);
        }

        public string EnterpriseLicenseKey
        {
            get
            {
                return m_strEnterpriseLicenseKey;
            }
            set
            {
                m_strEnterpriseLicenseKey = value;
            }
        }

        public string ServerLicenseKey
        {
            get
            {
                return m_strServerLicenseKey;
            }
            set
            {
                m_strServerLicenseKey = value;
            }
        }


        /// <summary>
        /// Uses the same str-prefixed name as UpgradeActionParams and LockedActionParams.
        /// </summary>
        public string strCustomizationCode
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
    }
}
