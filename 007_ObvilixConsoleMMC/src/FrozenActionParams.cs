/*
 * Carries a task action's customization code, exposed as strCustomizationCode, alongside the
 * action id that is also passed to the TaskActionParams base constructor. Clone builds the copy
 * through the copy constructor.
 */
using System;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC
{
    [Serializable]
    class FrozenActionParams : TaskActionParams
    {
        ActionId m_actionId;
        string   m_strCustomizationCode;
  
        public FrozenActionParams(ActionId action, string i_strCustomizationCode)
            : base(action)
        {
            this.m_actionId = action;
            this.m_strCustomizationCode = i_strCustomizationCode;
        }

        /// <summary>
        /// Reads the action id through the ActionId member of src and the code through
        /// strCustomizationCode, so the copy matches what the source returns from them.
        /// </summary>
        public FrozenActionParams(FrozenActionParams src)
            : base(src)
        {
            m_actionId              = src.ActionId;
            m_strCustomizationCode  = src.strCustomizationCode;
        }

        /// <summary>
        /// Gives a separate object, so a later strCustomizationCode assignment on one does not
        /// change the other.
        /// </summary>
        public override TaskActionParams Clone()
        {
            return new FrozenActionParams(this);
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
}
