// Stand-in Core Server (CoreServer.exe): its membership and role services
// (MembershipManager.svc, RoleManager.svc), which stand in for the server's SQL membership
// database. The users live in Membership.xml in the server's data folder, the file that the
// task processor's MembershipManager and RoleManager (013) read.

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Text;
using System.Xml;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Common.Services;
using Obvilix.Console.SDK;
using Obvilix.Server.Common;

namespace Obvilix.Server.CoreServer
{
    /// <summary>
    /// The server's console users and their roles, kept in Membership.xml:
    /// &lt;User name active lockedOut password email question&gt;&lt;Role&gt;...&lt;/Role&gt;&lt;/User&gt;,
    /// the password as its SHA-256 hash. Every session that calls hears of changed users and roles.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    internal class SecurityService : IMembershipManagerContract, IRoleManagerContract
    {
        #region Fields

        private static readonly object s_lock = new object();

        private readonly CoreServer m_server;
        private readonly Subscribers<IMembershipManagerCallbackContract> m_userListeners = new Subscribers<IMembershipManagerCallbackContract>();
        private readonly Subscribers<IRoleManagerCallbackContract> m_roleListeners = new Subscribers<IRoleManagerCallbackContract>();

        #endregion

        #region Construction

        public SecurityService(CoreServer server)
        {
            m_server = server;
        }

        #endregion

        #region Users

        private static string FilePath
        {
            get { return ServerConstants.ServerConfigPath + "Membership.xml"; }
        }

        /// <summary>
        /// Whether the name and password are those of an approved user who is not locked out.
        /// </summary>
        public static bool IsValidUser(string userName, string password)
        {
            lock (s_lock)
            {
                XmlElement user = FindUser(Load(), userName);
                return null != user && IsActive(user) && "true" != user.GetAttribute("lockedOut") && Hash(password) == user.GetAttribute("password");
            }
        }

        /// <summary>
        /// Creates the user, or gives an existing one the password, with the role and active.
        /// </summary>
        public static void SetUpUser(string userName, string password, string email, string role)
        {
            lock (s_lock)
            {
                XmlDocument doc = Load();
                XmlElement user = FindUser(doc, userName) ?? AddUser(doc, userName, email, null);
                user.SetAttribute("active", "true");
                user.SetAttribute("lockedOut", "false");
                user.SetAttribute("password", Hash(password));
                if (!Roles(user).Contains(role))
                {
                    user.AppendChild(doc.CreateElement("Role")).InnerText = role;
                }
                doc.Save(FilePath);
            }
        }

        private static XmlDocument Load()
        {
            XmlDocument doc = new XmlDocument();
            if (File.Exists(FilePath))
            {
                doc.Load(FilePath);
            }
            else
            {
                doc.AppendChild(doc.CreateElement("Membership"));
            }
            return doc;
        }

        private static XmlElement FindUser(XmlDocument doc, string userName)
        {
            return doc.DocumentElement.SelectNodes("User").Cast<XmlElement>()
                .FirstOrDefault(user => String.Equals(user.GetAttribute("name"), userName, StringComparison.OrdinalIgnoreCase));
        }

        private static XmlElement AddUser(XmlDocument doc, string userName, string email, string question)
        {
            XmlElement user = (XmlElement)doc.DocumentElement.AppendChild(doc.CreateElement("User"));
            user.SetAttribute("name", userName);
            user.SetAttribute("email", email ?? String.Empty);
            user.SetAttribute("question", question ?? String.Empty);
            return user;
        }

        private static bool IsActive(XmlElement user)
        {
            return "false" != user.GetAttribute("active");
        }

        private static List<string> Roles(XmlElement user)
        {
            return user.SelectNodes("Role").Cast<XmlElement>().Select(role => role.InnerText).ToList();
        }

        private static string Hash(string password)
        {
            using (SHA256 sha = SHA256.Create())
            {
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(password ?? String.Empty)));
            }
        }

        /// <summary>
        /// Runs a change of the file on the named user (null when there is none) under the lock,
        /// saves the file when the change says so, and tells the sessions.
        /// </summary>
        private bool ChangeUser(string userName, EMembershipEventType change, Func<XmlDocument, XmlElement, bool> apply)
        {
            m_userListeners.Add();
            lock (s_lock)
            {
                XmlDocument doc = Load();
                if (!apply(doc, FindUser(doc, userName)))
                {
                    return false;
                }
                doc.Save(FilePath);
            }
            m_userListeners.Notify(callback => callback.OnUserUpdated(userName, change));
            return true;
        }

        private T Read<T>(Func<XmlDocument, T> read)
        {
            m_userListeners.Add();
            lock (s_lock)
            {
                return read(Load());
            }
        }

        #endregion

        #region IMembershipManagerContract

        public string GetLoggedInServiceUserName()
        {
            return new MembershipManager().GetLoggedInServiceUserName();
        }

        public string[] GetAllUsers()
        {
            return Read(doc => doc.DocumentElement.SelectNodes("User").Cast<XmlElement>().Select(user => user.GetAttribute("name")).ToArray());
        }

        public UserInfo GetUserInfo(string userName)
        {
            return Read(doc =>
            {
                XmlElement user = FindUser(doc, userName);
                return null == user ? null : new UserInfo(user.GetAttribute("name"), user.GetAttribute("email"), user.GetAttribute("question"),
                                                          IsActive(user), "true" == user.GetAttribute("lockedOut"));
            });
        }

        public bool UserExists(string userName)
        {
            return Read(doc => null != FindUser(doc, userName));
        }

        public bool CreateUser(string userName, string password, string email, string passwordQuestion, string passwordAnswer, bool isApproved)
        {
            return ChangeUser(userName, EMembershipEventType.UserCreated, (doc, user) =>
            {
                if (null != user || String.IsNullOrEmpty(userName) || String.IsNullOrEmpty(password))
                {
                    return false;
                }
                user = AddUser(doc, userName, email, passwordQuestion);
                user.SetAttribute("active", isApproved ? "true" : "false");
                user.SetAttribute("password", Hash(password));
                return true;
            });
        }

        public void UpdateUser(string userName, string email, bool isApproved, bool isLockedOut)
        {
            ChangeUser(userName, EMembershipEventType.UserUpdated, (doc, user) =>
            {
                if (null == user)
                {
                    throw new FaultException("There is no user " + userName + ".");
                }
                user.SetAttribute("email", email ?? String.Empty);
                user.SetAttribute("active", isApproved ? "true" : "false");
                user.SetAttribute("lockedOut", isLockedOut ? "true" : "false");
                return true;
            });
        }

        public bool DeleteUser(string userName, bool deleteAllRelatedData)
        {
            return ChangeUser(userName, EMembershipEventType.UserDeleted, (doc, user) => null != user && null != doc.DocumentElement.RemoveChild(user));
        }

        public bool IsActive(string userName)
        {
            return Read(doc =>
            {
                XmlElement user = FindUser(doc, userName);
                return null != user && IsActive(user);
            });
        }

        public bool SetActive(string userName, bool active)
        {
            return ChangeUser(userName, EMembershipEventType.UserUpdated, (doc, user) =>
            {
                user?.SetAttribute("active", active ? "true" : "false");
                return null != user;
            });
        }

        public bool ChangePassword(string userName, string oldPassword, string newPassword)
        {
            return ChangeUser(userName, EMembershipEventType.UserUpdated, (doc, user) =>
            {
                if (null == user || Hash(oldPassword) != user.GetAttribute("password") || String.IsNullOrEmpty(newPassword))
                {
                    return false;
                }
                user.SetAttribute("password", Hash(newPassword));
                return true;
            });
        }

        #endregion

        #region IRoleManagerContract

        public string[] GetRolesForUser(string userName)
        {
            m_roleListeners.Add();
            lock (s_lock)
            {
                return new RoleManager().GetRolesForUser(userName);
            }
        }

        public bool IsUserInRole(string userName, string roleName)
        {
            return GetRolesForUser(userName).Contains(roleName);
        }

        /// <summary>
        /// A role is a privilege group of one of the server's load-ins, or one that a user holds.
        /// </summary>
        public bool RoleExists(string roleName)
        {
            m_roleListeners.Add();
            return m_server.Loadins.Loadins.SelectMany(loadin => loadin.DefaultPrivilegeGroups).Any(group => group.Identifier == roleName)
                || Read(doc => doc.DocumentElement.SelectNodes("User/Role").Cast<XmlElement>().Any(role => role.InnerText == roleName));
        }

        public void AddUserToRole(string userName, string roleName)
        {
            AddUserToRoles(userName, new string[] { roleName });
        }

        public void AddUserToRoles(string userName, string[] roleNames)
        {
            ChangeRoles(userName, (doc, user) =>
            {
                foreach (string role in roleNames.Except(Roles(user)))
                {
                    user.AppendChild(doc.CreateElement("Role")).InnerText = role;
                }
            });
        }

        public void RemoveUserFromRoles(string userName, string[] roleNames)
        {
            ChangeRoles(userName, (doc, user) =>
            {
                foreach (XmlElement role in user.SelectNodes("Role").Cast<XmlElement>().Where(role => roleNames.Contains(role.InnerText)).ToList())
                {
                    user.RemoveChild(role);
                }
            });
        }

        private void ChangeRoles(string userName, Action<XmlDocument, XmlElement> apply)
        {
            m_roleListeners.Add();
            lock (s_lock)
            {
                XmlDocument doc = Load();
                XmlElement user = FindUser(doc, userName);
                if (null == user)
                {
                    throw new FaultException("There is no user " + userName + ".");
                }
                apply(doc, user);
                doc.Save(FilePath);
            }
            m_roleListeners.Notify(callback => callback.OnUserRoleUpdated(new RoleManagerEventArgs(userName)));
        }

        #endregion
    }
}
