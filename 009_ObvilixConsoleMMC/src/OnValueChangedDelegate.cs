/*
 * Declares a delegate with the standard sender and EventArgs handler signature.
 */
using System;
using System.Windows.Forms;

namespace Obvilix.Console.MMC
{
    public delegate void OnValueChangedDelegate(object sender, EventArgs e); // Delegate declaration
}
