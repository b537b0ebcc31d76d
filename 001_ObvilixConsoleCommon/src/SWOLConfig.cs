/*
 * Bundles Wol settings: which techniques to use, a resend count, and port and IP arrays.
 */
using System;

namespace Obvilix.Console.Common
{
	[Serializable]
	public struct SWolConfig
	{
		public	SDK.WolTechnique m_WolTechniquesToUse;
		public  int           m_WolResends;
		public	int[]		  m_WolPorts;
		public	int[]		  m_WolIps;
	}
}
