/*
 * Defines the status values and the result object reported for a loadin installation, and the
 * callback contracts through which the core status and core configuration services call back to
 * clients.
 */
using System;
using Obvilix.Console.Common;
using System.ServiceModel;

namespace Obvilix.Console.SDK.UpdateManager
{
    public enum InstallationStatus
    {
        NowInstalling = 0,
        Failed = 1,
        Pending = 2,
        Installed = 3,
        /// <summary>
        /// These aliases share the values above, so InProgress equals NowInstalling, Failure equals
        /// Failed and Success equals Installed in any comparison.
        /// </summary>
        InProgress = NowInstalling,
        Failure = Failed,
        Success = Installed,
    }

    public class UpdateManagerResult
    {
        /// <summary>
        /// The defaults describe a failed installation with an empty installer name, so a result
        /// that nothing fills in reports failure.
        /// </summary>
        public UpdateManagerResult()
        {
            InstallationStatus = InstallationStatus.Failed;
            InstallerName = String.Empty;
            AllLoadinsInstalled = false;
        }
        public String InstallerName;
        public InstallationStatus InstallationStatus;
        public Boolean AllLoadinsInstalled;
    }
}
namespace Obvilix.Common.Services
{
    [ServiceContract( Name = "CallbackContract", Namespace = "Obvilix.Services.CoreStatus" )]
    public interface IUpdateManagerCallbackContract
    {
        [OperationContract(Name = "OnLoadinStatusUpdate", IsOneWay = true)]
        [NetDataContractFormatAttribute]
        void OnLoadinStatusUpdate( Obvilix.Console.SDK.UpdateManager.UpdateManagerResult result );
    }

    [ServiceContract( Namespace = "Obvilix.Services.CoreConfiguration", Name = "Callback", CallbackContract = typeof( ICoreConfigCallbackContract ) )]
    public interface ICoreConfigCallbackContract : ILockableCallback
    {
        [OperationContract(Name = "OnConfigurationChanged")]
        void OnConfigurationChanged(ProductId product);

        [OperationContract(Name = "OnInitializeWebWolResult")]
        void OnInitializeWebWolResult(WebConsoleInstallResult result);
    }
}
