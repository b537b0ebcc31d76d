/*
 * Declares the members a task dialog exposes, so callers can attach a task processor and then
 * drive its state.
 */
using System;

using Obvilix.Console.SDK;

namespace Obvilix.Console.Common
{
	public interface ITaskDialog
	{
		void SetTaskProcessor(ITaskProcessor taskProcessor);
        TaskWorkstations SelectedWorkstations { get; set; }
        bool Visible { get; set; }
        bool RetrieveEnabled { get; set; }
        bool ApplyEnabled { get; set; }
        string StatusMessage { get; set; }
        void BlankOutSettings();
	}
}
