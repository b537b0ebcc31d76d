using System;
using System.IO;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Console.SDK;
using Tracing = Obvilix.Console.Common.Tracing;

namespace Obvilix.Common.Services
{
    /// <summary>
    /// The console's side of the server's file manager ("FileManager.svc"). A call that fails is
    /// logged and answers null (or false).
    /// </summary>
    public class FileManagerClient : WcfClient<IFileManagerContract>
    {
        #region Construction

        public FileManagerClient(WcfObjectFactory factory)
            : base(factory, "FileManager.svc", new Tracing("CoreServiceClient", "FileManager"))
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Sends what is left of the stream to the server as the file fileName.
        /// </summary>
        public FileId UploadFile(string fileName, EFileManagerLocation location, Stream content)
        {
            try
            {
                using (MemoryStream buffer = new MemoryStream())
                {
                    content.CopyTo(buffer);
                    return Contract.UploadFile(fileName, location, buffer.ToArray());
                }
            }
            catch (Exception e)
            {
                HandleError(e);
                return null;
            }
        }

        public Stream DownloadFile(FileId file)
        {
            try
            {
                byte[] content = Contract.DownloadFile(file);
                return null == content ? null : new MemoryStream(content, false);
            }
            catch (Exception e)
            {
                HandleError(e);
                return null;
            }
        }

        public bool RemoveFile(FileId file)
        {
            try
            {
                Contract.RemoveFile(file);
                return true;
            }
            catch (Exception e)
            {
                HandleError(e);
                return false;
            }
        }

        #endregion
    }
}
