/*
 * Shows a dialog that lists each action whose behaviour may be configured, grouped by product, and
 * lets the user edit and save those behaviours. The constructor reads the product action
 * behaviours from the task processor and skips any action that disallows configuration, as well as
 * the take-over action. For each action it keeps, it fills two parallel lists and adds one list
 * view row. Editing goes through EditActionBehaviour and changes only the in-memory behaviour and
 * its row. Nothing is saved until Apply or OK calls UpdateActionBehaviours, which copies each kept
 * behaviour into a freshly fetched collection and stores it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using Microsoft.ManagementConsole;

using Obvilix.Console.SDK;
using Obvilix.Console.Common;

using Obvilix.Server.TaskProcessor;

namespace Obvilix.Console.MMC
{
    public class ConfigureActionBehaviour : CoreForm
    {
        ConsoleSnapin m_cSnapin;
        /// <summary>
        /// Holds the behaviours being edited. Entry i pairs with m_actionInfoList[i] and with list
        /// view item i, because all three are appended together in the constructor; EditBtn_Click
        /// and UpdateActionBehaviours rely on that shared index.
        /// </summary>
        List<ActionBehaviour> m_actionsList = new List<ActionBehaviour>();
        List<ActionInfo> m_actionInfoList = new List<ActionInfo>();
        CoreServiceClient m_coreClient;

        private System.ComponentModel.IContainer components = null;
        private Label label1;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader3;
        private ColumnHeader columnHeader4;
        private ColumnHeader columnHeader5;
        private ListView m_ActionsListView;
        private Button m_EditBtn;
        private Button button2;
        private Button btnApply;
        private Button button4;

        /// <summary>
        /// Localized strings shown in the EnableActiveTime and EnableAutomaticWOL columns in place
        /// of the raw bool values.
        /// </summary>
        string localizedValueOfTrue = ConsoleResourceMgr.GetString("tag_cab_True");
        string localizedValueOfFalse = ConsoleResourceMgr.GetString("tag_cab_False");
        public ConfigureActionBehaviour(ConsoleSnapin cs, CoreServiceClient coreClient)
        {
            InitializeComponent();

            // Apply starts disabled and is enabled only after an edit is confirmed in
            // EditBtn_Click.
            this.btnApply.Enabled = false;
            this.m_cSnapin = cs;
            this.m_coreClient = coreClient;
            this.m_ActionsListView.SmallImageList = new ImageList();
            ActionBehaviour ab;
            ProductActionBehaviourCollection productActionBehaviours = m_coreClient.TaskProcessorHelper.GetProductActionBehaviours();
            foreach (KeyValuePair<ProductId, Dictionary<ActionId, ActionBehaviour>> productActionConfigPair in productActionBehaviours.ActionBehavioursByProduct)
            {
                ProductInfo productInfo = m_coreClient.LoadinManager.FindLoadin(productActionConfigPair.Key).ProductInfo;
                // One list view group per product, named by its display name; that product's kept
                // actions are placed in it below.
                ListViewGroup group = new ListViewGroup(productInfo.DisplayName);
                group.Name = productInfo.DisplayName;
                this.m_ActionsListView.Groups.Add(group);

                foreach (KeyValuePair<ActionId, ActionBehaviour> actionConfigPair in productActionConfigPair.Value)
                {
                    ActionInfo thisActionInfo = productActionBehaviours.ActionInfo[actionConfigPair.Key];
                    // Edits go to this newly constructed ActionBehaviour; the behaviours held by
                    // the task processor change only in UpdateActionBehaviours.
                    ab = new ActionBehaviour(actionConfigPair.Value);

                    bool takeOverAction = CoreLoadinConstants.takeOverWorkstationActionId.Equals(thisActionInfo.ActionId);

                    // skip actions that should not have their action behaviour adjusted, like 'TakeOver', and any others that can be defined
                    if (ab.EnableBehaviourConfiguration && !takeOverAction)
                    {
                        m_actionsList.Add(ab);
                        m_actionInfoList.Add(thisActionInfo);
                        string menuPath = thisActionInfo.SubmenuPath;
                        // Backslashes in the submenu path become colons, so a path
                        // "Power\Advanced" with display name "Shutdown" gives the row text
                        // "Power:Advanced: Shutdown"; an empty path gives just the display name.
                        menuPath = menuPath.Replace("\\", ":");
                        string itemName;
                        if (menuPath.Length > 0)
                            itemName = menuPath + ": " + thisActionInfo.DisplayName;
                        else
                            itemName = thisActionInfo.DisplayName;
                        ListViewItem item = new ListViewItem(itemName, group);

                        // The columns after the name are, in order, the active time flag, the
                        // active time text and the automatic WOL flag; EditBtn_Click rebuilds them
                        // in the same order.
                        string activeTime = ab.EnableActiveTime ? localizedValueOfTrue : localizedValueOfFalse;
                        item.SubItems.Add(activeTime);
                        item.SubItems.Add(DisplayActiveTime(ab));
                        string automaticWol = ab.EnableAutomaticWOL ? localizedValueOfTrue : localizedValueOfFalse;
                        item.SubItems.Add(automaticWol);

                        this.m_cSnapin.GetLoadinImageIndex(productInfo.ProductId.ToString() + ":16x16ProductIcon");
                        if (m_coreClient.Loadins.Count <= ConsoleConfig.MinNumLoadinsForAutoProductSubmenus )
                        {
                            this.m_cSnapin.GetLoadinImageIndex(thisActionInfo.NormalizedIconTag);
                        }
                        // Implied that the icon generated just before this has worked fine
                        Image image = this.m_cSnapin.SmallImages[m_cSnapin.GetLoadinImageIndex(thisActionInfo.NormalizedIconTag)];
                        this.m_ActionsListView.SmallImageList.Images.Add(image);
                        // One image is added per row, so the last index in the image list is this
                        // row's icon.
                        item.ImageIndex = this.m_ActionsListView.SmallImageList.Images.Count - 1;

                        this.m_ActionsListView.Items.Add(item);
                    }
                }
            }
        }

        private void EditBtn_Click(object sender, EventArgs e)
        {
            // Edit needs exactly one selected row; double-clicking the list also lands here, and
            // with nothing selected it does nothing.
            if( this.m_ActionsListView.SelectedIndices.Count != 1)
                return;
            // The row index is also the index into both parallel lists.
            int selectedIndex = this.m_ActionsListView.SelectedIndices[0];
            ActionBehaviour ab = m_actionsList[selectedIndex];
            ActionInfo actionInfo = m_actionInfoList[selectedIndex];
            EditActionBehaviour editBox = new EditActionBehaviour(m_coreClient, actionInfo, ab);

            if (editBox.ShowDialog() == DialogResult.OK)
            {
                this.btnApply.Enabled = true;
                // The confirmed settings are copied into the held behaviour only; they are saved
                // later by Apply or OK.
                ab.CopySettingsFrom(editBox.Behaviour);
                ListViewItem lvi = this.m_ActionsListView.Items[selectedIndex];
                // Removes sub-items from the end down to index 1, keeping index 0 (the row text),
                // so the three columns can be re-added with the new values; with four sub-items it
                // removes indices 3, 2 and 1.
                for (int i = lvi.SubItems.Count - 1; i > 0; i--)
                    lvi.SubItems.RemoveAt(i);
                string activeTime = ab.EnableActiveTime ? localizedValueOfTrue : localizedValueOfFalse;
                lvi.SubItems.Add(activeTime);
                lvi.SubItems.Add(DisplayActiveTime(ab));
                string automaticWol = ab.EnableAutomaticWOL ? localizedValueOfTrue : localizedValueOfFalse;
                lvi.SubItems.Add(automaticWol);
            }

        }

        /// <summary>
        /// Returns the active time column text: the not-available text unless the active time is
        /// editable, otherwise the total in the unit that GetActiveTimeCategory picks. For example,
        /// two days gives "2" plus the plural day text, and exactly one hour gives "1" plus the
        /// singular hour text; a category matching no case keeps the not-available text.
        /// </summary>
        private string DisplayActiveTime(ActionBehaviour ab)
        {
            string  displayActiveTime = ConsoleResourceMgr.GetString( "tag_cab_NotAvailable");
            if (ab.IsActiveTimeEditable)
            {
                switch (EditActionBehaviour.GetActiveTimeCategory(ab.ActiveTime))
                {
                    case EditActionBehaviour.EActiveTimeForAction.ActiveTime_Days:
                        displayActiveTime = ab.ActiveTime.TotalDays.ToString() + (ab.ActiveTime.TotalDays > 1 ? ConsoleResourceMgr.GetString("tag_cab_Days") : ConsoleResourceMgr.GetString("tag_cab_Day"));
                        break;
                    case EditActionBehaviour.EActiveTimeForAction.ActiveTime_Hours:
                        displayActiveTime = ab.ActiveTime.TotalHours.ToString() + (ab.ActiveTime.TotalHours > 1 ? ConsoleResourceMgr.GetString("tag_cab_Hours") : ConsoleResourceMgr.GetString("tag_cab_Hour"));
                        break;
                    case EditActionBehaviour.EActiveTimeForAction.ActiveTime_Minutes:
                        displayActiveTime = ab.ActiveTime.TotalMinutes.ToString() + (ab.ActiveTime.TotalMinutes > 1 ? ConsoleResourceMgr.GetString("tag_cab_Minutes") : ConsoleResourceMgr.GetString("tag_cab_Minute"));
                        break;
                }
            }
            return displayActiveTime;
        }

        private void OnSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
        {
            // Edit is enabled only while a row is selected.
            this.m_EditBtn.Enabled = (this.m_ActionsListView.SelectedItems.Count != 0);
        }

        private void OkBtn_Click(object sender, EventArgs e)
        {
            btnApply_Click(sender, e);  // this should simply save settings and return,
                                        //  The UI button is DialogResult.OK, so the form will
                                        //  close automatically
        }

        private void btnApply_Click(object sender, EventArgs e)
        {
            // Apply is disabled before saving so it stays off until the next confirmed edit.
            this.btnApply.Enabled = false;
            UpdateActionBehaviours();
        }

        /// <summary>
        /// Fetches the collection again, copies each held behaviour into the entry with the same
        /// ActionId, and sends the whole collection back; actions left out by the constructor keep
        /// their fetched settings.
        /// </summary>
        private void UpdateActionBehaviours()
        {
            ProductActionBehaviourCollection productActionBehaviours = m_coreClient.TaskProcessorHelper.GetProductActionBehaviours();
            for (int i = 0; i < m_actionsList.Count; i++)
            {
                ActionInfo thisActionInfo = m_actionInfoList[i];
                productActionBehaviours[thisActionInfo.ActionId].CopySettingsFrom(m_actionsList[i]);
            }
            m_coreClient.TaskProcessorHelper.SetProductActionBehaviours(productActionBehaviours);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out the controls from resources. button2 returns OK after saving through
        /// OkBtn_Click, button4 returns Cancel without saving, and a double-click on the list acts
        /// like the Edit button.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConfigureActionBehaviour));
            this.label1 = new Label();
            this.columnHeader1 = new ColumnHeader();
            this.columnHeader3 = new ColumnHeader();
            this.columnHeader4 = new ColumnHeader();
            this.columnHeader5 = new ColumnHeader();
            this.m_ActionsListView = new ListView();
            this.m_EditBtn = new Button();
            this.button2 = new Button();
            this.btnApply = new Button();
            this.button4 = new Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // columnHeader1
            // 
            resources.ApplyResources(this.columnHeader1, "columnHeader1");
            // 
            // columnHeader3
            // 
            resources.ApplyResources(this.columnHeader3, "columnHeader3");
            // 
            // columnHeader4
            // 
            resources.ApplyResources(this.columnHeader4, "columnHeader4");
            // 
            // columnHeader5
            // 
            resources.ApplyResources(this.columnHeader5, "columnHeader5");
            // 
            // m_ActionsListView
            // 
            resources.ApplyResources(this.m_ActionsListView, "m_ActionsListView");
            this.m_ActionsListView.Columns.AddRange(new ColumnHeader[] {
                this.columnHeader1,
                this.columnHeader3,
                this.columnHeader4,
                this.columnHeader5});
            this.m_ActionsListView.FullRowSelect = true;
            this.m_ActionsListView.MinimumSize = new Size(500, 200);
            this.m_ActionsListView.MultiSelect = false;
            this.m_ActionsListView.Name = "m_ActionsListView";
            this.m_ActionsListView.UseCompatibleStateImageBehavior = false;
            this.m_ActionsListView.View = System.Windows.Forms.View.Details;
            this.m_ActionsListView.ItemSelectionChanged += new ListViewItemSelectionChangedEventHandler(this.OnSelectionChanged);
            this.m_ActionsListView.DoubleClick += new EventHandler(this.EditBtn_Click);
            // 
            // m_EditBtn
            // 
            resources.ApplyResources(this.m_EditBtn, "m_EditBtn");
            this.m_EditBtn.Name = "m_EditBtn";
            this.m_EditBtn.UseVisualStyleBackColor = true;
            this.m_EditBtn.Click += new EventHandler(this.EditBtn_Click);
            // 
            // button2
            // 
            resources.ApplyResources(this.button2, "button2");
            this.button2.DialogResult = DialogResult.OK;
            this.button2.Name = "button2";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new EventHandler(this.OkBtn_Click);
            // 
            // btnApply
            // 
            resources.ApplyResources(this.btnApply, "btnApply");
            this.btnApply.Name = "btnApply";
            this.btnApply.UseVisualStyleBackColor = true;
            this.btnApply.Click += new EventHandler(this.btnApply_Click);
            // 
            // button4
            // 
            resources.ApplyResources(this.button4, "button4");
            this.button4.DialogResult = DialogResult.Cancel;
            this.button4.Name = "button4";
            this.button4.UseVisualStyleBackColor = true;
            // 
            // ConfigureActionBehaviour
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.button4);
            this.Controls.Add(this.btnApply);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.m_EditBtn);
            this.Controls.Add(this.m_ActionsListView);
            this.Controls.Add(this.label1);
            this.Name = "ConfigureActionBehaviour";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
