using System;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// How the console shows and refreshes a status item's column.
    /// </summary>
    [Flags]
    public enum StatusItemOptions
    {
        None = 0,
        Visible = 0x01,
        Hidden = 0x02,
        HiddenByDefault = 0x04,
        Selectable = 0x08,
        ConfigSetting = 0x10,
        NormalRefreshable = 0x20,
        /// <summary>The load-in's column, whose text the load-in gives.</summary>
        RefreshOnDemand = Visible | ConfigSetting,
        SortByReportFlag = 0x80,
    }
}
