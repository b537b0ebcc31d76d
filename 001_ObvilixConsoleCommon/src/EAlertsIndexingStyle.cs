using System;

namespace Obvilix.Console.Common
{
    /// <summary>
    /// How the alerts node arranges its alerts: by age, product, severity or status.
    /// </summary>
    [Serializable]
    public enum EAlertsIndexingStyle
    {
        Date = 0,
        Product = 1,
        Severity = 2,
        Status = 3
    }
}
