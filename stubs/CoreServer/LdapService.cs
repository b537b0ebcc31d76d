// Stand-in Core Server (CoreServer.exe): its directory connections (LdapGroupsManager.svc), which
// stand in for the Core Server's own. The connections are kept in memory; the directories are
// read through System.DirectoryServices.

using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Obvilix.Server.Common;

namespace Obvilix.Server.CoreServer
{
    /// <summary>
    /// The LDAP connections that consoles added, and what their directories hold: the containers
    /// and groups below a container, and the computers in a container or group. Changing a
    /// connection needs the key of a lock on it; subscribed sessions hear of every change.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    internal class LdapService : ILdapGroupsManagerContract
    {
        #region Fields

        private static readonly LdapConnectionResult s_ok = new LdapConnectionResult(ELdapFailureCode.NO_ERROR_AVAILABLE, 0);

        private readonly Dictionary<LdapGroupId, LdapGroupData> m_connections = new Dictionary<LdapGroupId, LdapGroupData>();
        private readonly RemoteLockManager<LdapGroupId, ILdapGroupsManagerCallback> m_locks =
            new RemoteLockManager<LdapGroupId, ILdapGroupsManagerCallback>(ServerConfig.Instance.GroupsManager.LockKeepAlivePeriod);
        private readonly Subscribers<ILdapGroupsManagerCallback> m_subscribers = new Subscribers<ILdapGroupsManagerCallback>();

        #endregion

        #region Directory

        private static DirectoryEntry Entry(LdapConnectionInfo connection, string path)
        {
            string url = "LDAP://" + connection.m_sServerName + "/" + path;
            switch (connection.m_userAuthentication)
            {
                case LdapConnectionInfo.AuthenticationMode.Anonymous:
                    return new DirectoryEntry(url, null, null, AuthenticationTypes.Anonymous);
                case LdapConnectionInfo.AuthenticationMode.Simple:
                    string user = String.IsNullOrEmpty(connection.m_sDomain) ? connection.m_sUsername : connection.m_sDomain + "\\" + connection.m_sUsername;
                    return new DirectoryEntry(url, user, connection.m_sPassword, AuthenticationTypes.None);
                default:
                    return new DirectoryEntry(url, null, null, AuthenticationTypes.Secure);
            }
        }

        /// <summary>
        /// The entries that the filter finds from the path, as (distinguished name, object classes).
        /// </summary>
        private static List<KeyValuePair<string, string[]>> Search(LdapConnectionInfo connection, string path, string filter, SearchScope scope)
        {
            using (DirectoryEntry entry = Entry(connection, path))
            using (DirectorySearcher searcher = new DirectorySearcher(entry, filter, new string[] { "objectClass" }, scope))
            using (SearchResultCollection results = searcher.FindAll())
            {
                return results.Cast<SearchResult>().Select(found => new KeyValuePair<string, string[]>(
                    found.Path.Substring(found.Path.IndexOf('/', "LDAP://".Length) + 1),
                    found.Properties["objectClass"].Cast<object>().Select(value => value.ToString().ToLowerInvariant()).ToArray())).ToList();
            }
        }

        /// <summary>The value of the first part of a distinguished name ("OU=Lab,DC=x" gives "Lab").</summary>
        private static string NameOf(string distinguishedName)
        {
            string first = distinguishedName.Split(',')[0];
            return first.Substring(first.IndexOf('=') + 1);
        }

        /// <summary>A value as a search filter takes it.</summary>
        private static string Escape(string value)
        {
            return value.Replace("\\", "\\5c").Replace("*", "\\2a").Replace("(", "\\28").Replace(")", "\\29");
        }

        private static LdapConnectionResult Failure(Exception e)
        {
            int code = e is COMException ? ((COMException)e).ErrorCode : e.HResult;
            switch ((uint)code)
            {
                case 0x8007052E:
                    return new LdapConnectionResult(ELdapFailureCode.ERROR_INVALID_CREDENTIALS, code);
                case 0x80072030:
                    return new LdapConnectionResult(ELdapFailureCode.ERROR_NO_SUCH_OBJECT, code);
                default:
                    return new LdapConnectionResult(ELdapFailureCode.ERROR_CONNECTION_FAILED, code);
            }
        }

        /// <summary>
        /// Reads the directory; a failure gives its result and the failed value.
        /// </summary>
        private static T Read<T>(Func<T> read, T failed, out LdapConnectionResult result)
        {
            try
            {
                T value = read();
                result = s_ok;
                return value;
            }
            catch (Exception e)
            {
                result = Failure(e);
                return failed;
            }
        }

        #endregion

        #region Connections

        /// <summary>
        /// Changes a kept connection under a key that locks it, and tells the sessions.
        /// </summary>
        private LdapConnectionResult Change(LockId key, LdapGroupData group, bool remove, Action<ILdapGroupsManagerCallback, LdapConnectionResult> tell)
        {
            lock (m_connections)
            {
                if (!m_connections.ContainsKey(group.Id))
                {
                    return new LdapConnectionResult(ELdapFailureCode.ERROR_GROUP_NOT_FOUND, 0);
                }
                if (!m_locks.IsLocked(key, group.Id))
                {
                    return new LdapConnectionResult(ELdapFailureCode.ERROR_GROUP_LOCKED, 0);
                }
                if (remove)
                {
                    m_connections.Remove(group.Id);
                }
                else
                {
                    m_connections[group.Id] = group;
                }
            }
            m_subscribers.Notify(callback => tell(callback, s_ok));
            return s_ok;
        }

        public void Subscribe()
        {
            m_subscribers.Add();
        }

        public LdapConnectionResult TestConnection(LdapGroupData group)
        {
            LdapConnectionResult result;
            Read(() => Search(group.Connection, group.Path, "(objectClass=*)", SearchScope.Base), null, out result);
            return result;
        }

        public LdapConnectionResult AddGroup(LdapGroupData group)
        {
            lock (m_connections)
            {
                if (m_connections.ContainsKey(group.Id))
                {
                    return new LdapConnectionResult(ELdapFailureCode.ERROR_GROUP_EXISTS, 0);
                }
                m_connections[group.Id] = group;
            }
            m_subscribers.Notify(callback => callback.GroupAdded(group.Id, s_ok));
            return s_ok;
        }

        public LdapConnectionResult UpdateGroup(LockId key, LdapGroupData group)
        {
            return Change(key, group, false, (callback, result) => callback.GroupUpdated(group.Id, result));
        }

        public LdapConnectionResult DeleteGroup(LockId key, LdapGroupData group)
        {
            return Change(key, group, true, (callback, result) => callback.GroupDeleted(group.Id, result));
        }

        public LdapConnectionResult RefreshGroup(LdapGroupId group)
        {
            LdapGroupData data = GetGroupData(group);
            if (null == data)
            {
                return new LdapConnectionResult(ELdapFailureCode.ERROR_GROUP_NOT_FOUND, 0);
            }
            LdapConnectionResult result = TestConnection(data);
            m_subscribers.Notify(callback => callback.RefreshCompleted(group, result));
            return result;
        }

        public List<LdapGroupId> GetAllConnections()
        {
            lock (m_connections)
            {
                return m_connections.Keys.ToList();
            }
        }

        public LdapGroupData GetGroupData(LdapGroupId group)
        {
            lock (m_connections)
            {
                LdapGroupData data;
                return m_connections.TryGetValue(group, out data) ? data : null;
            }
        }

        public List<LdapGroupData> GetChildren(LdapGroupData group, out LdapConnectionResult result)
        {
            return Read(() => Search(group.Connection, group.Path,
                                     "(|(objectClass=organizationalUnit)(objectClass=container)(objectClass=domainDNS)(objectClass=group))", SearchScope.OneLevel)
                .Select(found => new LdapGroupData(group.Connection, new LdapGroupId(), NameOf(found.Key))
                {
                    Path = found.Key,
                    HasChildren = !found.Value.Contains("group")
                }).ToList(), null, out result);
        }

        /// <summary>
        /// The computers directly in a container, or the computers that are members of a group.
        /// </summary>
        public List<SerializedWorkstationData> GetContents(LdapGroupData group, out LdapConnectionResult result)
        {
            return Read(() =>
            {
                bool isGroup = Search(group.Connection, group.Path, "(objectClass=*)", SearchScope.Base).Single().Value.Contains("group");
                List<KeyValuePair<string, string[]>> computers = isGroup
                    ? Search(group.Connection, group.Connection.m_sDistinguishedName, "(&(objectClass=computer)(memberOf=" + Escape(group.Path) + "))", SearchScope.Subtree)
                    : Search(group.Connection, group.Path, "(objectClass=computer)", SearchScope.OneLevel);
                return computers.Select(found => new SerializedWorkstationData(NameOf(found.Key))).ToList();
            }, null, out result);
        }

        public LockId Lock(LdapGroupId t)
        {
            return m_locks.Lock(t);
        }

        public bool IsLocked(LdapGroupId t)
        {
            return m_locks.IsAnyPartLocked(t);
        }

        public bool Unlock(LockId key, LdapGroupId t)
        {
            return m_locks.Unlock(key, t);
        }

        #endregion
    }
}
