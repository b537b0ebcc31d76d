using System;
using System.Drawing;
using System.Reflection;
using System.Resources;
using Obvilix.Console.Common;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// The load-in's texts, read from its embedded resources (Obvilix.Console.MMC.DFLoadinResources)
    /// in the current UI culture. Every icon and picture name gives the console's one blank
    /// placeholder.
    /// </summary>
    public static class DFLoadinResourceMgr
    {
        #region Fields

        private static ResourceManager s_resourceManager = new ResourceManager("Obvilix.Console.MMC.DFLoadinResources", typeof(DFLoadinResourceMgr).Assembly);
        private static Tracing s_tracer = new Tracing("DFLoadin", "DFLoadinResourceMgr");

        #endregion

        #region Methods

        /// <summary>
        /// Reads the texts from the named resources of the assembly.
        /// </summary>
        public static void Initialize(string baseName, Assembly assembly)
        {
            s_resourceManager = new ResourceManager(baseName, assembly);
        }

        /// <summary>
        /// The text of a tag; an unknown tag is logged and gives an empty text.
        /// </summary>
        public static string GetString(string tag)
        {
            string text = s_resourceManager.GetString(tag);
            if (null == text)
            {
                s_tracer.Error("No load-in text for tag " + tag);
                text = String.Empty;
            }
            return text;
        }

        /// <summary>
        /// The placeholder icon, whatever the name.
        /// </summary>
        public static Icon GetIcon(string name)
        {
            return ConsoleResourceMgr.GetIcon(name);
        }

        /// <summary>
        /// The placeholder picture, whatever the name.
        /// </summary>
        public static object GetObject(string name)
        {
            return GetIcon(name).ToBitmap();
        }

        #endregion
    }

    /// <summary>
    /// The load-in's pictures by name.
    /// </summary>
    internal static class DFLoadinResources
    {
        internal static Image PropertiesDF
        {
            get { return (Image)DFLoadinResourceMgr.GetObject("PropertiesDF"); }
        }
    }
}
