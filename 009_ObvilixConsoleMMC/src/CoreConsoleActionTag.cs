/*
 * Wraps an action's payload, which is either an ActionInfo from a loadin or a plain string,
 * together with flags that describe the action. Each constructor ORs in the kind flag that matches
 * its payload. The Is... properties test the kind flag together with a purpose flag. The typed
 * accessors throw InvalidOperationException when the kind flag is missing.
 */
using System;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC
{
    //
    // Class to encapsulate information about an action
    //
    internal class CoreConsoleActionTag
    {
        EActionFlags Flags { get; set; }
        object Tag { get; set; }

        public ActionInfo ActionInfo
        {
            get
            {
                // This checks the flag, not the stored object's runtime type.
                if (!IsLoadinAction)
                    throw new InvalidOperationException("Cannot convert " + Tag.GetType() + " into ActionInfo");
                return (ActionInfo)Tag;
            }
        }

        public string String
        {
            get
            {
                if (!IsString)
                    throw new InvalidOperationException("Cannot convert " + Tag.GetType() + " into string");
                return (string)Tag;
            }
        }

        /// <summary>
        /// Each purpose check also requires the payload's kind flag, so a purpose flag on its own
        /// is not enough.
        /// </summary>
        public bool IsHelpAction { get { return IsString && MatchesFlag(EActionFlags.Help); } }
        public bool IsScheduledAction { get { return IsLoadinAction && MatchesFlag(EActionFlags.ScheduledAction); } }
        public bool IsReportAction { get { return IsLoadinAction && MatchesFlag(EActionFlags.ReportAction); } }
        public bool IsConfigurationAction { get { return IsLoadinAction && MatchesFlag(EActionFlags.ConfigurationAction); } }
        public bool IsAdvancedConfigurationAction { get { return IsLoadinAction && MatchesFlag(EActionFlags.AdvancedConfiguration); } }
        public bool IsConsoleAction { get { return IsString && MatchesFlag(EActionFlags.ConsoleAction); } }
        public bool IsLoadinScopeNodeAction { get { return IsLoadinAction && MatchesFlag(EActionFlags.LoadinScopeNodeAction); } }

        public bool IsString { get { return MatchesFlag(EActionFlags.String); } }
        public bool IsLoadinAction { get { return MatchesFlag(EActionFlags.LoadinAction); } }

        public CoreConsoleActionTag(ActionInfo actionInfo) : this(actionInfo, EActionFlags.LoadinAction) { } // Default to LoadinAction
        public CoreConsoleActionTag(ActionInfo actionInfo, EActionFlags flags)
        {
            Tag = actionInfo;
            // The kind flag is always added, so passing only ReportAction stores ReportAction |
            // LoadinAction.
            Flags = flags | EActionFlags.LoadinAction;
        }

        public CoreConsoleActionTag(String actionTag) : this(actionTag, EActionFlags.String) { } // Default to String
        public CoreConsoleActionTag(String actionTag, EActionFlags flags)
        {
            Tag = actionTag;
            // Same rule for strings: the String flag is added whatever the caller passes.
            Flags = flags | EActionFlags.String;
        }

        bool MatchesFlag(EActionFlags flag)
        {
            // Uses an all-bits test, so a multi-bit flag matches only when every one of its bits
            // is present, not just one of them.
            return (Flags & flag) == flag;
        }


    }
}
