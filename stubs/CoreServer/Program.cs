// Stand-in Core Server (CoreServer.exe): the program of the Core Server, a server that commands
// other machines and is not in the first commit. It hosts the Core Server's services on loopback
// for consoles to connect to; its data folder is the environment setting OBVILIX_SERVER_DATA
// (ServerConstants.ServerConfigPath), by default Obvilix/CoreServer in the user's application
// data folder.

using System;
using System.IO;
using System.Linq;
using System.Threading;
using Obvilix.Common.Services;
using Obvilix.Console.SDK;
using Obvilix.Server.Common;

namespace Obvilix.Server.CoreServer
{
    /// <summary>
    /// CoreServer.exe [--port N] [--admin USER --password PASSWORD] [--workstations FILE]: serves
    /// until Ctrl+C. With an administrator the server starts as already set up (certificate and
    /// databases configured) and the account can log in; without one an unconfigured server waits
    /// for the console's setup wizard. The network and its agents come from the file
    /// (workstations.xml beside the program by default).
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 0;
            string admin = null;
            string password = null;
            string workstations = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "workstations.xml");
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port":
                        port = Int32.Parse(args[i + 1]);
                        break;
                    case "--admin":
                        admin = args[i + 1];
                        break;
                    case "--password":
                        password = args[i + 1];
                        break;
                    case "--workstations":
                        workstations = args[i + 1];
                        break;
                    default:
                        return Usage();
                }
            }
            if (args.Length % 2 != 0 || (null == admin) != (null == password))
            {
                return Usage();
            }

            if (String.IsNullOrEmpty(Environment.GetEnvironmentVariable(ServerConstants.DataFolderSetting)))
            {
                Environment.SetEnvironmentVariable(ServerConstants.DataFolderSetting,
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Obvilix", "CoreServer"));
            }
            ServerConfig config = ServerConfig.Instance;
            if (port != 0)
            {
                config.ServicePortNumber = port;
            }
            if (config.MachineId == ServerConstants.DefaultServerGuid)
            {
                config.MachineId = Guid.NewGuid().ToString();
            }
            if (null != admin)
            {
                ConfigurationService.SetUpCertificate();
                config.DataStore = new SqlConfig(Environment.MachineName, config.DataStore.CommandTimeout)
                {
                    Configured = true,
                    CoreDatabaseVersion = EDatabaseVersion.Current,
                    EnterpriseDatabaseStatus = EDatabaseStatus.Valid,
                    ReportingDatabaseStatus = EDatabaseStatus.Valid,
                    MembershipDatabaseStatus = EDatabaseStatus.Valid
                };
            }
            ServerConfig.Save();

            CoreServer server = new CoreServer(config.ServicePortNumber);
            if (null != admin)
            {
                foreach (Loadin loadin in server.Loadins.Loadins)
                {
                    SecurityService.SetUpUser(admin, password, null, loadin.DefaultPrivilegeGroups.First(group => group.Name == "Administrator").Identifier);
                }
            }
            AgentReports.Report(workstations, server.Configuration.GetCoreConfiguration().WorkstationPort);
            server.Start();
            System.Console.WriteLine("Core Server at net.tcp://localhost:{0}/ ({1}), data folder {2}. Ctrl+C stops it.",
                server.Port, config.Configured ? "configured" : "not configured", ServerConstants.ServerConfigPath);

            ManualResetEvent stop = new ManualResetEvent(false);
            System.Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            stop.WaitOne();
            server.Stop();
            return 0;
        }

        private static int Usage()
        {
            System.Console.Error.WriteLine("Usage: CoreServer.exe [--port N] [--admin USER --password PASSWORD] [--workstations FILE]");
            return 2;
        }
    }
}
