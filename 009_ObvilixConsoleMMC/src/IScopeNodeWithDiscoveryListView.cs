/*
 * Extends IImplementsRefreshComplete with a method that returns a list of DiscoveredWorkstation
 * entries.
 */
using System;
using System.Collections.Generic;

namespace Obvilix.Console.MMC
{
	interface IScopeNodeWithDiscoveryListView : IImplementsRefreshComplete
	{
		List<Obvilix.Console.Common.DiscoveredWorkstation>	GetWorkstationsList();
	}
}
