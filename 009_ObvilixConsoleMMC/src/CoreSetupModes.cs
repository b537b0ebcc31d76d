/*
 * Enumerates two setup modes, whose values default to 0 and 1.
 */
using System;

namespace Obvilix.Console.MMC
{
    public enum CoreSetupModes
    {
        Express,
        Custom
    };
}
