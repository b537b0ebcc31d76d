using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Resources;

namespace Obvilix.Console.Common
{
    /// <summary>
    /// The console's texts and pictures, read from the resources embedded in this assembly
    /// (Obvilix.Console.Common.ConsoleResources) in the current UI culture. Every icon name gives
    /// the same blank placeholder icon.
    /// </summary>
    public static class ConsoleResourceMgr
    {
        #region Fields

        private const string ResourcesBaseName = "Obvilix.Console.Common.ConsoleResources";
        private const string BlankIconResourceName = "Obvilix.Console.Common.Blank.ico";

        private static readonly object s_lock = new object();
        private static ResourceManager s_resourceManager;
        private static CultureInfo s_currCulture;
        private static Tracing s_tracer = new Tracing("CoreConsole", "ConsoleResourceMgr");

        #endregion

        #region Properties

        /// <summary>
        /// The culture the texts are read in: the UI culture at the first use.
        /// </summary>
        public static CultureInfo CurrCulture
        {
            get
            {
                Initialize();
                return s_currCulture;
            }
        }

        public static string TwoLetterLanguageName
        {
            get { return CurrCulture.TwoLetterISOLanguageName; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Opens the resources once; every other member calls it first.
        /// </summary>
        public static void Initialize()
        {
            lock (s_lock)
            {
                if (null == s_resourceManager)
                {
                    s_currCulture = CultureInfo.CurrentUICulture;
                    s_resourceManager = new ResourceManager(ResourcesBaseName, typeof(ConsoleResourceMgr).Assembly);
                }
            }
        }

        /// <summary>
        /// The text of a tag; an unknown tag is logged and gives an empty text.
        /// </summary>
        public static string GetString(string tag)
        {
            Initialize();
            string text = s_resourceManager.GetString(tag, s_currCulture);
            if (null == text)
            {
                s_tracer.Error("No console text for tag " + tag);
                text = String.Empty;
            }
            return text;
        }

        /// <summary>
        /// The resource of that name (an image, ...), or null when there is none.
        /// </summary>
        public static object GetObject(string name)
        {
            Initialize();
            return s_resourceManager.GetObject(name, s_currCulture);
        }

        /// <summary>
        /// The placeholder icon, whatever the name.
        /// </summary>
        public static Icon GetIcon(string name)
        {
            using (Stream stream = typeof(ConsoleResourceMgr).Assembly.GetManifestResourceStream(BlankIconResourceName))
            {
                return new Icon(stream);
            }
        }

        #endregion
    }
}
