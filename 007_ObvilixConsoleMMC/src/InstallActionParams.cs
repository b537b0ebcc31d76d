/*
 * Carries the parameters of an install task action: a file id, file name, installer file version
 * and a count for an event-check loop, beside the action id that also goes to the TaskActionParams
 * base constructor. Clone builds the copy through the copy constructor, and every value can be
 * replaced later through its property.
 */
using System;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC
{
    [Serializable]
    class InstallActionParams : TaskActionParams
    {
        ActionId m_actionId;
        FileId m_FileID;
        string m_strFileName;
        string m_strInstallerFileVersion;
        int m_nCheckEventLoopCount;

        /// <summary>
        /// The loop count is the last argument, after the installer version; each field is set on
        /// its own, so the order of these assignments has no effect.
        /// </summary>
        public InstallActionParams(ActionId action, FileId i_FileId, string i_strFileName, string i_strInstallerFileVersion, int i_loopEventCount)
            : base(action)
        {
            this.m_actionId = action;
            this.m_FileID = i_FileId;
            this.m_strFileName = i_strFileName;
            this.m_nCheckEventLoopCount = i_loopEventCount;
            this.m_strInstallerFileVersion = i_strInstallerFileVersion;
        }

        /// <summary>
        /// Two fields are read straight from src, which C# allows because src is the same class;
        /// the properties used for the others only return their fields, so every value matches.
        /// </summary>
        public InstallActionParams(InstallActionParams src)
            : base(src)
        {
            m_actionId            = src.ActionId;
            m_FileID              = src.FileID;
            m_strFileName         = src.FileName;
            m_nCheckEventLoopCount = src.m_nCheckEventLoopCount;
            m_strInstallerFileVersion = src.m_strInstallerFileVersion;
        }

        public override TaskActionParams Clone()
        {
            return new InstallActionParams(this);
        }

        public string InstallerFileVersion
        {
            get
            {
                return m_strInstallerFileVersion;
            }
            set
            {
                m_strInstallerFileVersion = value;
            }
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
        /// The setter stores any int as given, including zero or a negative number, with no range
        /// check.
        /// </summary>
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
}
