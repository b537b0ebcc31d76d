using System;
using System.Collections.Generic;
using System.Linq;
using Obvilix.Common.Loadins;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// The console's and the Core Server's versions of one or more product load-ins differ; the
    /// side with the older version needs an upgrade.
    /// </summary>
    public class LoadinVersionMismatchException : Exception
    {
        /// <summary>
        /// One product whose load-in versions differ: the server's load-in, the version the
        /// console has (Expected) and the version the server has (Actual).
        /// </summary>
        public class LoadinVersionError
        {
            public LoadinVersionError(LoadinInfo loadin, VersionNumber expected, VersionNumber actual)
            {
                Loadin = loadin;
                Expected = expected;
                Actual = actual;
            }

            public LoadinInfo Loadin { get; private set; }

            public VersionNumber Expected { get; private set; }

            public VersionNumber Actual { get; private set; }
        }

        public LoadinVersionMismatchException(List<LoadinVersionError> errors)
            : base("The load-in versions of the console and the Core Server differ.")
        {
            Errors = errors;
        }

        public List<LoadinVersionError> Errors { get; private set; }

        /// <summary>The server has a newer version of a product's load-in.</summary>
        public bool ConsoleNeedsUpgrade
        {
            get { return Errors.Any(e => e.Expected < e.Actual); }
        }

        /// <summary>The console has a newer version of a product's load-in.</summary>
        public bool ServerNeedsUpgrade
        {
            get { return Errors.Any(e => e.Actual < e.Expected); }
        }
    }

    /// <summary>
    /// The Core Server runs a version of the core that this console cannot work with.
    /// </summary>
    public class ServerVersionMismatchException : Exception
    {
        public ServerVersionMismatchException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// The Core Server has not been set up (its databases), so no one can log in yet.
    /// </summary>
    public class ServerNotConfiguredException : Exception
    {
        public ServerNotConfiguredException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// The Core Server runs but does not serve consoles yet.
    /// </summary>
    public class ServerNotInitializedException : Exception
    {
        public ServerNotInitializedException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// The Core Server takes no more consoles.
    /// </summary>
    public class ServerNotAvailableException : Exception
    {
    }
}
