/*
 * A message view that keeps a static flag recording whether such a view is on screen. The flag is
 * set true in OnShow and false in OnInitialize, OnHide and OnShutdown. Exceptions from show or
 * hide are traced and rethrown.
 */
using Microsoft.ManagementConsole;

namespace Obvilix.Console.MMC
{
    using System;
    using System.Windows.Forms;
    using Obvilix.Console.Common;

    internal class ActiveTaskMessageView : CoreMessageView
    {
        protected Tracing m_Tracer; 
        /// <summary>
        /// Hides the base ScopeNode with a version cast to ConsoleScopeNode, so the view's node
        /// must be of that type.
        /// </summary>
        new public ConsoleScopeNode ScopeNode
        {
            get { return ((ConsoleScopeNode)base.ScopeNode); }
        }

        /// <summary>
        /// Static, so every instance shares one flag and the last show or hide wins.
        /// </summary>
        private static bool m_isVisible;
        public static bool IsVisible { get { return m_isVisible; } }

        #region Protected Members

        protected override void OnInitialize(AsyncStatus status)
        {
            m_isVisible = false;
            base.OnInitialize(status);
            // The tracer is created only after base initialization, and the OnShow and OnHide
            // handlers rely on it.
            m_Tracer = new Tracing("CoreConsole", "MMC3Snapin");
        }

        protected override void OnShutdown(SyncStatus status)
        {
            m_isVisible = false;
            base.OnShutdown(status);
        }

        protected override void OnHide()
        {
            try
            {
                m_isVisible = false;
                base.OnHide();
            }
            catch (Exception ex)
            {
                m_Tracer.Error("Got exception in ActiveTaskMessageView.OnHide()", ex);
                throw;
            }
        }

        protected override void OnShow()
        {
            try
            {
                m_isVisible = true;
                base.OnShow();
            }
            catch (Exception ex)
            {
                m_Tracer.Error("Got exception in ActiveTaskMessageView.OnShow()", ex);
                throw;
            }
        }

        #endregion

        private void SetActiveTasksNodeView()
        {
            // Selects this view's node in the snap-in only when its task tense is Active.
            if ((ScopeNode as TaskTenseNode).Tense == Obvilix.Console.SDK.ETaskTense.Active)
            {
                SnapIn.SelectScopeNode(ScopeNode);
            }
        }
    }
}
