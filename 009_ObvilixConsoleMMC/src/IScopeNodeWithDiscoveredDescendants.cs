/*
 * Declares a contract that returns a list of WorkstationId values for discovered descendants.
 */
using System;
using System.Collections.Generic;

namespace Obvilix.Console.MMC
{
	interface IScopeNodeWithDiscoveredDescendants
	{
		List<Obvilix.Console.Common.WorkstationId>	GetAllDiscoveredDescendants();
	}
}
