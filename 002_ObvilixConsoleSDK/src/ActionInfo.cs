using System;
using System.Collections.Generic;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// An action that a load-in offers: its id, its text, where the console shows it, what it
    /// needs, its default behaviour and the privileges needed to run it.
    /// </summary>
    [Serializable]
    public class ActionInfo
    {
        #region Fields

        private ProductId m_productId;
        private ActionId m_actionId;
        private string m_displayName;
        private string m_description;
        private ActionMenu m_actionMenu;
        private ActionAttributes m_actionAttrs;
        private ActionBehaviour m_defaultBehaviour;
        private List<ConsoleNode> m_consoleNodes;
        private ReportAttributes m_reportAttributes;
        private string m_iconTag;
        private List<Privilege> m_requiredPrivileges;
        private string m_submenuPath;
        private bool m_checked;
        private bool m_bulleted;
        private bool m_disabled;

        #endregion

        #region Events

        /// <summary>Raised when Enabled changes, so that the console updates the action's item.</summary>
        [field: NonSerialized]
        public event Action<ActionInfo> OnEnableChanged;

        [field: NonSerialized]
        public event Action<ActionInfo> OnBulletedChanged;

        [field: NonSerialized]
        public event Action<ActionInfo> OnCheckedChanged;

        #endregion

        #region Construction

        /// <summary>
        /// The action keeps the given privilege list itself, so privileges added to it later are
        /// needed too.
        /// </summary>
        public ActionInfo(ProductId productId, ActionId actionId, string displayName, string description,
            ActionMenu actionMenu, ActionAttributes attributes, ActionBehaviour defaultBehaviour,
            List<ConsoleNode> consoleNodes, ReportAttributes reportAttributes, string iconTag,
            List<Privilege> requiredPrivileges)
        {
            m_productId = productId;
            m_actionId = actionId;
            m_displayName = displayName;
            m_description = description;
            m_actionMenu = actionMenu;
            m_actionAttrs = attributes;
            m_defaultBehaviour = defaultBehaviour;
            m_consoleNodes = consoleNodes;
            m_reportAttributes = reportAttributes;
            m_iconTag = iconTag;
            m_requiredPrivileges = requiredPrivileges;
        }

        public ActionInfo(ProductId productId, ActionId actionId, string displayName, string description,
            ActionMenu actionMenu, ActionAttributes attributes, ActionBehaviour defaultBehaviour,
            List<ConsoleNode> consoleNodes, ReportAttributes reportAttributes, string iconTag,
            params Privilege[] requiredPrivileges)
            : this(productId, actionId, displayName, description, actionMenu, attributes, defaultBehaviour,
                   consoleNodes, reportAttributes, iconTag, new List<Privilege>(requiredPrivileges))
        {
        }

        #endregion

        #region Properties

        public ProductId ProductId
        {
            get { return m_productId; }
        }

        public ActionId ActionId
        {
            get { return m_actionId; }
        }

        public string DisplayName
        {
            get { return m_displayName; }
        }

        public string Description
        {
            get { return m_description; }
        }

        public ActionMenu ActionMenu
        {
            get { return m_actionMenu; }
        }

        public ActionAttributes Attributes
        {
            get { return m_actionAttrs; }
        }

        public ActionBehaviour DefaultBehaviour
        {
            get { return m_defaultBehaviour; }
        }

        /// <summary>The console nodes the action is offered on.</summary>
        public List<ConsoleNode> ConsoleNodes
        {
            get { return m_consoleNodes; }
        }

        public ReportAttributes ReportAttributes
        {
            get { return m_reportAttributes; }
        }

        /// <summary>
        /// The action's icon name made unique across the load-ins: "product:icon".
        /// </summary>
        public string NormalizedIconTag
        {
            get { return m_productId + ":" + m_iconTag; }
        }

        public List<Privilege> RequiredPrivileges
        {
            get { return m_requiredPrivileges; }
        }

        /// <summary>Whether the console shows the action checked.</summary>
        public bool Checked
        {
            get { return m_checked; }
            set
            {
                if (m_checked != value)
                {
                    m_checked = value;
                    Raise(OnCheckedChanged);
                }
            }
        }

        /// <summary>Whether the console shows the action as the chosen one of its group.</summary>
        public bool Bulleted
        {
            get { return m_bulleted; }
            set
            {
                if (m_bulleted != value)
                {
                    m_bulleted = value;
                    Raise(OnBulletedChanged);
                }
            }
        }

        /// <summary>Whether the console lets the user run the action; true unless set otherwise.</summary>
        public bool Enabled
        {
            get { return !m_disabled; }
            set
            {
                if (m_disabled == value)
                {
                    m_disabled = !value;
                    Raise(OnEnableChanged);
                }
            }
        }

        /// <summary>The console submenu the action is listed under; empty for none.</summary>
        public string SubmenuPath
        {
            get { return m_submenuPath ?? String.Empty; }
        }

        #endregion

        #region Methods

        public void SetSubmenuPath(string path)
        {
            m_submenuPath = path;
        }

        private void Raise(Action<ActionInfo> handler)
        {
            if (null != handler)
            {
                handler(this);
            }
        }

        #endregion
    }
}
