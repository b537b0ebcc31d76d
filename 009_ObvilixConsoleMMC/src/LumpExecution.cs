/*
 * Runs a sequence of setup executions as one step and stops at the first that fails. While each
 * child runs, its text changes are mirrored into this step's Text. After each child, progress
 * grows by an equal integer share.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obvilix.Console.MMC
{
    class LumpExecution : SetupPageExecution
    {
        IEnumerable<SetupPageExecution> Executions { get; set; }
        string CompletedText { get; set; }
        Common.Tracing m_Tracer = new Common.Tracing("CoreSetup", "LumpExecution");


        public LumpExecution(CoreSetupStateBase page, IEnumerable<SetupPageExecution> executions, string initialText, string completedText)
            : base(page)
        {
            this.Executions = executions;
            this.Text = initialText;
            this.CompletedText = completedText;
        }

        public override bool ApplySettings()
        {
            int increment = 0;
            if (this.Executions.Any())
            {
                // Integer division: with 3 children each adds 33, so a full run reaches 99, not
                // 100; with more than 100 children the increment is 0.
                increment = 100 / this.Executions.Count();
            }
            // With no children the loop never runs and the result stays false, so an empty list
            // counts as failure.
            bool result = false;

            foreach (var exec in this.Executions)
            {
                m_Tracer.Trace("Running action: " + exec.GetType()?.ToString());

                System.ComponentModel.PropertyChangedEventHandler replaceText = (sender, args) =>
                {
                    Text = exec.Text;
                };
                exec.PropertyChanged += replaceText;
                result = exec.ApplySettings();
                m_Tracer.Trace(string.Format("Completed action {0}, result: {1}", exec.GetType(), result));
                // Unsubscribed after each child, so later changes from it no longer overwrite this
                // step's Text.
                exec.PropertyChanged -= replaceText;

                // Added before the result is checked, so a failing child still advances progress.
                Progress += increment;
                if (!result)
                {
                    break;
                }
            }

            // replace texts
            if (result)
            {
                Text = CompletedText;
            }

            m_Tracer.Trace("Completed all actions, result: " + result);
            return result;
        }
    }
}
