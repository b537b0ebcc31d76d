using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Server.TaskProcessor
{
    /// <summary>
    /// Edits a scheduled task's name and its schedule: one trigger that fires once, every few
    /// days, on days of every few weeks, on days of the month, or on days of given weeks of the
    /// month, from a start date and time.
    /// </summary>
    public class TaskSchedulerDlg : CoreForm
    {
        #region Fields

        private static readonly string[] s_kinds = { "Once", "Daily", "Weekly", "Monthly, on days of the month", "Monthly, on days of the week" };

        private ICoreConsole m_console;
        private HelpContexts m_helpContexts;

        private TextBox m_nameTextBox = new TextBox();
        private ComboBox m_kindComboBox = new ComboBox();
        private DateTimePicker m_startPicker = new DateTimePicker();
        private Label m_intervalLabel = new Label();
        private NumericUpDown m_intervalUpDown = new NumericUpDown();
        private TextBox m_daysOfMonthTextBox = new TextBox();
        private Dictionary<WhichWeek, CheckBox> m_weekBoxes = new Dictionary<WhichWeek, CheckBox>();
        private Dictionary<DaysOfTheWeek, CheckBox> m_dayBoxes = new Dictionary<DaysOfTheWeek, CheckBox>();
        private Dictionary<MonthsOfTheYear, CheckBox> m_monthBoxes = new Dictionary<MonthsOfTheYear, CheckBox>();
        private Control m_daysOfMonthRow;
        private Control m_weeksRow;
        private Control m_daysRow;
        private Control m_monthsRow;
        private Dictionary<Control, Label> m_captions = new Dictionary<Control, Label>();

        #endregion

        #region Construction

        /// <summary>
        /// A new schedule for a task of the given name: once, an hour from now.
        /// </summary>
        public TaskSchedulerDlg(ICoreConsole console, string taskName, HelpContexts helpContexts)
            : this(console, null, taskName, helpContexts)
        {
        }

        /// <summary>
        /// The task's schedule for editing; its first trigger is shown.
        /// </summary>
        public TaskSchedulerDlg(ICoreConsole console, TaskSchedule schedule, string taskName, HelpContexts helpContexts)
        {
            m_console = console;
            m_helpContexts = helpContexts;
            InitializeComponent();
            m_nameTextBox.Text = taskName;
            ShowTrigger(null != schedule && schedule.Count > 0 ? schedule[0] : new OneTimeTrigger(DateTime.Now.AddHours(1)));
        }

        #endregion

        #region Results

        public string GetTaskName()
        {
            return m_nameTextBox.Text.Trim();
        }

        /// <summary>
        /// The schedule as edited, with its one trigger; its next run is the trigger's start.
        /// </summary>
        public TaskSchedule GetSchedule()
        {
            Trigger trigger = BuildTrigger();
            TaskSchedule schedule = new WindowsSchedulerTaskSchedule(trigger.FireTime);
            schedule.Add(trigger);
            return schedule;
        }

        #endregion

        #region Methods

        private Trigger BuildTrigger()
        {
            // The date, hour and minute that the picker shows; its value may hold seconds too.
            DateTime start = m_startPicker.Value.AddTicks(-(m_startPicker.Value.Ticks % TimeSpan.TicksPerMinute));
            short interval = (short)m_intervalUpDown.Value;
            switch (m_kindComboBox.SelectedIndex)
            {
                case 1:
                    return new DailyTrigger(start, interval);
                case 2:
                    return new WeeklyTrigger(start, Checked(m_dayBoxes), interval);
                case 3:
                    return new MonthlyTrigger(start, ParseDaysOfMonth(), Checked(m_monthBoxes));
                case 4:
                    return new MonthlyDayOfTheWeekTrigger(start, Checked(m_weekBoxes), Checked(m_dayBoxes), Checked(m_monthBoxes));
                default:
                    return new OneTimeTrigger(start);
            }
        }

        private void ShowTrigger(Trigger trigger)
        {
            m_startPicker.Value = trigger.FireTime;
            int kind = 0;
            if (trigger is DailyTrigger)
            {
                kind = 1;
                m_intervalUpDown.Value = ((DailyTrigger)trigger).DaysInterval;
            }
            else if (trigger is WeeklyTrigger)
            {
                kind = 2;
                m_intervalUpDown.Value = ((WeeklyTrigger)trigger).WeeklyInterval;
                Check(m_dayBoxes, ((WeeklyTrigger)trigger).WeekDays);
            }
            else if (trigger is MonthlyTrigger)
            {
                kind = 3;
                m_daysOfMonthTextBox.Text = String.Join(", ", ((MonthlyTrigger)trigger).Days.Select(d => d.ToString()).ToArray());
                Check(m_monthBoxes, ((MonthlyTrigger)trigger).Months);
            }
            else if (trigger is MonthlyDayOfTheWeekTrigger)
            {
                kind = 4;
                MonthlyDayOfTheWeekTrigger monthly = (MonthlyDayOfTheWeekTrigger)trigger;
                Check(m_weekBoxes, monthly.WhichWeeks);
                Check(m_dayBoxes, monthly.WeekDays);
                Check(m_monthBoxes, monthly.Months);
            }
            m_kindComboBox.SelectedIndex = kind;
        }

        /// <summary>
        /// The day numbers typed as a list such as "1, 15"; numbers outside 1-31 and words are
        /// left out.
        /// </summary>
        private int[] ParseDaysOfMonth()
        {
            List<int> days = new List<int>();
            foreach (string part in m_daysOfMonthTextBox.Text.Split(new char[] { ',', ' ', ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int day;
                if (Int32.TryParse(part, out day) && day >= 1 && day <= 31 && !days.Contains(day))
                {
                    days.Add(day);
                }
            }
            days.Sort();
            return days.ToArray();
        }

        private static T Checked<T>(Dictionary<T, CheckBox> boxes)
        {
            int flags = 0;
            foreach (KeyValuePair<T, CheckBox> box in boxes)
            {
                if (box.Value.Checked)
                {
                    flags |= Convert.ToInt32(box.Key);
                }
            }
            return (T)Enum.ToObject(typeof(T), flags);
        }

        private static void Check<T>(Dictionary<T, CheckBox> boxes, T flags)
        {
            int value = Convert.ToInt32(flags);
            foreach (KeyValuePair<T, CheckBox> box in boxes)
            {
                int flag = Convert.ToInt32(box.Key);
                box.Value.Checked = (value & flag) == flag;
            }
        }

        /// <summary>
        /// Shows the rows the chosen kind of schedule uses.
        /// </summary>
        private void OnKindChanged(object sender, EventArgs e)
        {
            int kind = m_kindComboBox.SelectedIndex;
            m_intervalLabel.Text = 2 == kind ? "Every (weeks):" : "Every (days):";
            m_intervalLabel.Visible = m_intervalUpDown.Visible = (1 == kind || 2 == kind);
            ShowRow(m_daysRow, 2 == kind || 4 == kind);
            ShowRow(m_daysOfMonthRow, 3 == kind);
            ShowRow(m_weeksRow, 4 == kind);
            ShowRow(m_monthsRow, 3 == kind || 4 == kind);
        }

        private void ShowRow(Control control, bool visible)
        {
            control.Visible = visible;
            m_captions[control].Visible = visible;
        }

        /// <summary>
        /// Keeps the dialog open while the name is empty or the schedule names no day.
        /// </summary>
        private void OnOk(object sender, EventArgs e)
        {
            string problem = null;
            int kind = m_kindComboBox.SelectedIndex;
            if (0 == GetTaskName().Length)
            {
                problem = "Enter a name for the task.";
            }
            else if ((2 == kind || 4 == kind) && 0 == Convert.ToInt32(Checked(m_dayBoxes)))
            {
                problem = "Choose at least one day of the week.";
            }
            else if (3 == kind && 0 == ParseDaysOfMonth().Length)
            {
                problem = "Enter the days of the month, for example 1, 15.";
            }
            else if (4 == kind && 0 == Convert.ToInt32(Checked(m_weekBoxes)))
            {
                problem = "Choose at least one week of the month.";
            }
            else if ((3 == kind || 4 == kind) && 0 == Convert.ToInt32(Checked(m_monthBoxes)))
            {
                problem = "Choose at least one month.";
            }

            if (null != problem)
            {
                if (null != m_console)
                {
                    m_console.ShowMessageBox(problem, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                else
                {
                    MessageBox.Show(this, problem, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            else
            {
                DialogResult = DialogResult.OK;
            }
        }

        private void OnHelp(object sender, HelpEventArgs e)
        {
            if (null != m_helpContexts)
            {
                string topic = m_helpContexts.GetHelpContext(ConsoleNode.Action_ScheduleTask);
                if (!String.IsNullOrEmpty(topic))
                {
                    Help.ShowHelp(this, topic);
                    e.Handled = true;
                }
            }
        }

        private static FlowLayoutPanel NewCheckRow<T>(Dictionary<T, CheckBox> boxes, IEnumerable<T> values, Func<T, string> text)
        {
            FlowLayoutPanel row = new FlowLayoutPanel { AutoSize = true, WrapContents = true, MaximumSize = new System.Drawing.Size(420, 0) };
            foreach (T value in values)
            {
                CheckBox box = new CheckBox { Text = text(value), AutoSize = true };
                boxes[value] = box;
                row.Controls.Add(box);
            }
            return row;
        }

        private void InitializeComponent()
        {
            Text = "Schedule Task";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            HelpRequested += OnHelp;

            TableLayoutPanel table = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Padding = new Padding(8), Dock = DockStyle.Fill };

            m_nameTextBox.Width = 300;
            m_kindComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            m_kindComboBox.Items.AddRange(s_kinds);
            m_kindComboBox.Width = 300;
            m_kindComboBox.SelectedIndexChanged += OnKindChanged;
            m_startPicker.Format = DateTimePickerFormat.Custom;
            m_startPicker.CustomFormat = "yyyy-MM-dd HH:mm";
            m_startPicker.Width = 200;
            m_intervalUpDown.Minimum = 1;
            m_intervalUpDown.Maximum = 365;
            m_intervalLabel.AutoSize = true;
            m_daysOfMonthTextBox.Width = 200;

            DaysOfTheWeek[] days = { DaysOfTheWeek.Monday, DaysOfTheWeek.Tuesday, DaysOfTheWeek.Wednesday, DaysOfTheWeek.Thursday, DaysOfTheWeek.Friday, DaysOfTheWeek.Saturday, DaysOfTheWeek.Sunday };
            WhichWeek[] weeks = { WhichWeek.First, WhichWeek.Second, WhichWeek.Third, WhichWeek.Fourth, WhichWeek.Fifth, WhichWeek.Last };
            MonthsOfTheYear[] months = Enum.GetValues(typeof(MonthsOfTheYear)).Cast<MonthsOfTheYear>().Where(m => MonthsOfTheYear.AllMonths != m).ToArray();
            m_daysRow = NewCheckRow(m_dayBoxes, days, d => d.ToString());
            m_weeksRow = NewCheckRow(m_weekBoxes, weeks, w => w.ToString());
            m_monthsRow = NewCheckRow(m_monthBoxes, months, m => m.ToString());
            m_daysOfMonthRow = m_daysOfMonthTextBox;

            AddRow(table, "Task name:", m_nameTextBox);
            AddRow(table, "Schedule:", m_kindComboBox);
            AddRow(table, "Start:", m_startPicker);
            table.Controls.Add(m_intervalLabel);
            table.Controls.Add(m_intervalUpDown);
            AddRow(table, "Days of the month:", m_daysOfMonthRow);
            AddRow(table, "Weeks of the month:", m_weeksRow);
            AddRow(table, "Days:", m_daysRow);
            AddRow(table, "Months:", m_monthsRow);

            Button ok = new Button { Text = "OK" };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            ok.Click += OnOk;
            FlowLayoutPanel buttons = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.RightToLeft, Anchor = AnchorStyles.Right };
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            table.Controls.Add(buttons);
            table.SetColumnSpan(buttons, 2);

            AcceptButton = ok;
            CancelButton = cancel;
            Controls.Add(table);
        }

        /// <summary>
        /// Adds a caption and its control.
        /// </summary>
        private void AddRow(TableLayoutPanel table, string caption, Control control)
        {
            Label label = new Label { Text = caption, AutoSize = true, Anchor = AnchorStyles.Left };
            m_captions[control] = label;
            table.Controls.Add(label);
            table.Controls.Add(control);
        }

        #endregion
    }
}
