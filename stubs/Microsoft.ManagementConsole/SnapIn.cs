// Stand-in for the MMC 3.0 framework (Microsoft.ManagementConsole.dll): the snap-in bases, the
// snap-in image list and the installer base.

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

[assembly: InternalsVisibleTo("mmc")]
[assembly: InternalsVisibleTo("Obvilix.Tests")]

namespace Microsoft.ManagementConsole
{
    /// <summary>
    /// Common base of snap-ins: marshalling onto the console's UI thread, the console, the small
    /// images and the initialise/shutdown hooks. The host holds one snap-in, which every node and
    /// view belongs to.
    /// </summary>
    public abstract class SnapInBase
    {
        #region Fields

        internal static SnapInBase s_current;

        private readonly SnapInImageList m_smallImages = new SnapInImageList();
        private readonly Advanced.Console m_console = new Advanced.Console();

        #endregion

        protected SnapInBase()
        {
            s_current = this;
        }

        #region Properties

        /// <summary>True on any thread other than the console window's UI thread.</summary>
        public bool InvokeRequired
        {
            get { return ConsoleWindow.IsOtherThread; }
        }

        public Advanced.Console Console
        {
            get { return m_console; }
        }

        public SnapInImageList SmallImages
        {
            get { return m_smallImages; }
        }

        #endregion

        #region Invoke

        /// <summary>Runs the delegate on the UI thread and returns its result.</summary>
        public object Invoke(Delegate method, params object[] args)
        {
            if (InvokeRequired)
            {
                return ConsoleWindow.Instance.Invoke(method, args);
            }
            try
            {
                return method.DynamicInvoke(args);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        /// <summary>Queues the delegate to the UI thread; without a window it runs at once.</summary>
        public IAsyncResult BeginInvoke(Delegate method, params object[] args)
        {
            ConsoleWindow window = ConsoleWindow.Instance;
            if (window != null && window.IsHandleCreated && !window.IsDisposed)
            {
                return window.BeginInvoke(method, args);
            }
            Invoke(method, args);
            return null;
        }

        #endregion

        #region Overridables

        protected virtual void OnInitialize()
        {
        }

        protected virtual void OnShutdown(AsyncStatus status)
        {
        }

        internal void DoInitialize()
        {
            OnInitialize();
        }

        internal void DoShutdown(AsyncStatus status)
        {
            OnShutdown(status);
        }

        #endregion
    }

    /// <summary>
    /// A stand-alone snap-in with a scope tree under RootNode.
    /// </summary>
    public abstract class SnapIn : SnapInBase
    {
        private ScopeNode m_rootNode;

        public ScopeNode RootNode
        {
            get { return m_rootNode; }
            set
            {
                m_rootNode = value;
                ConsoleWindow.Request(ConsoleWindow.TreeFlag);
            }
        }
    }

    /// <summary>
    /// The snap-in's small (16x16) images, addressed by the nodes' ImageIndex.
    /// </summary>
    public class SnapInImageList
    {
        private readonly List<Image> m_images = new List<Image>();

        internal SnapInImageList()
        {
        }

        public Image this[int index]
        {
            get
            {
                lock (m_images)
                {
                    return m_images[index];
                }
            }
        }

        public void Add(Icon icon)
        {
            lock (m_images)
            {
                m_images.Add(new Icon(icon, 16, 16).ToBitmap());
            }
            ConsoleWindow.Request(ConsoleWindow.ImagesFlag);
        }

        internal Image[] ToArray()
        {
            lock (m_images)
            {
                return m_images.ToArray();
            }
        }
    }

    /// <summary>
    /// Installer base of a snap-in. Registering with MMC needs nothing here: the stand-in host
    /// loads the snap-in by its type name.
    /// </summary>
    public class SnapInInstaller : System.Configuration.Install.Installer
    {
    }
}
