using System;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Xunit;

namespace Obvilix.Tests
{
    /// <summary>
    /// WcfObjectFactory, WcfClient and WcfDuplexClient over loopback net.tcp, through the lockable
    /// contract and RemoteLockManager's keep-alive callbacks (two-way callbacks from the server's
    /// timer thread).
    /// </summary>
    public class WcfInfrastructureTests : IDisposable
    {
        private static readonly TimeSpan KeepAlivePeriod = TimeSpan.FromMilliseconds(300);

        private readonly int m_port;
        private readonly LockService m_service = new LockService();
        private ServiceHost m_host;

        public WcfInfrastructureTests()
        {
            TcpListener l_Listener = new TcpListener(IPAddress.Loopback, 0);
            l_Listener.Start();
            m_port = ((IPEndPoint)l_Listener.LocalEndpoint).Port;
            l_Listener.Stop();
            OpenHost();
        }

        public void Dispose()
        {
            m_host.Abort();
            m_service.Locks.Shutdown();
        }

        private void OpenHost()
        {
            m_host = new ServiceHost(m_service);
            m_host.AddServiceEndpoint(typeof(ILockableContract<TaskId>), WcfObjectFactory.CreateBinding(),
                String.Format("net.tcp://localhost:{0}/Lockable.svc", m_port));
            m_host.Open();
        }

        private LockClient NewClient(string userName)
        {
            return new LockClient(new TestFactory(m_port, userName));
        }

        private static bool WaitFor(Func<bool> condition)
        {
            DateTime l_End = DateTime.Now.AddSeconds(20);
            while (!condition())
            {
                if (DateTime.Now > l_End)
                {
                    return false;
                }
                Thread.Sleep(50);
            }
            return true;
        }

        [Fact]
        public void LiveClientKeepsItsLockThroughKeepAliveCallbacksAndTheServiceSeesItsUserName()
        {
            TaskId l_Task = new TaskId();
            LockClient l_Owner = NewClient("alice");
            LockClient l_Other = NewClient("bob");

            LockId l_Key = l_Owner.Lock(l_Task);

            Assert.NotNull(l_Key);
            Assert.Equal("alice", m_service.LastCaller);
            Assert.True(WaitFor(() => l_Owner.KeepAlives >= 3));
            Assert.Null(l_Other.Lock(l_Task));
            Assert.True(l_Owner.Unlock(l_Key, l_Task));
            Assert.NotNull(l_Other.Lock(l_Task));
        }

        [Fact]
        public void FailedCallIsSwallowedAndTheNextCallReopensAndResetsSubscriptions()
        {
            LockClient l_Client = NewClient("alice");
            Assert.False(l_Client.IsLocked(new TaskId()));
            m_host.Abort();
            m_host = null;

            Assert.Null(l_Client.Lock(new TaskId()));
            Assert.Equal(1, l_Client.Errors);

            OpenHost();
            Assert.NotNull(l_Client.Lock(new TaskId()));
            Assert.Equal(1, l_Client.Resets);
        }

        [Fact]
        public void RepliesOfManySessionsSentAtOnceAreAllRead()
        {
            LockClient[] l_Clients = new LockClient[8];
            for (int i = 0; i < l_Clients.Length; i++)
            {
                l_Clients[i] = NewClient("user" + i);
            }
            Thread[] l_Threads = new Thread[l_Clients.Length];
            for (int i = 0; i < l_Clients.Length; i++)
            {
                LockClient l_Client = l_Clients[i];
                l_Threads[i] = new Thread(() =>
                {
                    for (int j = 0; j < 10; j++)
                    {
                        TaskId l_Task = new TaskId();
                        l_Client.Unlock(l_Client.Lock(l_Task), l_Task);
                    }
                });
                l_Threads[i].Start();
            }
            foreach (Thread l_Thread in l_Threads)
            {
                Assert.True(l_Thread.Join(TimeSpan.FromMinutes(2)));
            }

            Assert.All(l_Clients, c => Assert.Equal(0, c.Errors));
        }

        [Fact]
        public void AnIdleSessionLastsTheBindingsReceiveTimeOutAndACallOnItThenFailsAtOnce()
        {
            m_host.Abort();
            System.ServiceModel.Channels.Binding l_Binding = WcfObjectFactory.CreateBinding();
            l_Binding.ReceiveTimeout = TimeSpan.FromSeconds(2);
            m_host = new ServiceHost(m_service);
            m_host.AddServiceEndpoint(typeof(ILockableContract<TaskId>), l_Binding, String.Format("net.tcp://localhost:{0}/Lockable.svc", m_port));
            m_host.Open();
            LockClient l_Client = NewClient("alice");
            Assert.False(l_Client.IsLocked(new TaskId()));

            Thread.Sleep(TimeSpan.FromSeconds(5));
            DateTime l_Start = DateTime.Now;
            l_Client.IsLocked(new TaskId());

            Assert.Equal(1, l_Client.Errors);
            Assert.True(DateTime.Now - l_Start < TimeSpan.FromSeconds(3));
        }

        #region Test service and client

        [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
        public class LockService : ILockableContract<TaskId>
        {
            public readonly RemoteLockManager<TaskId, ILockableCallback> Locks = new RemoteLockManager<TaskId, ILockableCallback>(KeepAlivePeriod);
            public string LastCaller;

            public LockId Lock(TaskId t)
            {
                LastCaller = WcfObjectFactory.CallerUserName;
                return Locks.Lock(t);
            }

            public bool IsLocked(TaskId t)
            {
                return Locks.IsAnyPartLocked(t);
            }

            public bool Unlock(LockId key, TaskId t)
            {
                return Locks.Unlock(key, t);
            }
        }

        private class TestFactory : WcfObjectFactory
        {
            public TestFactory(int port, string userName) : base("localhost", port)
            {
                UserName = userName;
                Password = "secret";
            }
        }

        [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Reentrant, UseSynchronizationContext = false)]
        public class LockClient : WcfDuplexClient<ILockableContract<TaskId>>, ILockableCallback
        {
            public int KeepAlives;
            public int Errors;
            public int Resets;

            public LockClient(WcfObjectFactory factory) : base(factory, "Lockable.svc", new Tracing("Tests", "LockClient"))
            {
            }

            public bool KeepAlive()
            {
                Interlocked.Increment(ref KeepAlives);
                return true;
            }

            public LockId Lock(TaskId t)
            {
                try
                {
                    return Contract.Lock(t);
                }
                catch (Exception e)
                {
                    Errors++;
                    HandleError(e);
                    return null;
                }
            }

            public bool IsLocked(TaskId t)
            {
                try
                {
                    return Contract.IsLocked(t);
                }
                catch (Exception e)
                {
                    Errors++;
                    HandleError(e);
                    return true;
                }
            }

            public bool Unlock(LockId key, TaskId t)
            {
                try
                {
                    return Contract.Unlock(key, t);
                }
                catch (Exception e)
                {
                    Errors++;
                    HandleError(e);
                    return false;
                }
            }

            protected override ChannelFactory<ILockableContract<TaskId>> CreateObjectFactory(WcfObjectFactory factory, string objectName, InstanceContext context)
            {
                ChannelFactory<ILockableContract<TaskId>> l_Factory = base.CreateObjectFactory(factory, objectName, context);
                l_Factory.Endpoint.Binding.SendTimeout = TimeSpan.FromSeconds(5);
                return l_Factory;
            }

            protected override void ResetSubscriptions()
            {
                Resets++;
            }
        }

        #endregion
    }
}
