/*
 * Declares a contract for controls that are initialized with a CoreFormView.
 */
using System;

namespace Obvilix.Console.MMC
{
	interface ICoreFormViewControl
	{
		void Initialize( CoreFormView view );
	}
}
