using System;
using System.Drawing;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// One icon of a load-in with its tag: a size ("16x16", "32x32") for a product icon, the
    /// icon tag of its actions and groups for an action icon.
    /// </summary>
    public struct IconInfo
    {
        public Icon icon;

        public string tag;
    }
}
