using System;
using System.ServiceModel;
using Obvilix.Console.SDK;

namespace Obvilix.Common.Services
{
    /// <summary>
    /// The server's file manager ("FileManager.svc"): files that consoles upload (installers)
    /// and files the server made for them (workstation installers, exported certificates).
    /// </summary>
    [ServiceContract(Namespace = "Obvilix.Services.FileManager")]
    public interface IFileManagerContract
    {
        [OperationContract]
        FileId UploadFile(string fileName, EFileManagerLocation location, byte[] content);

        /// <summary>
        /// The file's content; null when the server has no such file.
        /// </summary>
        [OperationContract]
        byte[] DownloadFile(FileId file);

        [OperationContract]
        void RemoveFile(FileId file);
    }
}
