using System;
using System.Collections.Generic;
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Obvilix.Console.DataStore;
using Obvilix.Console.MMC;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Groups;
using Xunit;

namespace Obvilix.Tests
{
    /// <summary>
    /// J24 and J35 through the server's own task path: the console's task processor client runs
    /// actions on CoreServer.exe, whose workstations' agents (stand-ins, with the DfShl stand-in)
    /// answer on loopback addresses of the test's own; J35 also as the console's group action on
    /// an LDAP container.
    /// </summary>
    public class AgentTests
    {
        private static readonly WorkstationId s_lab1 = new WorkstationId("6f1c2a10-0b3e-4d7a-9c61-1a2b3c4d5e01");

        private static StatusItem Status(Server server, WorkstationId workstation, StatusItemId item)
        {
            using (DataStoreAccess l_Store = new DataStoreAccess(new AdminConnection(server)))
            {
                return l_Store.GetStatusData(new List<WorkstationId> { workstation }).Data[workstation][item];
            }
        }

        [Fact]
        public void RebootThawedThawsAFrozenWorkstationOnlyWithTheWorkstationsCustomizationCode()
        {
            using (Server l_Server = new Server(true))
            {
                Assert.True(new RoleManagerProxy(new AdminConnection(l_Server)).AddUserToRole("admin", DeepFreezeLoadIn.ProductId + ":Administrator"));
                ServerTasks l_Tasks = new ServerTasks(l_Server);

                TaskActionResult l_Wrong = l_Tasks.Run(new FrozenActionParams(DFLoadInConstants.RebootThawedActionId, "othercode"), s_lab1);
                Assert.Equal((int)DFLoadinActionFailureCode.InvalidCustomizationCode, l_Wrong.ResultCode);
                Assert.Equal(DFLoadInConstants.DF_WRKSTATION_STATUS_FROZEN, Status(l_Server, s_lab1, DFLoadInConstants.m_sidDFStatus).Value);

                Assert.True(l_Tasks.Run(new FrozenActionParams(DFLoadInConstants.RebootThawedActionId, "mycode123"), s_lab1).Succeeded);
                Assert.Equal(DFLoadInConstants.DF_WRKSTATION_STATUS_THAWED, Status(l_Server, s_lab1, DFLoadInConstants.m_sidDFStatus).Value);
            }
        }

        [Fact]
        public void InstallAgentOnADiscoveredComputerMakesItAManagedWorkstationWhoseAgentAnswers()
        {
            using (Server l_Server = new Server(true))
            {
                WorkstationId l_Computer = new WorkstationId(Guid.NewGuid());
                using (DataStoreAccess l_Store = new DataStoreAccess(new AdminConnection(l_Server)))
                {
                    string l_Address = l_Store.GetStatusData(new List<WorkstationId> { s_lab1 }).Data[s_lab1][StatusItemIdConstants.Ips].ToString();
                    l_Store.UpdateStatus(new WorkstationStatus(l_Computer, new List<StatusItem>
                    {
                        new StatusItem(StatusItemIdConstants.Name, StatusItemType.Text, "OFFICE-PC02"),
                        new StatusItem(StatusItemIdConstants.IsDiscovered, StatusItemType.Boolean, true),
                        new StatusItem(StatusItemIdConstants.Ips, StatusItemType.Text, l_Address.Substring(0, l_Address.Length - 1) + "4")
                    }));
                }

                ServerTasks l_Tasks = new ServerTasks(l_Server);
                Assert.True(l_Tasks.Run(new TaskActionParams(CoreLoadinConstants.pushAgentActionId), l_Computer).Succeeded);
                Assert.False(Status(l_Server, l_Computer, WorkstationStatusExtensions.StatusItems.versionStatusItemId).IsNull());
                Assert.Contains(l_Computer, new GroupsManager(new AdminConnection(l_Server)).GetGroupContents(new GroupId(ConsoleConstants.ManagedWorkstationsGroupId)).Workstations);
                Assert.True(l_Tasks.Run(CheckWksStatusActionProcessor.GetActionParams(), l_Computer).Succeeded);
            }
        }

        [Fact]
        public void InstallAgentAsAGroupActionOfAnLdapContainerMakesItsComputerAManagedWorkstation()
        {
            using (Server l_Server = new Server(true))
            using (Mmc l_Mmc = new Mmc())
            {
                l_Mmc.Connect(l_Mmc.FirstConnectDialog(), l_Server, Server.Password);
                LdapConnectionsScopeNode l_Connections = l_Mmc.Node<LdapConnectionsScopeNode>();
                // The connection to the domain that the console's LDAP dialog adds.
                LdapConnectionInfo l_Connection = new LdapConnectionInfo("ldap.lab.local", "ldapreader", "ldapsecret", String.Empty, String.Empty, true, true,
                    LdapConnectionInfo.AuthenticationMode.Simple, "DC=lab,DC=local", "lab.local");
                l_Connections.CoreClient.LdapGroupsProxy.AddGroup(new LdapGroupData(l_Connection, new LdapGroupId(), l_Connection.GetNodeName()));
                LdapConnectionNode l_Domain = l_Mmc.Node<LdapConnectionNode>(node => node.Parent == l_Connections);
                l_Mmc.Select(l_Domain);

                l_Mmc.Select(l_Mmc.Node<LdapConnectionNode>(node => node.Parent == l_Domain && node.DisplayName == "Computers"));
                l_Mmc.ClickPane("Group Actions", "Install agent");
                l_Mmc.Select(l_Mmc.Node<ManagedWorkstationsScopeNode>());
                l_Mmc.Lists("LAB-PC01", "LAB-PC02", "OFFICE-PC02");
            }
        }
    }
}
