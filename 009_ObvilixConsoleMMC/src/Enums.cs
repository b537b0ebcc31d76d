/*
 * Defines the snap-in's enumerations: two flag sets that are combined bitwise to choose visible
 * actions and action kinds, plus plain enums for import results, task node kinds, a console event
 * code and history date ranges.
 */
using System;

namespace Obvilix.Console.MMC
{
	[Flags]
	public enum VisibleActionFlags
	{
		None = 0,

		ManagedActions	= 0x0001,
		UnmanagedActions= 0x0002,
		/// <summary>
		/// These aliases share values with ManagedActions and UnmanagedActions, so testing either
		/// name tests the same bit.
		/// </summary>
		WorkstationsSelectionManaged = ManagedActions,
		WorkstationsSelectionUnmanaged = UnmanagedActions,
		WOLEmailAction = 0x0004,
		
		RemoveFromDatabaseAction = 0x0008,

		BasicMenu = 0x0010,
		ScheduledMenu = 0x0020,
		ReportsMenu = 0x0040,
		ConfigurationMenu = 0x0080,
		AdvancedConfigurationMenu = 0x0100,

		DynamicActions = 0x0200,
		DynamicGroupActions = 0x0400,
		StaticActions = 0x0800,

		GroupActionsMenu = 0x1000,
		MultiServerReportsMenu = 0x2000,

		/// <summary>
		/// Composite values are written as decimal sums of single bits; for example 1 | 64 | 2048 |
		/// 8192 gives 10305, which is 0x2841.
		/// </summary>
		MultiServerReportActions = 1 | 64 | 2048 | 8192, //// ManagedActions | ReportsMenu | StaticActions | MultiServerReportsMenu
		SelectionWorkstationActions = 4 | 8 | 16 | 32 | 64 | 128 | 256 | 512 | 2048, //// WOLEmailAction | RemoveFromDatabaseAction | BasicMenu | ScheduledMenu | ReportsMenu | ConfigurationMenu | AdvancedConfigurationMenu | DynamicActions | StaticActions
		GroupActions = 16 | 32 | 64 | 128 | 256 | 512 | 2048 | 4096, //// BasicMenu | ScheduledMenu | ReportsMenu | ConfigurationMenu | AdvancedConfigurationMenu | DynamicActions | StaticActions | GroupActionsMenu

		/// <summary>
		/// 0xffff sets the low sixteen bits, covering every single flag above, since the highest is
		/// 0x2000.
		/// </summary>
		All = 0xffff
		
	}

	[Flags]
	enum EActionFlags
	{
		None = 0x0000,
		String = 0x0001,
		Help = 0x0002,
		ConsoleAction = 0x0004,
		LoadinAction = 0x0008,
		ReportAction = 0x0010,
		ScheduledAction = 0x0020,
		ConfigurationAction = 0x0040,
		AdvancedConfiguration = 0x0080,
		LoadinScopeNodeAction = 0x0100
	}

	enum EImportResults
	{
		UserImportSuccedded,
		UserImportFailed,
		UserUnchanged,
		UserPartiallyImported
	}

	enum ETaskNodeType
	{
		invalid = 0,
		/// <summary>
		/// Values are powers of two, but the enum has no Flags attribute and no member uses 1.
		/// </summary>
		summary = 2,
		all = 4,
		pending = 8,
		active = 16,
		succeeded = 32,
		failed = 64
	}

	public enum ConsoleEventCode
	{
        [System.ComponentModel.Description("tag_ahi_ConsoleShutdownWks")]
		ConsoleShutdownWks,
	}

	enum EHistoryNodeType
	{
		today,
		yesterday,
		earlierThisWeek,
		lastWeek,
		allPreviousDates
	}
}
