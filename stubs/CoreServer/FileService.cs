// Stand-in Core Server (CoreServer.exe): its file manager (FileManager.svc), which stands in for
// the Core Server's own. The files are kept in memory.

using System.Collections.Generic;
using System.ServiceModel;
using Obvilix.Common.Services;
using Obvilix.Console.SDK;

namespace Obvilix.Server.CoreServer
{
    /// <summary>
    /// The files that consoles uploaded and that the server made for them, by id.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    internal class FileService : IFileManagerContract
    {
        #region Fields

        public static readonly FileService Instance = new FileService();

        private readonly Dictionary<FileId, byte[]> m_files = new Dictionary<FileId, byte[]>();

        #endregion

        #region Methods

        /// <summary>
        /// Keeps a file's content under a new id.
        /// </summary>
        public FileId Keep(byte[] content)
        {
            FileId file = new FileId();
            lock (m_files)
            {
                m_files[file] = content;
            }
            return file;
        }

        #endregion

        #region IFileManagerContract

        public FileId UploadFile(string fileName, EFileManagerLocation location, byte[] content)
        {
            return Keep(content);
        }

        public byte[] DownloadFile(FileId file)
        {
            lock (m_files)
            {
                byte[] content;
                return m_files.TryGetValue(file, out content) ? content : null;
            }
        }

        public void RemoveFile(FileId file)
        {
            lock (m_files)
            {
                m_files.Remove(file);
            }
        }

        #endregion
    }
}
