using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading.Tasks;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Common.Services;
using Obvilix.Console.Common;

namespace Obvilix.Console.DataStore
{
    /// <summary>
    /// The console's side of the server's database manager ("DatabaseManager.svc"). A call that
    /// fails is logged and answers as a failure (false, null, Failed, Fail). The one-way
    /// operations wait for the server's callback, oldest request first.
    /// </summary>
    public class DatabaseManagerProxyClient : DatabaseManager
    {
        #region Fields

        private readonly Channel m_channel;

        #endregion

        #region Construction

        public DatabaseManagerProxyClient(WcfObjectFactory factory)
        {
            m_channel = new Channel(factory);
        }

        #endregion

        #region Methods

        public override bool IsConfigured()
        {
            return m_channel.Call(contract => contract.IsConfigured(), false);
        }

        /// <summary>
        /// The instance names (host or host\instance) the server found; null when it could not look.
        /// </summary>
        public override List<string> GetInstalledServerNames()
        {
            return m_channel.Send(m_channel.ServerNames, contract => contract.DiscoverServerNames(), null).Result;
        }

        public override EDatabaseStatus GetDatabaseStatus(string databaseName, string hostName, string instanceName, AuthenticationInfo authInfo)
        {
            return m_channel.Call(contract => contract.GetDatabaseStatus(databaseName, hostName, instanceName, authInfo), EDatabaseStatus.DatabaseError);
        }

        public override TestConnectionResult TestConnection(string hostName, string instanceName, AuthenticationInfo authInfo)
        {
            return m_channel.Call(contract => contract.TestConnection(hostName, instanceName, authInfo), TestConnectionResult.Failed);
        }

        public override bool IsUserSysAdmin(string hostName, string instanceName, AuthenticationInfo authInfo)
        {
            return m_channel.Call(contract => contract.IsUserSysAdmin(hostName, instanceName, authInfo), false);
        }

        /// <exception cref="CommunicationException">The server could not be asked.</exception>
        public override string GetNtAuthorityUserName(string hostName)
        {
            string name = m_channel.Call(contract => contract.GetNtAuthorityUserName(hostName), null);
            if (null == name)
            {
                throw new CommunicationException("The server did not name its account on " + hostName + ".");
            }
            return name;
        }

        public override IAsyncResult BeginInitializeDatabase(string hostName, string instanceName, AuthenticationInfo authInfo, AuthenticationInfo adminAuthInfo)
        {
            return m_channel.Send(m_channel.Databases,
                                  contract => contract.InitializeDatabase(hostName, instanceName, authInfo, adminAuthInfo),
                                  InitializeDatabaseResult.Fail);
        }

        public override InitializeDatabaseResult EndInitializeDatabase(IAsyncResult asyncResult)
        {
            return ((Task<InitializeDatabaseResult>)asyncResult).Result;
        }

        public override IAsyncResult BeginInitializeSecurityDatabase(List<string> coreRoles, string topLevelAdminGroupName, string adminName,
                                                                     string password, string email, AuthenticationInfo adminAuthInfo)
        {
            return m_channel.Send(m_channel.SecurityDatabases,
                                  contract => contract.InitializeSecurityDatabase(coreRoles, topLevelAdminGroupName, adminName, password, email, adminAuthInfo),
                                  false);
        }

        /// <summary>
        /// Success when the server created the membership database, Fail otherwise.
        /// </summary>
        public override InitializeDatabaseResult EndInitializeSecurityDatabase(IAsyncResult asyncResult)
        {
            return ((Task<bool>)asyncResult).Result ? InitializeDatabaseResult.Success : InitializeDatabaseResult.Fail;
        }

        public override IAsyncResult BeginInitializeReportingDatabase(AuthenticationInfo adminAuthInfo)
        {
            return Task.Factory.StartNew(() => m_channel.Call(contract => contract.InitializeReportingDatabase(adminAuthInfo), InitializeDatabaseResult.Fail));
        }

        public override InitializeDatabaseResult EndInitializeReportingDatabase(IAsyncResult asyncResult)
        {
            return ((Task<InitializeDatabaseResult>)asyncResult).Result;
        }

        #endregion

        #region Channel

        /// <summary>
        /// The duplex channel, and the requests that wait for the server's callbacks.
        /// </summary>
        [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
        private class Channel : WcfDuplexClient<IDatabaseManagerContract>, IDatabaseManagerContractCallback
        {
            internal readonly List<TaskCompletionSource<List<string>>> ServerNames = new List<TaskCompletionSource<List<string>>>();
            internal readonly List<TaskCompletionSource<InitializeDatabaseResult>> Databases = new List<TaskCompletionSource<InitializeDatabaseResult>>();
            internal readonly List<TaskCompletionSource<bool>> SecurityDatabases = new List<TaskCompletionSource<bool>>();

            public Channel(WcfObjectFactory factory)
                : base(factory, "DatabaseManager.svc", new Tracing("CoreServiceClient", "DatabaseManagerProxy"))
            {
            }

            internal T Call<T>(Func<IDatabaseManagerContract, T> call, T failed)
            {
                try
                {
                    return call(Contract);
                }
                catch (Exception e)
                {
                    HandleError(e);
                    return failed;
                }
            }

            /// <summary>
            /// Sends a one-way request whose answer comes back as a callback. A request that
            /// could not be sent ends at once with the failed value.
            /// </summary>
            internal Task<T> Send<T>(List<TaskCompletionSource<T>> pending, Action<IDatabaseManagerContract> send, T failed)
            {
                TaskCompletionSource<T> request = new TaskCompletionSource<T>();
                lock (pending)
                {
                    pending.Add(request);
                }
                try
                {
                    send(Contract);
                }
                catch (Exception e)
                {
                    HandleError(e);
                    lock (pending)
                    {
                        pending.Remove(request);
                    }
                    request.SetResult(failed);
                }
                return request.Task;
            }

            private void Complete<T>(List<TaskCompletionSource<T>> pending, T result)
            {
                TaskCompletionSource<T> request = null;
                lock (pending)
                {
                    if (pending.Count > 0)
                    {
                        request = pending[0];
                        pending.RemoveAt(0);
                    }
                }
                if (null == request)
                {
                    Tracer.Warning("Unexpected callback with result " + result);
                    return;
                }
                request.SetResult(result);
            }

            public void OnDatabaseConfigurationChanged()
            {
                Tracer.Trace("The server's database configuration changed.");
            }

            public void OnEndInitializeDatabase(InitializeDatabaseResult result)
            {
                Complete(Databases, result);
            }

            public void OnEndInitializeSecurityDatabase(bool result)
            {
                Complete(SecurityDatabases, result);
            }

            public void OnEndDiscoverServerNames(List<string> result)
            {
                Complete(ServerNames, result);
            }
        }

        #endregion
    }
}
