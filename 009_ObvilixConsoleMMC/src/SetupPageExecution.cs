using System;
using System.ComponentModel;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// One piece of work that the setup wizard runs when the user applies the settings, made by
    /// the wizard page (SetupPage) whose settings it applies. Text tells the user what it does
    /// or how it ended, Progress how far it is (0 to 100); both raise PropertyChanged, on the
    /// thread that runs the work.
    /// </summary>
    public abstract class SetupPageExecution : INotifyPropertyChanged
    {
        #region Fields

        private string m_text;
        private int m_progress;

        #endregion

        #region Construction

        protected SetupPageExecution(CoreSetupStateBase page)
        {
            SetupPage = page;
        }

        #endregion

        #region Properties

        public CoreSetupStateBase SetupPage { get; private set; }

        public string Text
        {
            get { return m_text; }
            set
            {
                m_text = value;
                OnPropertyChanged("Text");
            }
        }

        public int Progress
        {
            get { return m_progress; }
            set
            {
                m_progress = value;
                OnPropertyChanged("Progress");
            }
        }

        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Methods

        /// <summary>
        /// Does the work; false when it failed.
        /// </summary>
        public abstract bool ApplySettings();

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
