using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using Obvilix.Common.Services;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Console.Common;
using Obvilix.Console.DataStore;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Server.Common;
using Xunit;

namespace Obvilix.Tests
{
    /// <summary>
    /// S3: the data store service, DataStoreAccessServerComplete, with its store in the data folder.
    /// The tests that make the server count as configured share the ServerConfig collection, so
    /// that no other test sees the server configured meanwhile.
    /// </summary>
    [Collection("ServerConfig")]
    public class DataStoreTests
    {
        private static readonly ProductId s_product = new ProductId("{0b7c2f6e-61a5-4a89-9a52-0d4ea2d3b1c7}");
        private static readonly StatusItemId s_machineName = new StatusItemId(ObvilixCoreConstants.CoreLoadinProductId, ObvilixCoreConstants.MachineNameCaption);
        private static readonly StatusItemId s_state = new StatusItemId(s_product, "State");

        /// <summary>
        /// Makes the server count as configured while the data store service's core is chosen,
        /// and puts the settings back afterwards.
        /// </summary>
        private static T WhileConfigured<T>(Func<T> create)
        {
            ServerConfig l_Config = ServerConfig.Instance;
            string l_MachineId = l_Config.MachineId;
            bool l_Certificate = l_Config.DefaultCertificate.Configured;
            SqlConfig l_Sql = l_Config.DataStore;
            try
            {
                l_Config.MachineId = Guid.NewGuid().ToString();
                l_Config.DefaultCertificate.Configured = true;
                l_Config.DataStore = new SqlConfig(l_Sql.DataSource, l_Sql.CommandTimeout)
                {
                    Configured = true,
                    CoreDatabaseVersion = EDatabaseVersion.Current,
                    EnterpriseDatabaseStatus = EDatabaseStatus.Valid,
                    ReportingDatabaseStatus = EDatabaseStatus.Valid,
                    MembershipDatabaseStatus = EDatabaseStatus.Valid,
                };
                Assert.True(l_Config.Configured);
                return create();
            }
            finally
            {
                l_Config.MachineId = l_MachineId;
                l_Config.DefaultCertificate.Configured = l_Certificate;
                l_Config.DataStore = l_Sql;
            }
        }

        private static WorkstationStatus Status(WorkstationId wks, string machineName, int state)
        {
            return new WorkstationStatus(wks, new List<StatusItem>()
            {
                new StatusItem(s_machineName, StatusItemType.Text, machineName),
                new StatusItem(s_state, StatusItemType.Int, state),
            });
        }

        private static int FreePort()
        {
            TcpListener l_Listener = new TcpListener(IPAddress.Loopback, 0);
            l_Listener.Start();
            int l_Port = ((IPEndPoint)l_Listener.LocalEndpoint).Port;
            l_Listener.Stop();
            return l_Port;
        }

        [Fact]
        public void UnconfiguredItAnswersFromTheFakeStore()
        {
            using (DataStoreAccessServerComplete l_Store = new DataStoreAccessServerComplete(false))
            {
                WorkstationId l_Wks = new WorkstationId(Guid.NewGuid());

                Assert.Equal(0, l_Store.UpdateStatus(Status(l_Wks, "PC-FAKE", 1)));
                Assert.Empty(l_Store.GetAllWorkstations());
                DataTable l_Table = l_Store.GetStatusData(null, new List<WorkstationId>() { l_Wks }).Data;
                Assert.Equal("emptyTable", l_Table.TableName);
                Assert.Equal(0, l_Table.Rows.Count);
                Assert.False(l_Store.IsProductTableCreated(s_product));
            }
        }

        [Fact]
        public void ConfiguredStatusAndEventsComeBackAndSurviveARestart()
        {
            WorkstationId l_Wks = new WorkstationId(Guid.NewGuid());
            string l_Name = "PC-" + l_Wks.guid.ToString("N");
            DateTime l_Time = new DateTime(2024, 5, 1, 10, 0, 0);

            using (DataStoreAccessServerComplete l_Store = WhileConfigured(() => new DataStoreAccessServerComplete(false)))
            {
                Assert.Equal(2, l_Store.UpdateStatus(Status(l_Wks, l_Name, 7)));
                l_Store.LogProductEvent(l_Wks, new ProductEvent(new ProductEventId(s_product, 2001), l_Time));
                l_Store.LogProductEvent(l_Wks, new ProductEvent(new ProductEventId(s_product, 2007), l_Time.AddHours(1)));

                StatusDataResult l_Result = new StatusDataResult(l_Store.GetStatusData(null, new List<WorkstationId>() { l_Wks }).Data);
                Assert.Equal(7, l_Result.Data[l_Wks][s_state].Value);
                Assert.Equal(l_Name, l_Result.Data[l_Wks][s_machineName].Value);
                Assert.Equal(1, l_Result.DataTable.Rows.Count);
            }

            // Every access is closed now, so the next one reads the store's file again.
            Assert.Contains(l_Name, File.ReadAllText(ServerConstants.ServerConfigPath + "DataStore.xml"));
            using (DataStoreAccessServerComplete l_Store = WhileConfigured(() => new DataStoreAccessServerComplete(false)))
            {
                Assert.Equal(l_Name, l_Store.GetAllWksNames()[l_Wks]);
                StatusDataResult l_All = new StatusDataResult(l_Store.GetAllStatusData().Data);
                Assert.Equal(7, l_All.Data[l_Wks][s_state].Value);

                DataTable l_History = l_Store.GetLogHistoryByProductIdAndEventId(new List<WorkstationId>() { l_Wks }, s_product, 2007).Result.Data;
                Assert.Equal(1, l_History.Rows.Count);
                Assert.Equal(l_Time.AddHours(1), l_History.Rows[0]["LogTime"]);
                Assert.Equal(2, l_Store.GetLogHistoryWorkstations(new List<WorkstationId>() { l_Wks }).Result.Data.Rows.Count);
                Assert.Equal(0, l_Store.GetLogHistoryByTime(new List<WorkstationId>() { l_Wks }, l_Time.AddMinutes(1), l_Time.AddMinutes(59)).Result.Data.Rows.Count);
            }
        }

        [Fact]
        public void RecentStatusHoldsOnlyTheWorkstationsChangedSinceTheTimeStamp()
        {
            WorkstationId l_First = new WorkstationId(Guid.NewGuid());
            WorkstationId l_Second = new WorkstationId(Guid.NewGuid());
            using (DataStoreAccessServerComplete l_Store = WhileConfigured(() => new DataStoreAccessServerComplete(false)))
            {
                l_Store.UpdateStatus(Status(l_First, "PC-" + l_First, 1));
                byte[] l_Since = new StatusDataResult(l_Store.GetStatusDataRecent(null).Data).TimeStamp;
                l_Store.UpdateStatus(Status(l_Second, "PC-" + l_Second, 2));

                StatusDataResult l_Recent = new StatusDataResult(l_Store.GetStatusDataRecent(l_Since).Data);
                Assert.Equal(new[] { l_Second }, l_Recent.Data.Keys.ToArray());
                Assert.Empty(new StatusDataResult(l_Store.GetStatusDataRecent(l_Recent.TimeStamp).Data).Data);
            }
        }

        [Fact]
        public void AMachineReportingUnderANewIdIsRecordedAsASwitch()
        {
            WorkstationId l_Old = new WorkstationId(Guid.NewGuid());
            WorkstationId l_New = new WorkstationId(Guid.NewGuid());
            string l_Name = "PC-" + l_Old.guid.ToString("N");
            using (DataStoreAccessServerComplete l_Store = WhileConfigured(() => new DataStoreAccessServerComplete(false)))
            {
                l_Store.UpdateStatus(Status(l_Old, l_Name, 1));
                byte[] l_Since = new StatusDataResult(l_Store.GetStatusDataRecent(null).Data).TimeStamp;
                l_Store.UpdateStatus(Status(l_New, l_Name.ToLowerInvariant(), 1));

                Dictionary<WorkstationId, List<WorkstationId>> l_Switches = l_Store.GetRecentSwitchesId(l_Since).Data;
                Assert.Equal(new[] { l_Old }, l_Switches[l_New].ToArray());
                Assert.DoesNotContain(l_Old, l_Store.GetAllWorkstations());
                Assert.Contains(l_New, l_Store.GetAllWorkstations());
            }
        }

        [Fact]
        public void MaxItemsGivesTheNewestEventsBeforeTheEnd()
        {
            WorkstationId l_Wks = new WorkstationId(Guid.NewGuid());
            DateTime l_Time = new DateTime(2024, 6, 1);
            using (DataStoreAccessServerComplete l_Store = WhileConfigured(() => new DataStoreAccessServerComplete(false)))
            {
                for (int l_Hour = 0; l_Hour < 5; l_Hour++)
                {
                    l_Store.LogProductEvent(l_Wks, new ProductEvent(new ProductEventId(s_product, l_Hour), l_Time.AddHours(l_Hour)));
                }

                DataTable l_History = l_Store.GetLogHistoryMaxItems(l_Wks, 2, l_Time.AddHours(4)).Result.Data;
                Assert.Equal(new[] { 2, 3 }, l_History.Rows.Cast<DataRow>().Select(l_Row => (int)l_Row["ActionEventId"]).ToArray());
                Assert.Equal(4, l_Store.DeleteOldHistory(l_Time.AddHours(3)));
                Assert.Equal(1, l_Store.GetLogHistoryWorkstations(new List<WorkstationId>() { l_Wks }).Result.Data.Rows.Count);
            }
        }

        [Fact]
        public void InProcessTheStoreTellsItsOwnHandlersOfStatusUpdates()
        {
            WorkstationId l_Wks = new WorkstationId(Guid.NewGuid());
            ManualResetEvent l_Heard = new ManualResetEvent(false);
            using (DataStoreAccessServer l_Store = new DataStoreAccessServer(true))
            {
                DataStoreAccessHelper l_Helper = l_Store;
                l_Helper.SubscribeToLksNotifications((l_Sender, l_Args) => l_Heard.Set(), EnterpiseNotification.WorkstationLiveStatus);
                l_Store.UpdateStatus(Status(l_Wks, "PC-" + l_Wks, 5));

                Assert.True(l_Heard.WaitOne(TimeSpan.FromSeconds(20)));
                Assert.Contains(l_Wks, l_Helper.GetStatusDataRecent().Data.Keys);
            }
        }

        /// <summary>
        /// Takes the service's notifications on the client's side.
        /// </summary>
        [CallbackBehavior(UseSynchronizationContext = false, ConcurrencyMode = ConcurrencyMode.Multiple)]
        private class Subscriber : IDataStoreAccessCallbackContract
        {
            public readonly List<ChangeEventArgs> Events = new List<ChangeEventArgs>();
            public readonly ManualResetEvent Arrived = new ManualResetEvent(false);

            public void OnDatabaseEvent(EnterpiseNotification type, ChangeEventArgs args)
            {
                lock (Events)
                {
                    Events.Add(args);
                }
                Arrived.Set();
            }
        }

        [Fact]
        public void ASubscriberOverWcfHearsOfRemovedWorkstations()
        {
            Uri l_Address = new Uri("net.tcp://localhost:" + FreePort() + "/DataStoreAccess.svc");
            ServiceHost l_Host = new ServiceHost(typeof(DataStoreAccessServerComplete));
            l_Host.AddServiceEndpoint(typeof(IDataStoreAccessContract), WcfObjectFactory.CreateBinding(), l_Address);
            l_Host.Open();
            Subscriber l_Subscriber = new Subscriber();
            DuplexChannelFactory<IDataStoreAccessContract> l_Factory = new DuplexChannelFactory<IDataStoreAccessContract>(
                new InstanceContext(l_Subscriber), WcfObjectFactory.CreateBinding(), new EndpointAddress(l_Address));
            try
            {
                IDataStoreAccessContract l_Store = l_Factory.CreateChannel();
                WorkstationId l_Wks = new WorkstationId(Guid.NewGuid());
                // The session's service instance chooses its core at the first call.
                WhileConfigured(() => l_Store.IsProductTableCreated(s_product));
                l_Store.UpdateStatus(Status(l_Wks, "PC-" + l_Wks, 3));
                l_Store.SubscribeToLksNotifications(EnterpiseNotification.WorkstationsDeleted, 0);

                Assert.Equal(1, l_Store.RemoveWorkstation(new List<WorkstationId>() { l_Wks }));

                Assert.True(l_Subscriber.Arrived.WaitOne(TimeSpan.FromSeconds(20)));
                lock (l_Subscriber.Events)
                {
                    Assert.Equal(EnterpiseNotification.WorkstationsDeleted, l_Subscriber.Events[0].EventType);
                    Assert.Equal(new[] { l_Wks }, l_Subscriber.Events[0].DeletedWks.ToArray());
                }
            }
            finally
            {
                l_Factory.Abort();
                l_Host.Abort();
            }
        }
    }
}
