// Stand-in for the MMC 3.0 framework (Microsoft.ManagementConsole.dll): property pages and the
// property sheet, shown as a modal dialog with one tab per page.

using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Microsoft.ManagementConsole.Advanced;

namespace Microsoft.ManagementConsole
{
    /// <summary>
    /// A page of a property sheet: its Control fills a tab. The sheet calls OnInitialize when it
    /// opens, OnSetActive/OnKillActive when tabs change, OnApply (Apply), OnOK (OK),
    /// QueryCancel/OnCancel (Cancel) and OnDestroy when it closes.
    /// </summary>
    public abstract class PropertyPage
    {
        private bool m_dirty;
        internal PropertySheet m_sheet;

        protected PropertyPage()
        {
        }

        #region Properties

        public string Title { get; set; }

        public Control Control { get; set; }

        /// <summary>Unsaved changes; the sheet's Apply button is enabled while any page is dirty.</summary>
        public bool Dirty
        {
            get { return m_dirty; }
            set
            {
                m_dirty = value;
                if (m_sheet != null)
                {
                    m_sheet.UpdateApply();
                }
            }
        }

        public PropertySheet ParentSheet
        {
            get { return m_sheet; }
        }

        #endregion

        #region Overridables

        protected virtual void OnInitialize()
        {
        }

        protected virtual bool OnApply()
        {
            return true;
        }

        protected virtual bool OnOK()
        {
            return OnApply();
        }

        protected virtual bool QueryCancel()
        {
            return true;
        }

        protected virtual void OnCancel()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void OnSetActive()
        {
        }

        protected virtual bool OnKillActive()
        {
            return true;
        }

        #endregion

        #region Calls from the sheet

        internal void DoInitialize()
        {
            OnInitialize();
        }

        internal bool DoApply()
        {
            return OnApply();
        }

        internal bool DoOK()
        {
            return OnOK();
        }

        internal bool DoQueryCancel()
        {
            return QueryCancel();
        }

        internal void DoCancel()
        {
            OnCancel();
        }

        internal void DoDestroy()
        {
            OnDestroy();
        }

        internal void DoSetActive()
        {
            OnSetActive();
        }

        internal bool DoKillActive()
        {
            return OnKillActive();
        }

        #endregion
    }

    /// <summary>
    /// The pages that a scope node adds in OnAddPropertyPages.
    /// </summary>
    public class PropertyPageCollection
    {
        private readonly List<PropertyPage> m_pages = new List<PropertyPage>();

        internal PropertyPageCollection()
        {
        }

        public void Add(PropertyPage page)
        {
            m_pages.Add(page);
        }

        internal int Count
        {
            get { return m_pages.Count; }
        }

        internal PropertyPage[] ToArray()
        {
            return m_pages.ToArray();
        }
    }

    /// <summary>
    /// A property sheet: a modal dialog with a tab per page and OK, Cancel and Apply. Dialogs
    /// shown through it are owned by the sheet; it can be used from any thread.
    /// </summary>
    public class PropertySheet
    {
        #region Fields

        private readonly string m_title;
        private readonly PropertyPage[] m_pages;
        private Form m_form;
        private TabControl m_tabs;
        private Button m_apply;
        private int m_activePage = -1;
        private bool m_closing;

        #endregion

        internal PropertySheet(string title, PropertyPageCollection pages)
        {
            m_title = title;
            m_pages = pages.ToArray();
        }

        #region Dialogs owned by the sheet

        public DialogResult ShowDialog(Form form)
        {
            return ConsoleWindow.ShowModal(owner => form.ShowDialog(owner), m_form);
        }

        public DialogResult ShowDialog(CommonDialog commonDialog)
        {
            return ConsoleWindow.ShowModal(owner => commonDialog.ShowDialog(owner), m_form);
        }

        public DialogResult ShowDialog(MessageBoxParameters parameters)
        {
            return ConsoleWindow.ShowModal(parameters.Show, m_form);
        }

        #endregion

        #region Sheet dialog

        /// <summary>Shows the sheet modally over the console window.</summary>
        internal void Run()
        {
            ConsoleWindow.ShowModal(owner =>
            {
                using (Form form = Build())
                {
                    m_form = form;
                    try
                    {
                        foreach (PropertyPage page in m_pages)
                        {
                            page.m_sheet = this;
                            ConsoleWindow.Guard(page.DoInitialize);
                        }
                        UpdateApply();
                        return form.ShowDialog(owner);
                    }
                    finally
                    {
                        m_form = null;
                    }
                }
            }, null);
        }

        private Form Build()
        {
            Form form = new Form();
            form.Text = m_title;
            form.FormBorderStyle = FormBorderStyle.FixedDialog;
            form.MinimizeBox = false;
            form.MaximizeBox = false;
            form.ShowInTaskbar = false;
            form.StartPosition = FormStartPosition.CenterParent;
            m_tabs = new TabControl();
            m_tabs.Dock = DockStyle.Fill;
            Size size = new Size(420, 320);
            foreach (PropertyPage page in m_pages)
            {
                TabPage tab = new TabPage(page.Title);
                if (page.Control != null)
                {
                    size = new Size(System.Math.Max(size.Width, page.Control.Width), System.Math.Max(size.Height, page.Control.Height));
                    page.Control.Dock = DockStyle.Fill;
                    tab.Controls.Add(page.Control);
                }
                m_tabs.TabPages.Add(tab);
            }
            m_tabs.Selecting += (sender, e) => e.Cancel = m_activePage >= 0 && m_activePage != e.TabPageIndex && !KillActive();
            m_tabs.SelectedIndexChanged += (sender, e) => SetActive(m_tabs.SelectedIndex);

            Panel buttons = new Panel();
            buttons.Dock = DockStyle.Bottom;
            buttons.Height = 40;
            buttons.Width = size.Width + 16;
            m_apply = AddButton(buttons, "&Apply", 1, Apply);
            Button cancel = AddButton(buttons, "Cancel", 2, () => { if (QueryCancel()) Close(DialogResult.Cancel); });
            AddButton(buttons, "OK", 3, () => { if (OK()) Close(DialogResult.OK); });
            form.CancelButton = cancel;
            form.Controls.Add(m_tabs);
            form.Controls.Add(buttons);
            form.ClientSize = new Size(size.Width + 16, size.Height + 40 + 32);
            form.Shown += (sender, e) => SetActive(m_tabs.SelectedIndex);
            form.FormClosing += (sender, e) =>
            {
                if (!m_closing)
                {
                    e.Cancel = !QueryCancel();
                    if (!e.Cancel)
                    {
                        Close(DialogResult.Cancel);
                    }
                }
            };
            return form;
        }

        private static Button AddButton(Panel panel, string text, int slot, MethodInvoker click)
        {
            Button button = new Button();
            button.Text = text;
            button.Size = new Size(80, 26);
            button.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            button.Location = new Point(panel.Width - slot * 88, 7);
            button.Click += (sender, e) => click();
            panel.Controls.Add(button);
            return button;
        }

        private void SetActive(int index)
        {
            if (index >= 0 && index != m_activePage)
            {
                m_activePage = index;
                ConsoleWindow.Guard(m_pages[index].DoSetActive);
            }
        }

        private bool KillActive()
        {
            return m_activePage < 0 || ConsoleWindow.Guard(m_pages[m_activePage].DoKillActive);
        }

        private void Apply()
        {
            if (KillActive() && m_pages.All(page => ConsoleWindow.Guard(page.DoApply)))
            {
                foreach (PropertyPage page in m_pages)
                {
                    page.Dirty = false;
                }
            }
        }

        private bool OK()
        {
            if (!KillActive())
            {
                return false;
            }
            for (int i = 0; i < m_pages.Length; i++)
            {
                if (!ConsoleWindow.Guard(m_pages[i].DoOK))
                {
                    m_tabs.SelectedIndex = i;
                    return false;
                }
            }
            return true;
        }

        private bool QueryCancel()
        {
            if (!m_pages.All(page => ConsoleWindow.Guard(page.DoQueryCancel)))
            {
                return false;
            }
            foreach (PropertyPage page in m_pages)
            {
                ConsoleWindow.Guard(page.DoCancel);
            }
            return true;
        }

        private void Close(DialogResult result)
        {
            m_closing = true;
            foreach (PropertyPage page in m_pages)
            {
                ConsoleWindow.Guard(page.DoDestroy);
                page.m_sheet = null;
            }
            m_form.DialogResult = result;
        }

        /// <summary>Enables Apply while a page is dirty; Dirty may be set from any thread.</summary>
        internal void UpdateApply()
        {
            Button apply = m_apply;
            if (apply == null || apply.IsDisposed)
            {
                return;
            }
            if (apply.InvokeRequired)
            {
                apply.BeginInvoke(new MethodInvoker(UpdateApply));
                return;
            }
            apply.Enabled = m_pages.Any(page => page.Dirty);
        }

        #endregion
    }
}
