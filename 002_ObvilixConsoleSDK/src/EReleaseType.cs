using System;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// The kind of release a product is; an evaluation release expires.
    /// </summary>
    public enum EReleaseType
    {
        FullRelease = 0,
        Released = FullRelease,
        BetaRelease = 1,
        BETA_RELEASE = BetaRelease,
        EvaluationRelease = 2,
    }
}
