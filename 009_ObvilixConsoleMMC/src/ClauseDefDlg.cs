using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Obvilix.Common.Groups;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Groups;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// The words of the rule and clause descriptions.
    /// </summary>
    internal static class ComparisonStrings
    {
        public static readonly string sAND = ConsoleResourceMgr.GetString("tag_af_And");
        public static readonly string sNumEqual = "=";
        public static readonly string sDateToday = ConsoleResourceMgr.GetString("tag_af_DateToday");
        public static readonly string sDateTodayNext = ConsoleResourceMgr.GetString("tag_af_DateTodayNext");
        public static readonly string sDateTodayPrev = ConsoleResourceMgr.GetString("tag_af_DateTodayPrev");
        public static readonly string sDateDays = ConsoleResourceMgr.GetString("tag_af_DateDays");
    }

    /// <summary>
    /// The text of a clause's operation.
    /// </summary>
    internal static class ClauseDefOperation
    {
        public static string GetOperation(Clause clause)
        {
            return GetOperation(clause.Operation);
        }

        public static string GetOperation(EClauseOperations operation)
        {
            switch (operation)
            {
                case EClauseOperations.Equals:
                    return ComparisonStrings.sNumEqual;
                case EClauseOperations.NotEqual:
                    return "<>";
                case EClauseOperations.Less:
                    return "<";
                case EClauseOperations.LessThanOrEqual:
                    return "<=";
                case EClauseOperations.Greater:
                    return ">";
                case EClauseOperations.GreaterThanOrEqual:
                    return ">=";
                case EClauseOperations.StartsWith:
                    return ConsoleResourceMgr.GetString("tag_af_StartsWith");
                default:
                    return ConsoleResourceMgr.GetString("tag_af_IsEmpty");
            }
        }
    }

    /// <summary>
    /// Defines one clause of a rule: a product's status column, an operation that suits the
    /// column's kind of value, and the value to compare with (for a date, a day or a number of
    /// days from today). The product's "any status" entry makes a clause that holds for the
    /// workstations that report the product.
    /// </summary>
    internal class ClauseDefDlg : CoreForm
    {
        #region Fields

        private readonly CoreServerNode m_serverNode;
        private Clause m_clause;

        private ComboBox m_product = new ComboBox();
        private ComboBox m_column = new ComboBox();
        private ComboBox m_operation = new ComboBox();
        private TextBox m_value = new TextBox();
        private DateTimePicker m_date = new DateTimePicker();
        private CheckBox m_relative = new CheckBox();
        private NumericUpDown m_days = new NumericUpDown();

        #endregion

        #region Construction

        /// <summary>
        /// Null clause: a new clause.
        /// </summary>
        public ClauseDefDlg(Clause clause, CoreServerNode serverNode)
        {
            m_serverNode = serverNode;
            InitializeComponent();
            foreach (Loadin loadin in serverNode.CoreService.LoadinManager.Loadins)
            {
                m_product.Items.Add(new Choice(loadin.ProductInfo.DisplayName, loadin));
            }
            if (0 == m_product.Items.Count)
            {
                return;
            }
            m_product.SelectedIndex = 0;
            if (null != clause)
            {
                ShowClause(clause);
            }
        }

        #endregion

        #region Methods

        public Clause GetClause()
        {
            return m_clause;
        }

        private void ShowClause(Clause clause)
        {
            for (int i = 0; i < m_product.Items.Count; i++)
            {
                if (((Loadin)((Choice)m_product.Items[i]).Value).ProductInfo.ProductId.Equals(clause.StatusItem.ProductId))
                {
                    m_product.SelectedIndex = i;
                }
            }
            for (int i = 1; i < m_column.Items.Count; i++)
            {
                if (((StatusItemInfo)((Choice)m_column.Items[i]).Value).StatusItemId.Equals(clause.StatusItem))
                {
                    m_column.SelectedIndex = i;
                }
            }
            m_operation.SelectedIndex = Math.Max(0, m_operation.Items.IndexOf(ClauseDefOperation.GetOperation(clause)));
            DateTimeClause dateClause = clause as DateTimeClause;
            if (null != dateClause)
            {
                m_relative.Checked = dateClause.UseRelativeTime;
                m_days.Value = dateClause.RelativeTime.Days;
                m_date.Value = (DateTime)dateClause.CompareValue;
            }
            else if (!(clause is ProductClause))
            {
                m_value.Text = clause.CompareValue.ToString();
            }
        }

        private StatusItemInfo SelectedColumn
        {
            get { return m_column.SelectedIndex > 0 ? (StatusItemInfo)((Choice)m_column.SelectedItem).Value : null; }
        }

        private void OnProductChanged(object sender, EventArgs e)
        {
            m_column.Items.Clear();
            m_column.Items.Add(new Choice(ConsoleResourceMgr.GetString("tag_af_AnyProductStatus"), null));
            foreach (StatusItemInfo info in ((Loadin)((Choice)m_product.SelectedItem).Value).GetSortedStatusInfo())
            {
                m_column.Items.Add(new Choice(info.DisplayName, info));
            }
            m_column.SelectedIndex = 0;
        }

        /// <summary>
        /// Offers the operations that suit the column's kind of value.
        /// </summary>
        private void OnColumnChanged(object sender, EventArgs e)
        {
            StatusItemInfo column = SelectedColumn;
            List<EClauseOperations> operations = new List<EClauseOperations>() { EClauseOperations.Equals };
            if (null != column)
            {
                operations.Add(EClauseOperations.NotEqual);
                if (column.ItemType != StatusItemType.Boolean)
                {
                    operations.AddRange(new EClauseOperations[] { EClauseOperations.Less, EClauseOperations.LessThanOrEqual,
                        EClauseOperations.Greater, EClauseOperations.GreaterThanOrEqual });
                }
                if (column.ItemType == StatusItemType.Text || column.ItemType == StatusItemType.String_NotAnIndex)
                {
                    operations.Add(EClauseOperations.StartsWith);
                }
                operations.Add(EClauseOperations.IsNull);
            }
            m_operation.Items.Clear();
            operations.ForEach(operation => m_operation.Items.Add(ClauseDefOperation.GetOperation(operation)));
            m_operation.Tag = operations;
            m_operation.SelectedIndex = 0;
            bool isDate = null != column && column.ItemType == StatusItemType.DateTime;
            m_value.Visible = null != column && !isDate;
            m_date.Visible = isDate;
            m_relative.Visible = isDate;
            m_days.Visible = isDate;
        }

        private void OnOk(object sender, EventArgs e)
        {
            try
            {
                m_clause = MakeClause();
                DialogResult = DialogResult.OK;
                Close();
            }
            catch (Exception ex)
            {
                if (!(ex is FormatException || ex is OverflowException || ex is ArgumentException))
                {
                    throw;
                }
                m_serverNode.SnapIn.ShowMessageBox(ConsoleResourceMgr.GetString("tag_af_InvalidValue"), Text, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        private Clause MakeClause()
        {
            StatusItemInfo column = SelectedColumn;
            if (null == column)
            {
                return new ProductClause(((Loadin)((Choice)m_product.SelectedItem).Value).ProductInfo.ProductId);
            }
            WorkstationGroupsFactory factory = m_serverNode.CoreService.GroupsManagerReal.Factory;
            EClauseOperations operation = ((List<EClauseOperations>)m_operation.Tag)[m_operation.SelectedIndex];
            StatusItemId id = column.StatusItemId;
            string text = m_value.Text.Trim();
            switch (column.ItemType)
            {
                case StatusItemType.DateTime:
                    return m_relative.Checked ? new DateTimeClause(id, operation, TimeSpan.FromDays((double)m_days.Value))
                                              : new DateTimeClause(id, operation, m_date.Value.Date);
                case StatusItemType.Boolean:
                    return factory.CreateBoolClause(id, operation, operation != EClauseOperations.IsNull && Boolean.Parse(text));
                case StatusItemType.Text:
                case StatusItemType.String_NotAnIndex:
                    return factory.CreateStringClause(id, operation, text, EStringCompareOptions.CaseInsensitive);
                default:
                    if (text.Contains("."))
                    {
                        return factory.CreateVersionClause(id, operation, new VersionNumber(text));
                    }
                    return factory.CreateIntClause(id, operation, operation == EClauseOperations.IsNull ? 0 : Int64.Parse(text));
            }
        }

        private void InitializeComponent()
        {
            Text = ConsoleResourceMgr.GetString("tag_af_ClauseTitle");
            ClientSize = new Size(420, 190);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;

            string[] labels = { "tag_af_Product", "tag_af_Column", "tag_af_Operation", "tag_af_Value" };
            Control[] fields = { m_product, m_column, m_operation, m_value };
            for (int i = 0; i < labels.Length; i++)
            {
                Controls.Add(new Label() { Text = ConsoleResourceMgr.GetString(labels[i]), Location = new Point(12, 15 + 30 * i), AutoSize = true });
                fields[i].Location = new Point(110, 12 + 30 * i);
                fields[i].Width = 295;
                Controls.Add(fields[i]);
            }
            m_product.DropDownStyle = ComboBoxStyle.DropDownList;
            m_column.DropDownStyle = ComboBoxStyle.DropDownList;
            m_operation.DropDownStyle = ComboBoxStyle.DropDownList;
            m_product.SelectedIndexChanged += OnProductChanged;
            m_column.SelectedIndexChanged += OnColumnChanged;

            m_date.Location = new Point(110, 102);
            m_date.Width = 120;
            m_date.Format = DateTimePickerFormat.Short;
            m_relative.Text = ConsoleResourceMgr.GetString("tag_af_RelativeDays");
            m_relative.Location = new Point(240, 104);
            m_relative.AutoSize = true;
            m_days.Location = new Point(345, 102);
            m_days.Width = 60;
            m_days.Minimum = -3650;
            m_days.Maximum = 3650;
            Controls.AddRange(new Control[] { m_date, m_relative, m_days });

            Button ok = new Button() { Text = ConsoleResourceMgr.GetString("tag_af_OK"), Location = new Point(249, 150) };
            Button cancel = new Button() { Text = ConsoleResourceMgr.GetString("tag_af_Cancel"), Location = new Point(330, 150), DialogResult = DialogResult.Cancel };
            ok.Click += OnOk;
            Controls.Add(ok);
            Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        #endregion

        #region Choice

        /// <summary>
        /// An entry of a list, shown by its text.
        /// </summary>
        private class Choice
        {
            public Choice(string text, object value)
            {
                Text = text;
                Value = value;
            }

            public string Text { get; private set; }

            public object Value { get; private set; }

            public override string ToString()
            {
                return Text;
            }
        }

        #endregion
    }
}
