/*
 * Declares an internal delegate for refresh calls that takes one loadServers flag.
 */
using System;

namespace Obvilix.Console.MMC
{
	internal delegate void RefreshHandler( bool loadServers );
}
