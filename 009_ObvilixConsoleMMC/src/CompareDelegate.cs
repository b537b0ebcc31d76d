/*
 * Declares an internal delegate that compares two strings and returns an int.
 */
using System;

namespace Obvilix.Console.MMC
{
	internal delegate int CompareDelegate( string x, string y );
}
