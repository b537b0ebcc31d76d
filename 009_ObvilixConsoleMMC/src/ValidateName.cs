/*
 * Declares a validator delegate that returns a bool and reports an error text through its out
 * parameter.
 */
using System;

namespace Obvilix.Console.MMC
{
	public delegate bool ValidateName( string existingName, out string error );
}
