/*
 * Declares a public interface exposing a single RefreshView event.
 */
using System;

namespace Obvilix.Console.MMC
{
	public interface IImplementsRefreshView
	{
		event EventHandler	RefreshView;
	}
}
