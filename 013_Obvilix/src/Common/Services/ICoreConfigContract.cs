using System;
using System.Collections.Generic;
using System.ServiceModel;
using Obvilix.Console.SDK;

namespace Obvilix.Common.Services
{
    /// <summary>
    /// The server's configuration service ("CoreConfiguration.svc"). Consoles that subscribed
    /// hear of every change of a product's configuration; the web console set-up reports each
    /// part's result to the console that started it. Both go through
    /// <see cref="ICoreConfigCallbackContract"/>.
    /// </summary>
    [ServiceContract(Namespace = "Obvilix.Services.CoreConfiguration", SessionMode = SessionMode.Required,
                     CallbackContract = typeof(ICoreConfigCallbackContract))]
    public interface ICoreConfigContract
    {
        [OperationContract]
        void Subscribe();

        [OperationContract]
        CoreConfiguration GetCoreConfiguration();

        [OperationContract]
        void SetCoreConfiguration(CoreConfiguration configuration);

        [OperationContract]
        CertificateConfiguration GetCertificateConfiguration();

        /// <summary>
        /// Makes the server answer with the named certificate from its machine's Personal store.
        /// </summary>
        [OperationContract]
        void SetCertificateConfiguration(CertificateConfiguration configuration);

        /// <summary>
        /// Copies the server's configuration file aside; false when it could not.
        /// </summary>
        [OperationContract]
        bool BackupServerConfig();

        /// <summary>
        /// Builds an agent installer for workstations from a product configuration document
        /// (AgentConfig.ToXml) and keeps it in the server's file manager.
        /// </summary>
        [OperationContract]
        FileId CreateWorkstationInstaller(string productConfigXml);

        /// <summary>
        /// Exports the server's certificate with its private key, protected by password, into the
        /// server's file manager.
        /// </summary>
        [OperationContract]
        FileId CreateServerCertificate(string password);

        [OperationContract]
        bool IsPortAvailable(int port);

        [OperationContract]
        bool IsIISInstalled();

        [OperationContract]
        List<string> GetIISPackagesRequiredForWebConsole();

        /// <summary>
        /// Installs and configures IIS; the package manager and IIS parts report through
        /// OnInitializeWebWolResult.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void ConfigureIIS();

        /// <summary>
        /// Creates the web console's site; reports through OnInitializeWebWolResult.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void InitializeWebWolConsole(WebConsoleConfiguration configuration);

        /// <summary>
        /// Creates the wake-up web service; reports through OnInitializeWebWolResult.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void InitializeWakeupService(WebConsoleConfiguration configuration);
    }
}
