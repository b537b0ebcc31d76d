/*
 * Carries a task action's customization code alongside the action id, which is also passed to the
 * TaskActionParams base constructor. Clone builds the copy through the copy constructor.
 */
using System;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC
{
	[Serializable]
	class DFLoadinActionParams : TaskActionParams
	{
		ActionId    m_actionId;
		string      m_strCustomizationCode;

		public DFLoadinActionParams(ActionId action, string i_strCustomizationCode)
			: base(action)
		{
			this.m_actionId = action;
			this.m_strCustomizationCode = i_strCustomizationCode;
		}

		public DFLoadinActionParams(DFLoadinActionParams src)
			: base(src)
		{
			m_actionId              = src.ActionId;
			m_strCustomizationCode  = src.CustomizationCode;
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
		/// <summary>
		/// The copy refers to the same code string, and since setting the code only replaces the
		/// field, a later change on either object leaves the other unchanged.
		/// </summary>
		public override TaskActionParams Clone()
		{
			return new DFLoadinActionParams(this);
		}
	}
}
