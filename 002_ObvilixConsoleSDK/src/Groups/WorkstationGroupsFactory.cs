using System;
using Obvilix.Common.Groups;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK.Groups
{
    /// <summary>
    /// Makes the parts of groups: filters, rules, clauses and a load-in's groups.
    /// </summary>
    public class WorkstationGroupsFactory
    {
        public WorkstationFilter CreateFilter()
        {
            return new WorkstationFilter();
        }

        public Rule CreateRule()
        {
            return new Rule();
        }

        public PublicRule CreatePublicRule()
        {
            return new PublicRule();
        }

        public Clause CreateBoolClause(StatusItemId statusItem, EClauseOperations operation, bool compareValue)
        {
            return new BoolClause(statusItem, operation, compareValue);
        }

        public Clause CreateIntClause(StatusItemId statusItem, EClauseOperations operation, long compareValue)
        {
            return new IntClause(statusItem, operation, compareValue);
        }

        public Clause CreateStringClause(StatusItemId statusItem, EClauseOperations operation, string compareValue, EStringCompareOptions options)
        {
            return new StringClause(statusItem, operation, compareValue, options);
        }

        public Clause CreateVersionClause(StatusItemId statusItem, EClauseOperations operation, VersionNumber compareValue)
        {
            return new VersionClause(statusItem, operation, compareValue);
        }

        /// <summary>
        /// A group of a load-in, directly below the load-in's own group (the one whose id is the
        /// product's GUID); its id is the product's GUID in braces, a slash and the name.
        /// </summary>
        public GroupInfo CreateProductGroup(ProductId productId, string name, WorkstationFilter filter)
        {
            GroupInfo info = new GroupInfo(new GroupId(productId + "/" + name, false), name, filter);
            info.Parent = new GroupId(productId.Guid);
            return info;
        }
    }
}
