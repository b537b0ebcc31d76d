/*
 * Builds readable text for group rules and their clauses, and gives a name-sorted copy of a
 * loadin's status items. A rule's text joins its clauses' texts with the AND separator. A clause
 * is resolved through the server node's loadin manager to a column display name with an optional
 * bracketed column group, then the operation and compare value. Date clauses show days or a date,
 * and product clauses get their own wording. Failed lookups are traced and returned as localized
 * messages instead of throwing.
 */
using System;
using System.Text;
using System.Collections.Generic;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Groups;
using Obvilix.Common.Groups;

namespace Obvilix.Console.MMC
{
    internal static class ExtensionMethods
    {
        /// <summary>
        /// iAdded counts clauses so the separator goes only between items: with three clauses, it
        /// follows the first and second. An empty rule gives an empty string.
        /// </summary>
        public static string GetDescription(this Rule rule, Tracing tracer, CoreServerNode serverNode)
        {
            StringBuilder sDescription = new StringBuilder();
            int iAdded = 0;
            foreach(Clause clause in rule)
            {
                ++iAdded;
                sDescription.Append(clause.GetDescription(tracer, serverNode));
                // not the last one, need to append an 'AND'
                if (iAdded < rule.Count)
                {
                    sDescription.Append(ComparisonStrings.sAND);
                }
            }
            return sDescription.ToString();
        }

        public static string GetDescription(this Clause clause, Tracing tracer, CoreServerNode serverNode)
        {
            // The type check is needed because a caller holding a Clause reference binds to this
            // overload at compile time, so a ProductClause is forwarded here.
            if (clause is ProductClause)
            {
                return ((ProductClause)clause).GetDescription(tracer, serverNode);
            }

            string sColumn = null;
            // find a display name for the column
            ProductId productId = clause.StatusItem.ProductId;
            Loadin loadin = serverNode.CoreService.LoadinManager.FindLoadin(productId);
            if (loadin == null)
            {
                tracer.Trace("Cannot find loadin for status item: " + clause.StatusItem?.ToString());
                return string.Format(ConsoleResourceMgr.GetString("tag_af_CannotFindProductForColumn"), clause.StatusItem);
            }
            Dictionary<string, string> colGroupNames = new Dictionary<string, string>();
            Dictionary<StatusItemInfo, String> dictStatusInfoList = serverNode.GetStatusItemInfoList(ref colGroupNames);
            foreach (StatusItemInfo statusItemInfo in loadin.StatusInfo)
            {
                // Only the first matching status item is used; if it has no entry in the map, the
                // loop stops with sColumn still null, which gives the cannot-find-column message.
                if (clause.StatusItem.Equals(statusItemInfo.StatusItemId))
                {
                    if (!dictStatusInfoList.ContainsKey(statusItemInfo))
                        break;
                    // An empty group name adds no suffix; group "Disk" turns "Free" into "Free
                    // [Disk]".
                    String sColumnGroupName = (dictStatusInfoList[statusItemInfo].Length > 0) ? " [" + dictStatusInfoList[statusItemInfo] + "]" : "";
                    sColumn = statusItemInfo.DisplayName + sColumnGroupName;
                    break;
                }
            }
            
            if (sColumn == null)
            {
                tracer.Trace("Cannot find column for status item: " + clause.StatusItem?.ToString());
                return string.Format(ConsoleResourceMgr.GetString("tag_af_ProductCannotFindColumn"), loadin.ProductInfo.DisplayName, clause.StatusItem);
            }

            string sOperation = ClauseDefOperation.GetOperation(clause);
            // Column Size, operation text op and value 10 give " 'Size' op 10 "; the spaces keep
            // it apart from AND separators. Date clauses rebuild it below.
            string sDescription = string.Format(" '{0}' {1} {2} ", sColumn, sOperation, clause.CompareValue.ToString());

            // clauses containing date/time need to be handled a bit differently
            // we don't want to display the exact hour/second/etc.
            if (clause is DateTimeClause)
            {
                sDescription = string.Format(" '{0}' {1} ", sColumn, sOperation);
                DateTimeClause dtClause = clause as DateTimeClause;

                if (dtClause.UseRelativeTime)
                {
                    // Only whole days count; -3 is shown as the previous-days text with 3, and 0
                    // as the today text.
                    Int32 offset = ((DateTimeClause)clause).RelativeTime.Days;

                    if (offset > 0)
                    {
                        sDescription += ComparisonStrings.sDateTodayNext + " " + offset + " " + ComparisonStrings.sDateDays;
                    }
                    else if (offset < 0)
                    {
                        offset *= -1;
                        sDescription += ComparisonStrings.sDateTodayPrev + " " + offset + " " + ComparisonStrings.sDateDays;
                    }
                    else
                    {
                        sDescription += ComparisonStrings.sDateToday;
                    }
                }
                else
                {
                    // The time of day is dropped; "/" in this format is replaced by the current
                    // culture's date separator.
                    sDescription += ((DateTime)(dtClause).CompareValue).ToString("dd/MM/yyyy");
                }
            }
            return sDescription;
        }

        #region ProductClause
        public static string GetDescription(this ProductClause clause, Tracing tracer, CoreServerNode serverNode)
        {
            // determine the product name
            ProductId productId = clause.StatusItem.ProductId;
            Loadin loadin = serverNode.CoreService.LoadinManager.FindLoadin(productId);
            // The text is the product label, the equals text and the product's display name.
            if (loadin != null)
            {
                return string.Format("{0} {1} {2}", 
                    ConsoleResourceMgr.GetString("tag_af_Product"), 
                    ComparisonStrings.sNumEqual,
                    loadin.ProductInfo.DisplayName);
            }
            tracer.Trace("Cannot find loadin for product: " + productId);
            return ConsoleResourceMgr.GetString("tag_af_CannotFindProductClause");
        }

        public static IList<StatusItemInfo> GetSortedStatusInfo(this Loadin loadin)
        {
            // Sorting a new list leaves the loadin's own StatusInfo order unchanged.
            var newList = new List<StatusItemInfo>(loadin.StatusInfo);
            // sort column by display name
            newList.Sort(new StatusItemNameComparer());
            return newList;
        }

        private class StatusItemNameComparer : IComparer<StatusItemInfo>
        {
            public int Compare(StatusItemInfo statusItem1, StatusItemInfo statusItem2)
            {
                // Compares display names with culture-sensitive ordering; List.Sort is not stable,
                // so items with equal names may come back in any order.
                return statusItem1.DisplayName
                       .CompareTo(statusItem2.DisplayName);
            }
        }
        #endregion
    }
}
