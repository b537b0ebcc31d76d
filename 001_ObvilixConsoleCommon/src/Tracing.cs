using System;
using System.Diagnostics;
using System.IO;

namespace Obvilix.Console.Common
{
    /// <summary>
    /// Writes a module's trace, warning and error lines, each marked with the module and tag, to
    /// the debug output and to the log file of the program under the user's application-data
    /// folder (the temp folder when that cannot be written). A failed assertion is logged as an
    /// error.
    /// </summary>
    [Serializable]
    public class Tracing
    {
        #region Fields

        private static readonly object s_fileLock = new object();
        private static string s_logFilePath;

        private readonly string m_module;
        private readonly string m_tag;

        #endregion

        #region Construction

        public Tracing(string module, string tag)
        {
            m_module = module;
            m_tag = tag;
        }

        #endregion

        #region Properties

        /// <summary>
        /// "module:tag", as it appears on every line.
        /// </summary>
        public string ModuleTag
        {
            get { return m_module + ":" + m_tag; }
        }

        #endregion

        #region Methods

        public void Trace(string message)
        {
            Write("TRACE", message);
        }

        public void Trace(string message, Exception exception)
        {
            Write("TRACE", message + " " + exception);
        }

        public void Warning(string message)
        {
            Write("WARNING", message);
        }

        public void Warning(string message, Exception exception)
        {
            Write("WARNING", message + " " + exception);
        }

        public void Error(string message)
        {
            Write("ERROR", message);
        }

        public void Error(Exception exception)
        {
            Write("ERROR", Convert.ToString(exception));
        }

        public void Error(string message, Exception exception)
        {
            Write("ERROR", message + " " + exception);
        }

        public void Assert(bool condition)
        {
            Assert(condition, String.Empty);
        }

        public void Assert(bool condition, string message)
        {
            if (!condition)
            {
                Write("ERROR", "Assertion failed: " + message + Environment.NewLine + new StackTrace(1, false));
            }
        }

        private void Write(string level, string message)
        {
            string line = String.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2} {3}: {4}",
                DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId, level, ModuleTag, message);
            Debug.WriteLine(line);
            lock (s_fileLock)
            {
                try
                {
                    File.AppendAllText(LogFilePath, line + Environment.NewLine);
                }
                catch (Exception)
                {
                    // Logging never stops the caller; the line went to the debug output.
                }
            }
        }

        /// <summary>
        /// &lt;application data&gt;/Obvilix/Logs/&lt;program name&gt;.log, or the same under
        /// the temp folder when the application-data folder cannot be written.
        /// </summary>
        private static string LogFilePath
        {
            get
            {
                if (s_logFilePath == null)
                {
                    string fileName = Path.GetFileNameWithoutExtension(AppDomain.CurrentDomain.FriendlyName);
                    foreach (char c in Path.GetInvalidFileNameChars())
                    {
                        fileName = fileName.Replace(c, '_');
                    }
                    fileName += ".log";
                    string dir;
                    try
                    {
                        dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Obvilix", "Logs");
                        Directory.CreateDirectory(dir);
                    }
                    catch (Exception)
                    {
                        dir = Path.Combine(Path.GetTempPath(), "Obvilix", "Logs");
                        Directory.CreateDirectory(dir);
                    }
                    s_logFilePath = Path.Combine(dir, fileName);
                }
                return s_logFilePath;
            }
        }

        #endregion
    }
}
