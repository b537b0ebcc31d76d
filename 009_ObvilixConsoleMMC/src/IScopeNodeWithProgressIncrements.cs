/*
 * Declares a contract for advancing progress, with one text message per step.
 */
using System;

namespace Obvilix.Console.MMC
{
	interface IScopeNodeWithProgressIncrements
	{
        void IncrementProgress(string progressText);
	}
}
