/*
 * Declares a delegate type that takes one path string and returns a boolean result.
 */
using System;
using Microsoft.ManagementConsole;
using System.Windows.Forms;
using Obvilix.Console.SDK;
using Obvilix.Console.Common;

namespace Obvilix.Console.MMC
{
    public delegate bool AsyncGetHostEntryCaller(string urlPath);
}
