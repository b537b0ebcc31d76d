// Stand-in Core Server (CoreServer.exe): its directory connections (LdapGroupsManager.svc), which
// stand in for the Core Server's own. The connections are kept in memory; the directory is the
// file directory.xml beside the program, which answers for its server name and account only. The
// groups manager keeps a group for each container and group of a connection, as for the network's
// domains.

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Xml.Linq;
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Obvilix.Console.DataStore;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Groups;
using Obvilix.Server.Common;

namespace Obvilix.Server.CoreServer
{
    /// <summary>
    /// The LDAP connections that consoles added, and what their directory holds: the containers
    /// and groups below a container, and the computers in a container or group. Changing a
    /// connection needs the key of a lock on it; subscribed sessions hear of every change.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    internal class LdapService : ILdapGroupsManagerContract
    {
        #region Fields

        private static readonly LdapConnectionResult s_ok = new LdapConnectionResult(ELdapFailureCode.NO_ERROR_AVAILABLE, 0);

        private readonly XElement m_directory = XElement.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "directory.xml"));
        private readonly Dictionary<LdapGroupId, LdapGroupData> m_connections = new Dictionary<LdapGroupId, LdapGroupData>();
        private readonly RemoteLockManager<LdapGroupId, ILdapGroupsManagerCallback> m_locks =
            new RemoteLockManager<LdapGroupId, ILdapGroupsManagerCallback>(ServerConfig.Instance.GroupsManager.LockKeepAlivePeriod);
        private readonly Subscribers<ILdapGroupsManagerCallback> m_subscribers = new Subscribers<ILdapGroupsManagerCallback>();
        private readonly NetNeighbourhoodService m_network;

        #endregion

        #region Construction

        public LdapService(NetNeighbourhoodService network)
        {
            m_network = network;
        }

        #endregion

        #region Directory

        /// <summary>
        /// The entry of the distinguished name, read as the connection signs in; the directory's
        /// error when the server is another, the sign-in is not its account or there is no such
        /// entry.
        /// </summary>
        private XElement Entry(LdapConnectionInfo connection, string path)
        {
            if (!String.Equals(connection.m_sServerName, (string)m_directory.Attribute("server"), StringComparison.OrdinalIgnoreCase))
            {
                throw new COMException("The server is not operational.", unchecked((int)0x8007203A));
            }
            if (connection.m_userAuthentication != LdapConnectionInfo.AuthenticationMode.Simple
                || !String.Equals(connection.m_sUsername, (string)m_directory.Attribute("user"), StringComparison.OrdinalIgnoreCase)
                || connection.m_sPassword != (string)m_directory.Attribute("password"))
            {
                throw new COMException("The user name or password is incorrect.", unchecked((int)0x8007052E));
            }
            XElement entry = m_directory.Descendants().Where(found => null != found.Attribute("rdn"))
                .FirstOrDefault(found => String.Equals(DistinguishedName(found), path, StringComparison.OrdinalIgnoreCase));
            if (null == entry)
            {
                throw new COMException("There is no such object on the server.", unchecked((int)0x80072030));
            }
            return entry;
        }

        /// <summary>The distinguished name of an entry: its rdn and those of the entries above it.</summary>
        private static string DistinguishedName(XElement entry)
        {
            return String.Join(",", entry.AncestorsAndSelf().Select(found => (string)found.Attribute("rdn")).TakeWhile(rdn => null != rdn));
        }

        /// <summary>The value of the first part of a distinguished name ("OU=Lab,DC=x" gives "Lab").</summary>
        private static string NameOf(string distinguishedName)
        {
            string first = distinguishedName.Split(',')[0];
            return first.Substring(first.IndexOf('=') + 1);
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

        /// <summary>
        /// Keeps the group of the connection's container and of each container and group below
        /// it, by the path of its console node ("LDAP/&lt;connection's node&gt;/&lt;name&gt;/..."),
        /// with a filter of its computers (a computer the data store does not know is added to it
        /// as discovered).
        /// </summary>
        private void PutGroups(LdapGroupData connection)
        {
            XElement top = Entry(connection.Connection, connection.Path);
            using (DataStoreAccessServer store = new DataStoreAccessServer(false))
            {
                foreach (XElement entry in top.DescendantsAndSelf().Where(found => null != found.Attribute("rdn") && found.Name != "computer"))
                {
                    LdapConnectionResult result;
                    string path = String.Concat(entry.AncestorsAndSelf().TakeWhile(found => found != top).Reverse().Select(found => "/" + NameOf(DistinguishedName(found))));
                    List<WorkstationId> computers = GetContents(new LdapGroupData(connection.Connection, connection.Id, null) { Path = DistinguishedName(entry) }, out result)
                        .SelectMany(computer => AgentReports.Network.Where(machine => String.Equals(machine.Name, computer.m_sName, StringComparison.OrdinalIgnoreCase)))
                        .Select(machine => NetNeighbourhoodService.WorkstationOf(store, machine)).ToList();
                    m_network.PutGroup(new GroupId("LDAP/" + connection.Connection.GetNodeName() + path, false), computers);
                }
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
            Read(() => Entry(group.Connection, group.Path), null, out result);
            return result;
        }

        public LdapConnectionResult AddGroup(LdapGroupData group)
        {
            PutGroups(group);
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
            // A failed reading is told to the sessions (a refreshing console shows it); after a
            // good one the console reads the directory itself.
            LdapConnectionResult result = TestConnection(data);
            if (result.Result != ELdapFailureCode.NO_ERROR_AVAILABLE)
            {
                m_subscribers.Notify(callback => callback.RefreshCompleted(group, result));
            }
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
            return Read(() => Entry(group.Connection, group.Path).Elements()
                .Where(found => new[] { "organizationalUnit", "container", "domainDNS", "group" }.Contains(found.Name.LocalName))
                .Select(found => new LdapGroupData(group.Connection, new LdapGroupId(), NameOf(DistinguishedName(found)))
                {
                    Path = DistinguishedName(found),
                    HasChildren = found.Name != "group"
                }).ToList(), null, out result);
        }

        /// <summary>
        /// The computers directly in a container, or the computers below the connection's container
        /// that are members of a group; each with its address on the network.
        /// </summary>
        public List<SerializedWorkstationData> GetContents(LdapGroupData group, out LdapConnectionResult result)
        {
            return Read(() =>
            {
                XElement entry = Entry(group.Connection, group.Path);
                IEnumerable<XElement> computers = entry.Name == "group"
                    ? Entry(group.Connection, group.Connection.m_sDistinguishedName).Descendants("computer")
                        .Where(computer => entry.Elements("member").Any(member => String.Equals(member.Value, DistinguishedName(computer), StringComparison.OrdinalIgnoreCase)))
                    : entry.Elements("computer");
                return computers.Select(computer => NameOf(DistinguishedName(computer))).Select(name => new SerializedWorkstationData(name)
                {
                    m_sNetworkAddress = AgentReports.Network.Where(machine => String.Equals(machine.Name, name, StringComparison.OrdinalIgnoreCase))
                        .Select(machine => machine.Address).FirstOrDefault()
                }).ToList();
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
