/*
 * Sorts alerts into five calendar ranges based on the local date: today, yesterday, earlier this
 * week, last week, and everything before that. InitializeLowerAndUpperBounds turns the node's age
 * group into a half-open range [lower, upper). AlertBelongsUnderNode recomputes that range before
 * every test, so the ranges follow the date. The base class runs this test over the parent's
 * alerts. The refresh properties ask for a view refresh just after each midnight, when every range
 * moves by a day.
 */
using System;
using System.Text;
using Obvilix.Console.SDK;
using Obvilix.Console.Common;

using Microsoft.ManagementConsole;

namespace Obvilix.Console.MMC
{
    class AlertsByAgeScopeNode : AlertsByCategoryScopeNode
    {
        /// <summary>
        /// Bounds of the current range. Both stay at MinValue for an unknown age group, which
        /// leaves the range empty so no alert matches.
        /// </summary>
        private DateTime m_lowerBound = DateTime.MinValue;
        private DateTime m_upperBound = DateTime.MinValue;
        private DateTime m_lastBoundsUpdatedTime = DateTime.MinValue;

        private Boolean InitializeLowerAndUpperBounds() {
            Boolean isSuccess = true;

            DateTime Now = DateTime.Today;
            // The bounds stay unchanged only when today's date is earlier than the date stored at
            // the last computation. On the same day the comparison gives zero and the bounds are
            // recomputed.
            if (DateTime.Compare(Now, m_lastBoundsUpdatedTime) < 0)
            {
                return true;
            }
            // Weeks start on Sunday, because DayOfWeek counts Sunday as 0. Example on a Wednesday
            // (3): yesterday is [Tue, Wed), earlier this week is [Sun, Tue), last week is [the
            // Sunday before, Sun), and all previous dates end at that earlier Sunday.
            DayOfWeek dOW = Now.DayOfWeek;

            m_lowerBound = DateTime.MinValue;
            m_upperBound = DateTime.MinValue;

            switch (m_ageGroup) {
                case EAgeGroups.today:
                    m_upperBound = DateTime.MaxValue;
                    m_lowerBound = Now.Date;
                    break;

                case EAgeGroups.yesterday:
                    m_upperBound = Now.Date;
                    m_lowerBound = Now.Date - new TimeSpan(1, 0, 0, 0);
                    break;

                // On Sunday or Monday the lower bound is not before the upper one, so this range
                // holds no alerts.
                case EAgeGroups.earlierThisWeek:
                    m_upperBound = Now.Date - new TimeSpan(1, 0, 0, 0);
                    m_lowerBound = Now.Date - new TimeSpan((int)dOW, 0, 0, 0);
                    break;

                case EAgeGroups.lastWeek:
                    m_upperBound = Now.Date - new TimeSpan((int)dOW, 0, 0, 0);
                    m_lowerBound = Now.Date - new TimeSpan(((int)dOW) + 7, 0, 0, 0);
                    break;

                case EAgeGroups.allPreviousDates:
                    m_upperBound = Now.Date - new TimeSpan(((int)dOW) + 7, 0, 0, 0);
                    m_lowerBound = DateTime.MinValue;
                    break;

                default:
                    m_tracer.Warning("Unexpected value for age groups in AlertsByAgeScopeNode.");
                    isSuccess = false;
                    break;
            }

            m_lastBoundsUpdatedTime = Now;
            return isSuccess;
        }

        public override bool AlertBelongsUnderNode(Alert alert)
        {
            // The success flag is ignored. With an unknown group the MinValue bounds already make
            // the test false.
            InitializeLowerAndUpperBounds();
            return DateTime.Compare(alert.DateTime, m_lowerBound) >= 0 && DateTime.Compare(alert.DateTime, m_upperBound) < 0;
        }

        public override bool ShouldViewRefreshOnInterval {
            get {
                return true;
            }
        }

        public override TimeSpan ViewRefreshInitialInterval {
            get {
                DateTime now = DateTime.Now;
                // Gives the time until one minute past the next local midnight. For example, at
                // 22:30 the first refresh comes after 1 h 31 min; ViewRefreshInterval then repeats
                // it daily.
                return now.Date + new TimeSpan(1, 0, 0, 0) + new TimeSpan(0, 0, 1, 0) - now;
            }
        }

        public override TimeSpan ViewRefreshInterval {
            get {
                return new TimeSpan(1, 0, 0, 0);
            }
        }

        public enum EAgeGroups : int
        {
            today = 0,
            yesterday = 1,
            earlierThisWeek = 2,
            lastWeek = 3,
            allPreviousDates = 4,
        }

        public AlertsByAgeScopeNode(CoreServerNode serverNode, EAgeGroups ageGroup)
            : base(ConsoleNode.AlertsByAge, serverNode)
        {
            m_tracer.Assert(serverNode != null, "Must not construct AlertsByAgeScopeNode with null serverNode.");

            m_ageGroup = ageGroup;
            InitializeLowerAndUpperBounds();
        }

        /// <summary>
        /// Exists only to fail its assertion, and passes a null server node to the base.
        /// </summary>
        private AlertsByAgeScopeNode()
            : base(ConsoleNode.AlertsByAge, null)
        {
            m_tracer.Assert(false, "AlertsByAgeScopeNode: Must not use default constructor.");
        }

        protected override void SetupScopeNode()
        {
            string nodeName = null;
            // An unknown group leaves nodeName null.
            switch (m_ageGroup)
            {
                case EAgeGroups.today:           nodeName = ConsoleResourceMgr.GetString("tag_thn_dateNodeToday");             break;
                case EAgeGroups.yesterday:       nodeName = ConsoleResourceMgr.GetString("tag_thn_dateNodeYesterday");         break;
                case EAgeGroups.earlierThisWeek: nodeName = ConsoleResourceMgr.GetString("tag_thn_dateNodeEarlierThisWeek");   break;
                case EAgeGroups.lastWeek:        nodeName = ConsoleResourceMgr.GetString("tag_thn_dateNodeLastWeek");          break;
                case EAgeGroups.allPreviousDates: nodeName = ConsoleResourceMgr.GetString("tag_thn_dateNodeAllPrevious");      break;
            }

            SetupScopeNode(nodeName, typeof(AlertsListView), StandardVerbs.None, needsRefresh: true );
        }

        protected override void SetupIcon()
        {
            SetupIcon(11, 11);
        }

        EAgeGroups m_ageGroup;
    }
}
