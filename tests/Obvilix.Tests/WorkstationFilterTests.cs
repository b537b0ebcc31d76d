using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Groups;
using Xunit;

namespace Obvilix.Tests
{
    /// <summary>
    /// The group filters (WorkstationFilter with its rules and clauses), as the console builds
    /// them and the Core Server evaluates them.
    /// </summary>
    public class WorkstationFilterTests
    {
        private static readonly WorkstationGroupsFactory s_factory = new WorkstationGroupsFactory();
        private static readonly ProductId s_product = new ProductId("{3f0c1d55-8a54-4d43-9e1a-60e4f1f0b6a2}");
        private static readonly StatusItemId s_state = new StatusItemId(s_product, "State");
        private static readonly StatusItemId s_version = new StatusItemId(s_product, "Version");
        private static readonly StatusItemId s_key = new StatusItemId(s_product, "Key");
        private static readonly StatusItemId s_seen = new StatusItemId(s_product, "LastSeen");

        private static WorkstationStatus Status(params StatusItem[] items)
        {
            return new WorkstationStatus(new WorkstationId(Guid.NewGuid()), items.ToList());
        }

        private static StatusItem Item(StatusItemId id, StatusItemType type, object value)
        {
            return new StatusItem(id, type, value);
        }

        /// <summary>
        /// A custom group (UserGroupNode's new group): workstations pasted into it belong to it
        /// unless they were only discovered; a workstation without the IsDiscovered item counts
        /// as not discovered.
        /// </summary>
        [Fact]
        public void ACustomGroupTakesInItsPastedWorkstationsThatAreNotOnlyDiscovered()
        {
            WorkstationFilter filter = s_factory.CreateFilter();
            Rule notDiscovered = s_factory.CreateRule();
            notDiscovered.Add(s_factory.CreateBoolClause(StatusItemIdConstants.IsDiscovered, EClauseOperations.Equals, false));
            filter.AddPrecondition(notDiscovered);
            WorkstationStatus managed = Status(Item(s_state, StatusItemType.Int, 1));
            WorkstationStatus discovered = Status(Item(StatusItemIdConstants.IsDiscovered, StatusItemType.Boolean, true));
            WorkstationStatus other = Status(Item(s_state, StatusItemType.Int, 1));
            filter.AddWorkstations(new[] { managed.WorkstationId, discovered.WorkstationId });

            Assert.Equal(new[] { managed }, filter.Evaluate(new[] { managed, discovered, other }));
            Assert.Equal(FilterMatchReason.Workstation, filter.GetMatchReason(managed));
            Assert.True(filter.IsEmpty);
            Assert.True(filter.RemoveWorkstations(new[] { managed.WorkstationId }));
            Assert.Empty(filter.Evaluate(new[] { managed }));
        }

        /// <summary>
        /// A filter takes in a workstation that meets any rule; a rule holds when all its clauses
        /// do, and a rule without clauses holds for none.
        /// </summary>
        [Fact]
        public void AWorkstationMustMeetEveryClauseOfOneRule()
        {
            WorkstationFilter filter = s_factory.CreateFilter();
            Rule frozenNew = s_factory.CreateRule();
            frozenNew.Add(s_factory.CreateIntClause(s_state, EClauseOperations.Equals, 1));
            frozenNew.Add(s_factory.CreateVersionClause(s_version, EClauseOperations.GreaterThanOrEqual, new VersionNumber("7.19.220.3180")));
            filter.AddRule(frozenNew);
            filter.AddRule(s_factory.CreateRule());
            WorkstationStatus match = Status(Item(s_state, StatusItemType.Int, 1), Item(s_version, StatusItemType.Text, "7.20.0.1"));
            WorkstationStatus oldVersion = Status(Item(s_state, StatusItemType.Int, 1), Item(s_version, StatusItemType.Text, "7.3.0.9"));
            WorkstationStatus thawed = Status(Item(s_state, StatusItemType.Int, 2), Item(s_version, StatusItemType.Text, "8.0.0.0"));
            WorkstationStatus unreported = Status(Item(s_state, StatusItemType.Int, DBNull.Value));

            Assert.Equal(new[] { match }, filter.Evaluate(new[] { match, oldVersion, thawed, unreported }));
            Assert.Equal(FilterMatchReason.Include, filter.GetMatchReason(match));
        }

        [Fact]
        public void StringClausesCompareByTheirOptions()
        {
            WorkstationStatus keyed = Status(Item(s_key, StatusItemType.Text, "ABCD-1234"));
            WorkstationStatus empty = Status(Item(s_key, StatusItemType.Text, DBNull.Value));

            Assert.True(s_factory.CreateStringClause(s_key, EClauseOperations.StartsWith, "abcd", EStringCompareOptions.CaseInsensitive).Matches(keyed));
            Assert.False(s_factory.CreateStringClause(s_key, EClauseOperations.StartsWith, "abcd", EStringCompareOptions.CaseSensitive).Matches(keyed));
            Assert.True(s_factory.CreateStringClause(s_key, EClauseOperations.StartsWith, "1234", EStringCompareOptions.JustContainsString).Matches(keyed));
            Assert.True(s_factory.CreateStringClause(s_key, EClauseOperations.NotEqual, String.Empty, EStringCompareOptions.JustContainsString).Matches(keyed));
            Assert.False(s_factory.CreateStringClause(s_key, EClauseOperations.NotEqual, String.Empty, EStringCompareOptions.JustContainsString).Matches(empty));
            Assert.True(s_factory.CreateStringClause(s_key, EClauseOperations.IsNull, String.Empty, EStringCompareOptions.CaseInsensitive).Matches(empty));
        }

        /// <summary>
        /// A relative date clause compares the day with today moved by its days.
        /// </summary>
        [Fact]
        public void ARelativeDateClauseFollowsToday()
        {
            Clause lastThreeDays = new Obvilix.Common.Groups.DateTimeClause(s_seen, EClauseOperations.GreaterThanOrEqual, TimeSpan.FromDays(-3));

            Assert.True(lastThreeDays.Matches(Status(Item(s_seen, StatusItemType.DateTime, DateTime.Now.AddDays(-3)))));
            Assert.False(lastThreeDays.Matches(Status(Item(s_seen, StatusItemType.DateTime, DateTime.Now.AddDays(-4)))));
        }

        /// <summary>
        /// Rules are told apart by id (a public rule as the server sends it back is the rule the
        /// dialog holds), and a public rule keeps its name and clauses through the wire
        /// (NetDataContractSerializer) and in a saved group file (BinaryFormatter).
        /// </summary>
        [Fact]
        public void APublicRuleKeepsItsIdNameAndClausesWhenSentOrSaved()
        {
            PublicRule rule = s_factory.CreatePublicRule();
            rule.Name = "Frozen";
            rule.GenerateName = false;
            rule.Add(s_factory.CreateIntClause(s_state, EClauseOperations.Equals, 1));
            WorkstationFilter filter = s_factory.CreateFilter();
            filter.AddRule(rule);
            GroupInfo group = new GroupInfo(new GroupId(Guid.NewGuid()), "Lab", filter);

            foreach (IFormatter formatter in new IFormatter[] { new NetDataContractSerializer(), new BinaryFormatter() })
            {
                GroupInfo copy;
                using (MemoryStream stream = new MemoryStream())
                {
                    formatter.Serialize(stream, group);
                    stream.Position = 0;
                    copy = (GroupInfo)formatter.Deserialize(stream);
                }
                PublicRule copiedRule = (PublicRule)copy.Filter.Rules.Single();
                Assert.True(group.Filter.ContainsRule(copiedRule));
                Assert.Equal("Frozen", copiedRule.Name);
                Assert.False(copiedRule.GenerateName);
                Assert.Equal(1, copiedRule.Count);
                Assert.Single(copy.Filter.Evaluate(new[] { Status(Item(s_state, StatusItemType.Int, 1)) }));

                copy.Filter.RemoveRule(rule);
                Assert.True(copy.Filter.IsEmpty);
            }
        }
    }
}
