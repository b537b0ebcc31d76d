// Stand-in Core Server (CoreServer.exe): its status service (CoreStatus.svc), which stands in for
// the Core Server's own.

using System.Collections.Generic;
using System.ServiceModel;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Common.Services;
using Obvilix.Server.Common;

namespace Obvilix.Server.CoreServer
{
    /// <summary>
    /// What the server tells a console before and while it is logged in: its state from the
    /// server's settings, whether the caller's credentials are a user's, and how many consoles
    /// keep a session with this service.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    internal class StatusService : ICoreStatusContract
    {
        #region Fields

        private readonly CoreServer m_server;
        private readonly HashSet<string> m_sessions = new HashSet<string>();

        #endregion

        #region Construction

        public StatusService(CoreServer server)
        {
            m_server = server;
        }

        #endregion

        #region ICoreStatusContract

        public CoreStatus GetServerStatus()
        {
            Count();
            ServerConfig config = ServerConfig.Instance;
            CertificateConfiguration certificate = m_server.Configuration.GetCertificateConfiguration();
            return new CoreStatus
            {
                IsOnline = m_server.Online,
                ServerId = config.ServerId,
                ServicePortNo = m_server.Port,
                CertificateName = certificate.Name,
                CertificateThumbprint = certificate.Thumbprint,
                IsCertificateInitialized = config.DefaultCertificate.Configured,
                EnterpriceDatabaseStatus = config.DataStore.EnterpriseDatabaseStatus,
                ReportingDatabaseStatus = config.DataStore.ReportingDatabaseStatus,
                MembershipDatabaseStatus = config.DataStore.MembershipDatabaseStatus
            };
        }

        public bool IsValidUser()
        {
            Count();
            return SecurityService.IsValidUser(WcfObjectFactory.CallerUserName, WcfObjectFactory.CallerPassword);
        }

        public int GetNumberOfConnectedConsoles()
        {
            Count();
            lock (m_sessions)
            {
                return m_sessions.Count;
            }
        }

        #endregion

        #region Sessions

        /// <summary>
        /// Counts the calling session until its channel closes.
        /// </summary>
        private void Count()
        {
            IContextChannel channel = OperationContext.Current.Channel;
            string session = OperationContext.Current.SessionId ?? channel.GetHashCode().ToString();
            lock (m_sessions)
            {
                if (!m_sessions.Add(session))
                {
                    return;
                }
            }
            channel.Closed += (sender, args) => Forget(session);
            channel.Faulted += (sender, args) => Forget(session);
        }

        private void Forget(string session)
        {
            lock (m_sessions)
            {
                m_sessions.Remove(session);
            }
        }

        #endregion
    }
}
