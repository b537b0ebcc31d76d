/*
 * Declares an interface exposing a RefreshComplete event for types that signal a finished refresh.
 */
using System;

namespace Obvilix.Console.MMC
{
	interface IImplementsRefreshComplete
	{
		event EventHandler	RefreshComplete;
	}
}
