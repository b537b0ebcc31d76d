using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using Obvilix.Common.Services;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Console.Common;
using Obvilix.Console.DataStore;
using Obvilix.Console.SDK.UpdateManager;
using Obvilix.Server.Common;
using Xunit;

namespace Obvilix.Tests
{
    /// <summary>
    /// S2: UpdateManagerServer lists the installers of the auto-install folder, has UpdateManager.exe
    /// install them, and tells its subscribers each installer's result; the console's
    /// UpdateManagerClient offers them as products and follows the install.
    /// </summary>
    public class UpdateManagerTests
    {
        /// <summary>
        /// An installer that ends with the given exit code.
        /// </summary>
        private static void WriteInstaller(string path, int exitCode)
        {
            File.WriteAllText(path, "#!/bin/sh\nexit " + exitCode + "\n");
            Process.Start("chmod", "+x \"" + path + "\"").WaitForExit();
        }

        private static int FreePort()
        {
            TcpListener l_Listener = new TcpListener(IPAddress.Loopback, 0);
            l_Listener.Start();
            int l_Port = ((IPEndPoint)l_Listener.LocalEndpoint).Port;
            l_Listener.Stop();
            return l_Port;
        }

        private static InstallationStatus WaitForResult(UpdateManagerClient client, UpdateManagerProduct product)
        {
            DateTime l_End = DateTime.Now.AddSeconds(60);
            while (client.GetInstallStatus(product) == InstallationStatus.InProgress && DateTime.Now < l_End)
            {
                Thread.Sleep(100);
            }
            return client.GetInstallStatus(product);
        }

        [Fact]
        public void TheConsoleInstallsTheWaitingProductsAndHearsSuccessAndFailure()
        {
            string l_Folder = ServerConfig.Instance.AutoInstall.AutoInstallDirectoryPath;
            string l_Errors = ServerConfig.Instance.AutoInstall.AutoInstallErrorDirectoryPath;
            WriteInstaller(Path.Combine(l_Folder, "a_good.exe"), 0);
            WriteInstaller(Path.Combine(l_Folder, "b_bad.exe"), 3);
            File.WriteAllText(Path.Combine(l_Folder, "readme.txt"), "not an installer");

            // The server class is internal to Obvilix.dll; the Core Server makes it the same way.
            Type l_Type = typeof(DataStoreAccessServerComplete).Assembly.GetType("Obvilix.Server.Core.UpdateManagerServer");
            WcfObjectFactory l_Factory = new WcfObjectFactory("localhost", FreePort());
            ServiceHost l_Host = new ServiceHost(Activator.CreateInstance(l_Type, true));
            l_Host.AddServiceEndpoint(typeof(IUpdateManagerContract), WcfObjectFactory.CreateBinding(), l_Factory.GetEndpointAddress("UpdateManager.svc").Uri);
            l_Host.Open();
            try
            {
                UpdateManagerClient l_Client = new UpdateManagerClient(l_Factory, new Tracing("Tests", "UpdateManager"));
                UpdateManagerProduct[] l_Products = l_Client.GetProducts().ToArray();
                Assert.Equal(new[] { "a_good.exe", "b_bad.exe" }, l_Products.Select(p => p.Name).ToArray());

                l_Client.InstallProduct(l_Products[0]);
                // The run installs every waiting installer, so the second product is not started again.
                l_Client.InstallProduct(l_Products[1]);

                Assert.Equal(InstallationStatus.Success, WaitForResult(l_Client, l_Products[0]));
                Assert.Equal(InstallationStatus.Failure, WaitForResult(l_Client, l_Products[1]));
                Assert.True(File.Exists(Path.Combine(l_Errors, "b_bad.exe")));
                Assert.Empty(l_Client.GetProducts());
                Assert.Throws<ArgumentException>(() => l_Client.InstallProduct(new UpdateManagerProduct("c_gone.msi")));
            }
            finally
            {
                l_Host.Abort();
            }
        }
    }
}
