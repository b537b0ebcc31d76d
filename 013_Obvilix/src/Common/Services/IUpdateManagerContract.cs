using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace Obvilix.Common.Services
{
    /// <summary>
    /// The server's load-in installer service: it lists the installers in the auto-install folder
    /// and installs them all, telling each subscribed console of every installer's progress
    /// through <see cref="IUpdateManagerCallbackContract"/>.
    /// </summary>
    [ServiceContract(Namespace = "Obvilix.Services.CoreStatus", SessionMode = SessionMode.Required,
                     CallbackContract = typeof(IUpdateManagerCallbackContract))]
    public interface IUpdateManagerContract
    {
        /// <summary>
        /// The file names of the installers waiting in the auto-install folder, sorted; these are
        /// the ones that InstallLoadins installs.
        /// </summary>
        [OperationContract]
        List<string> GetLoadinInstallers();

        [OperationContract]
        void InstallLoadins();

        [OperationContract]
        bool KeepAlive();

        [OperationContract]
        void Subscribe();

        [OperationContract]
        void Unsubscribe();
    }
}
