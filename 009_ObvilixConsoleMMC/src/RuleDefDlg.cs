using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Obvilix.Console.Common;
using Obvilix.Console.SDK.Groups;
using Obvilix.Console.MMC;
using Obvilix.Common.Groups;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// A complex ruledef dialog. Allows adding/deleting/editing clauses in a rule
    /// </summary>
    internal class RuleDefDlg : Obvilix.Console.SDK.CoreForm
    {
        protected Tracing Tracer { get; set; }
        string sSep = "...";
        PublicRule m_Rule;
        PublicRule m_ChangedRule;
        GroupWksFilterDlg m_GroupWksFilterDlg;
        private CoreServerNode m_serverNode;
        GroupsManager GroupsManager => m_serverNode.CoreService.GroupsManagerReal;

        private System.ComponentModel.IContainer components;
        private Label label1;
        private TextBox m_RuleName;
        private Button m_btnAdd;
        private Button m_btnDelete;
        private Button m_btnOK;
        private Button m_btnCancel;
        private ListBox m_RulesList;
        private Button m_btnEdit;
        private Label label2;

        // NOTE: pass in null if creating a new rule
        public RuleDefDlg(PublicRule rule, CoreServerNode serverNode, GroupWksFilterDlg groupWksFilterDlg)
        {
            // The caller's rule is left untouched and all edits go to a new working rule in
            // m_Rule. The caller's clause list and name change only in the OK handler, so Cancel
            // leaves them as they were.
            InitializeComponent();
            Tracer = new Tracing("CoreConsole", "RuleDefDlg");
            m_serverNode = serverNode;

            m_ChangedRule = rule;
            m_Rule = GroupsManager.Factory.CreatePublicRule();

            m_GroupWksFilterDlg = groupWksFilterDlg;

            // this applies only if input rule is not null
            if (rule != null)
            {
                // Name generation is switched off while the saved clauses are loaded, because
                // AddClauseToListBox would otherwise replace the saved name after each clause. The
                // rule's own setting is restored once loading is done.
                m_Rule.GenerateName = false;

                m_RuleName.Text = m_ChangedRule.Name;
                m_Rule.Name = m_ChangedRule.Name;
                foreach (Clause clause in rule)
                {
                    m_Rule.Add(clause);
                    AddClauseToListBox(-1, clause);
                }
                m_Rule.GenerateName = m_ChangedRule.GenerateName;
            }
        }

        public PublicRule GetRule()
        {
            // Returns null when a new rule was requested and the dialog was not confirmed with OK.
            return m_ChangedRule;
        }

        // add a clause to the rule being edited
        private void m_btnAdd_Click(object sender, System.EventArgs e)
        {
            ClauseDefDlg dlg = new ClauseDefDlg(null, m_serverNode);

            if (DialogResult.OK == dlg.ShowDialog())
            {
                Clause clause = dlg.GetClause();
                // The clause must be in m_Rule before its row is added. Selecting the new row
                // enables Edit and Delete only while the index is below m_Rule.Count.
                m_Rule.Add(clause);
                AddClauseToListBox(-1, clause);
            }
        }

        // edit a clause
        private void m_btnEdit_Click(object sender, System.EventArgs e)
        {
            int iPos = m_RulesList.SelectedIndex;
            if (iPos >= 0 && iPos < m_Rule.Count)
            {
                ClauseDefDlg dlg = new ClauseDefDlg(GetClause(iPos), m_serverNode);
                if (DialogResult.OK == dlg.ShowDialog())
                {
                    ReplaceClause(iPos, dlg.GetClause());
                }
            }
        }

        // replace a clause by another clause
        private void ReplaceClause(int iPos, Clause newClause)
        {
            // Rule and list rows stay index-aligned, so row n shows clause n. The row is removed
            // before the insert so that AddClauseToListBox sees the correct row count when it
            // decides on the trailing AND.
            Clause clause = GetClause(iPos);
            m_Rule.Remove(clause);
            m_RulesList.Items.RemoveAt(iPos); // the physical row will remain until we add a new row
            m_Rule.Insert(iPos, newClause);
            AddClauseToListBox(iPos, newClause);
        }

        // adds a clause to the list
        // if iPos is negative, it simply appends the string at the end
        private void AddClauseToListBox(int iPos, Clause clauseDef)
        {
            if (iPos < 0)
            {
                // For example, with 2 rows iPos becomes 2, the new row gets no AND, and
                // UpdatePreviousRow adds one to row 1.
                iPos = m_RulesList.Items.Count;
            }

            string sClause = clauseDef.GetDescription(Tracer, m_serverNode);
            // not the last one, need to append an 'AND'
            if (iPos != m_RulesList.Items.Count)
            {
                sClause += ComparisonStrings.sAND;
            }
            m_RulesList.Items.Insert(iPos, sClause);
            // Setting the selection raises SelectedIndexChanged, which refreshes the Edit and
            // Delete buttons.
            m_RulesList.SelectedIndex = iPos;
            
            // we have to update the previous row as well
            UpdatePreviousRow(iPos - 1);

            if (m_Rule.GenerateName)
            {
                UpdateRuleName();
            }
        }

        // side effect of updating the state of the edit/delete buttons
        private void OnRulesListSelectionChanged(object sender, System.EventArgs e)
        {
            int iPos = m_RulesList.SelectedIndex;
            bool bEnabled = (iPos >= 0 && iPos < m_Rule.Count);
            m_btnDelete.Enabled = bEnabled;
            m_btnEdit.Enabled = bEnabled;
        }

        // delete a clause from a ruleDef
        private void m_btnDelete_Click(object sender, System.EventArgs e)
        {
            int iPos = m_RulesList.SelectedIndex;
            // sanity check ...
            if (iPos >= 0 
                && iPos < m_Rule.Count 
                && DialogResult.Yes == MessageBox
                                .Show(ConsoleResourceMgr.GetString("tag_af_SureDeleteRule")
                                     , ConsoleResourceMgr.GetString("tag_wipc_RemoteUacNotDisabledWarning_Title")
                                     , MessageBoxButtons.YesNo))
            {
                Clause clause = GetClause(iPos);
                m_Rule.Remove(clause);
                m_RulesList.Items.RemoveAt(iPos);
                // If the last row was deleted, the row that is now last loses its trailing AND.
                UpdatePreviousRow(iPos - 1);
                // This runs even for a typed name. That name is kept as is but can still gain a
                // "[n]" suffix if it collides.
                UpdateRuleName();
            }
        }

        // updates the rule name if generated automatically
        // also updates the text box that holds the rule name
        private void UpdateRuleName()
        {
            if (m_Rule.GenerateName)
            {
                // generate the new rule name
                m_Rule.Name = m_Rule.Count > 0 ? GetClause(0).GetDescription(Tracer, m_serverNode) : "";
                m_Rule.Name += m_Rule.Count > 1 ? sSep : "";
            }
            string sNewRuleName = m_Rule.Name;
            
            // we want to append a index to the ruleName to make sure there are no similar names
            // in case there is already a rule 
            int iCount = 1;
            // Suffixes are built on the base name, not stacked. If "X" and "X[1]" both exist, the
            // result is "X[2]". The loop ends at the first free name.
            while (true)
            {
                if (RuleNameAlreadyExists(sNewRuleName))
                {
                    sNewRuleName = m_Rule.Name + "[" + iCount + "]";
                }
                else
                {
                    m_Rule.Name = sNewRuleName;
                    break;
                }
                ++iCount;
            }
            m_RuleName.Text = m_Rule.Name;
        }

        private bool RuleNameAlreadyExists(string sName)
        {
            bool bResult = false;
            PublicRule rule = m_Rule;
            // NOTE: we are repeating a bit of code here to make my life easier
            // because the logic is slightly different depending on what is the original
            // state.
            // If we are creating a new Rule, we need to look at DB only.
            // If we are updating a Rule, we need to use the updated rule for comparison purpose.
            if (m_ChangedRule != null)
            {
                rule = m_ChangedRule;
            }

            // The candidate is trimmed but stored names are not. Matching ignores case in the
            // current culture. The rule itself (the edited one, or the new working rule) is
            // excluded by Id, so it never clashes with itself.
            sName = sName.Trim();

            // consider DB only =
            // all public rules in DB *minus* rules to be deleted *minus* rules to be update *plus* new rules
            foreach (RuleId id in GroupsManager.GetAllPublicRules())
            {
                PublicRule pr = GroupsManager.GetPublicRule(id);
                if (pr.Name.Equals(sName, StringComparison.CurrentCultureIgnoreCase) && pr.Id != rule.Id)
                {
                    bResult = true;
                    break;
                }
            }

            // consider DB + scope
            if (!bResult)
            {
                // prepare a list of rules to consider: rules from DB + rules from scope - rules deleted from scope
                List<PublicRule> rules = new List<PublicRule>();
                // all public rules in DB minus rule to delete + new rules => we could also refresh the rules cache
                // but why bother, UI is run only from a single console instance...
                rules.AddRange(m_GroupWksFilterDlg.NewRules);
                rules.AddRange(m_GroupWksFilterDlg.RulesToUpdate);
                foreach(PublicRule prDeleted in m_GroupWksFilterDlg.DeletedRules)
                {
                    rules.Remove(prDeleted);
                }

                foreach(PublicRule pr in rules)
                {
                    if (pr.Name.Equals(sName, StringComparison.CurrentCultureIgnoreCase) && pr.Id != rule.Id)
                    {
                        bResult = true;
                        break;
                    }
                }
            }

            return bResult;
        }

        // this is called whenever we delete/change an existing clause
        // it takes care of adding/removing the 'AND' when needed
        private void UpdatePreviousRow(int iPos)
        {
            if (iPos >= 0)
            {
                string sClause = m_RulesList.Items[iPos].ToString();
                // determine whether we have an 'AND' or not
                int iAND = sClause.LastIndexOf(ComparisonStrings.sAND);
                bool bHasAnd = (-1 != iAND);
                // determine whether we have more rows after yet
                bool bNeedAND = (iPos != m_RulesList.Items.Count - 1);

                if (bNeedAND && !bHasAnd)
                {
                    sClause += ComparisonStrings.sAND;
                }
                else if (!bNeedAND && bHasAnd)
                {
                    sClause = sClause.Remove(iAND);
                }
                m_RulesList.Items[iPos] = sClause;
            }
        }

        private void m_btnOK_Click(object sender, System.EventArgs e)
        {
            string sOutput = "";
            // Both error texts are collected so they appear together in one message box.
            if (m_Rule.Count <= 0)
            {
                sOutput += ConsoleResourceMgr.GetString("tag_af_EmptyRule");
            }
            
            // An empty name, e.g. after the text box was cleared, turns generation back on and
            // derives a name from the clauses.
            if (m_Rule.Name.Length == 0)
            {
                m_Rule.GenerateName = true;
                UpdateRuleName();
            }

            if (RuleNameAlreadyExists(m_Rule.Name))
            {
                sOutput += ConsoleResourceMgr.GetString("tag_af_SameNameRule");
            }

            if (sOutput.Length == 0)
            {
                if (m_ChangedRule == null)
                {
                    m_ChangedRule = m_Rule;
                }
                else
                {
                    // When editing, the caller's object is refilled in place rather than replaced.
                    // GetRule therefore returns the same instance that was passed to the
                    // constructor.
                    m_ChangedRule.Clear();
                    m_ChangedRule.AddRange(m_Rule);
                    m_ChangedRule.Name = m_Rule.Name;
                    m_ChangedRule.GenerateName = m_Rule.GenerateName;
                }
                // Generated names start with the space that clause descriptions begin with.
                // Trimming here matches the trimmed comparison in RuleNameAlreadyExists.
                m_ChangedRule.Name = m_ChangedRule.Name.Trim();
                // The OK button has no DialogResult of its own. Only this assignment makes
                // ShowDialog return OK, so a failed validation keeps the dialog open.
                DialogResult = DialogResult.OK;
                Close();
                return;
            }
            m_serverNode.SnapIn.ShowMessageBox(sOutput, "", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        private Clause GetClause(int position)
        {
            // The position is counted by enumeration. An out-of-range position is logged and
            // yields null.
            int iCurr = 0;
            foreach (Clause clause in m_Rule)
            {
                if (iCurr == position)
                {
                    return clause;
                }
                ++iCurr;
            }
            Tracer.Error("No clause found at position: " + iCurr.ToString() + " in rule: " + m_Rule.Id);
            return null;
        }

        private void OnRuleNameLeave(object sender, System.EventArgs e)
        {
            // The comparison is case-sensitive, so even a change of case pins the typed name and
            // stops generation.
            if (!m_Rule.Name.Equals(m_RuleName.Text))
            {
                m_Rule.Name = m_RuleName.Text;
                m_Rule.GenerateName = false;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RuleDefDlg));
            this.label1 = new Label();
            this.m_RuleName = new TextBox();
            this.m_btnAdd = new Button();
            this.m_btnDelete = new Button();
            this.m_btnOK = new Button();
            this.m_btnCancel = new Button();
            this.m_RulesList = new ListBox();
            this.m_btnEdit = new Button();
            this.label2 = new Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // m_RuleName
            // 
            resources.ApplyResources(this.m_RuleName, "m_RuleName");
            this.m_RuleName.Name = "m_RuleName";
            this.m_RuleName.Leave += new System.EventHandler(this.OnRuleNameLeave);
            // 
            // m_btnAdd
            // 
            resources.ApplyResources(this.m_btnAdd, "m_btnAdd");
            this.m_btnAdd.Name = "m_btnAdd";
            this.m_btnAdd.UseVisualStyleBackColor = true;
            this.m_btnAdd.Click += new System.EventHandler(this.m_btnAdd_Click);
            // 
            // m_btnDelete
            // 
            resources.ApplyResources(this.m_btnDelete, "m_btnDelete");
            this.m_btnDelete.Name = "m_btnDelete";
            this.m_btnDelete.UseVisualStyleBackColor = true;
            this.m_btnDelete.Click += new System.EventHandler(this.m_btnDelete_Click);
            // 
            // m_btnOK
            // 
            resources.ApplyResources(this.m_btnOK, "m_btnOK");
            this.m_btnOK.Name = "m_btnOK";
            this.m_btnOK.UseVisualStyleBackColor = true;
            this.m_btnOK.Click += new System.EventHandler(this.m_btnOK_Click);
            // 
            // m_btnCancel
            // 
            this.m_btnCancel.DialogResult = DialogResult.Cancel;
            resources.ApplyResources(this.m_btnCancel, "m_btnCancel");
            this.m_btnCancel.Name = "m_btnCancel";
            this.m_btnCancel.UseVisualStyleBackColor = true;
            // 
            // m_RulesList
            // 
            this.m_RulesList.FormattingEnabled = true;
            resources.ApplyResources(this.m_RulesList, "m_RulesList");
            this.m_RulesList.Name = "m_RulesList";
            this.m_RulesList.SelectedIndexChanged += new System.EventHandler(this.OnRulesListSelectionChanged);
            // 
            // m_btnEdit
            // 
            resources.ApplyResources(this.m_btnEdit, "m_btnEdit");
            this.m_btnEdit.Name = "m_btnEdit";
            this.m_btnEdit.UseVisualStyleBackColor = true;
            this.m_btnEdit.Click += new System.EventHandler(this.m_btnEdit_Click);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // RuleDefDlg
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.label2);
            this.Controls.Add(this.m_btnEdit);
            this.Controls.Add(this.m_RulesList);
            this.Controls.Add(this.m_btnCancel);
            this.Controls.Add(this.m_btnOK);
            this.Controls.Add(this.m_btnDelete);
            this.Controls.Add(this.m_btnAdd);
            this.Controls.Add(this.m_RuleName);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RuleDefDlg";
            this.SizeGripStyle = SizeGripStyle.Show;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
