/*
 * Installer class found through RunInstaller(true); its constructor only writes a trace line, and
 * all install behavior comes from SnapInInstaller.
 */
using System.Windows.Forms;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using Obvilix.Console.Common;
using Microsoft.ManagementConsole;
using Microsoft.Win32;
using System.Runtime.Remoting;
 
namespace Obvilix.Console.MMC
{
    [RunInstaller(true)]
    public class ConsoleSnapinInstaller : SnapInInstaller
    {
        public ConsoleSnapinInstaller()
        {
            Tracing tracer = new Tracing("CoreConsole", "MMC3Snapin");
            tracer.Trace("In ConsoleSnapinInstaller ctor");
        }
    }
}
