/*
 * Console-side load-in configuration that adds nothing to its base class.
 */
using System;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC
{
	public class DFLoadinConsoleConfiguration : ConsoleLoadinConfiguration
	{
		public DFLoadinConsoleConfiguration()
		{
		}
	}
}
