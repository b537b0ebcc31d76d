using System;
using System.Runtime.Serialization;

namespace Obvilix.Common.Services
{
    /// <summary>
    /// The part of the web console set-up that reports: installing the Windows features (package
    /// manager), configuring IIS, creating the web site.
    /// </summary>
    public enum EModuleType
    {
        PackageManager,
        IISManager,
        WebManager
    }

    /// <summary>
    /// Why the Windows package manager failed.
    /// </summary>
    public enum EPackageManagerErrorCodes
    {
        None,
        CannotFindFile,
        SomethingWentWrong
    }

    /// <summary>
    /// One part's result, as ICoreConfigCallbackContract.OnInitializeWebWolResult reports it;
    /// ExeProcessError is the exit code of the program that part ran.
    /// </summary>
    [DataContract(Namespace = "Obvilix.Services.CoreConfiguration")]
    public class WebConsoleInstallResult
    {
        [DataMember]
        public EModuleType Module { get; set; }

        [DataMember]
        public bool Succeeded { get; set; }

        [DataMember]
        public EPackageManagerErrorCodes ManagerError { get; set; }

        [DataMember]
        public int ExeProcessError { get; set; }
    }
}
