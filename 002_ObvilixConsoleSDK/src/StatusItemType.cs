using System;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// The kind of value a status item holds; it decides the column type in the data store and
    /// how the console sorts the column.
    /// </summary>
    public enum StatusItemType
    {
        Int = 0,
        Integer = Int,
        SingleState = 1,
        Image = 2,
        Boolean = 3,
        DateTime = 4,
        Text = 5,
        String_NotAnIndex = 6,
    }
}
