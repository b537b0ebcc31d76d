using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Obvilix.Console.Common;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// A page of the setup wizard for one step. The wizard shows it and calls PopulateControls;
    /// the Next button calls Next, which checks the input and moves the wizard on by setting
    /// Setup.CurrentState (a page that is hidden after PopulateControls is passed at once). When
    /// the settings are applied, GetExecution gives the work of the page's step, and the summary
    /// lists what PopulateConfigurationComplete adds.
    /// </summary>
    public class CoreSetupStateBase : UserControl
    {
        #region Construction

        public CoreSetupStateBase(CoreSetupStepsNames stepName, CoreSetupForm setup)
        {
            StepName = stepName;
            Setup = setup;
            Tracer = new Tracing("CoreSetup", GetType().Name);
        }

        #endregion

        #region Properties

        public CoreSetupStepsNames StepName { get; private set; }

        public CoreSetupForm Setup { get; private set; }

        /// <summary>
        /// The page's title in the wizard.
        /// </summary>
        public string StepDisplayName { get; protected set; }

        protected Tracing Tracer { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Records the page as walked through; a page calls it once its input is valid.
        /// </summary>
        public virtual void Next()
        {
            if (!Setup.WalkedSteps.Contains(this))
            {
                Setup.WalkedSteps.Add(this);
            }
        }

        public virtual void PopulateControls()
        {
        }

        /// <summary>
        /// The work that applies the page's settings; null when there is none.
        /// </summary>
        public virtual SetupPageExecution GetExecution()
        {
            return null;
        }

        public virtual void PopulateConfigurationComplete(Dictionary<string, string> items, ConfigurationCompleteSettings settings)
        {
        }

        #endregion
    }
}
