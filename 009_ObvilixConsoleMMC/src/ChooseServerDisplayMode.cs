/*
 * Enumerates three display modes; only the first is set explicitly to zero, so the rest take 1 and
 * 2.
 */
using System;

namespace Obvilix.Console.MMC
{
    public enum ChooseServerDisplayMode { createDatabaseRequired = 0, multipleDatabasesError, ManualSelect }
}
