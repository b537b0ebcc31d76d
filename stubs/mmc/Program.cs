// Stand-in for the MMC 3.0 host (mmc.exe): opens the stand-in console window on a snap-in.

using System;
using System.IO;
using System.Reflection;

namespace Microsoft.ManagementConsole.Host
{
    /// <summary>
    /// mmc.exe [snap-in type [assembly path]]. The type (default: the Obvilix console's snap-in)
    /// comes from the given assembly, from its assembly-qualified name, or from the assembly in
    /// this program's folder that its first namespace part names (Obvilix.Console... -> Obvilix.dll).
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            string typeName = args.Length > 0 ? args[0] : "Obvilix.Console.MMC.ConsoleSnapin";
            try
            {
                ConsoleWindow.Run(FindType(typeName, args.Length > 1 ? args[1] : null));
                return 0;
            }
            catch (Exception e)
            {
                System.Console.Error.WriteLine("mmc: " + e);
                return 1;
            }
        }

        private static Type FindType(string typeName, string assemblyPath)
        {
            if (assemblyPath != null)
            {
                return Assembly.LoadFrom(assemblyPath).GetType(typeName, true);
            }
            if (typeName.Contains(","))
            {
                return Type.GetType(typeName, true);
            }
            string folder = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            return Assembly.LoadFrom(Path.Combine(folder, typeName.Split('.')[0] + ".dll")).GetType(typeName, true);
        }
    }
}
