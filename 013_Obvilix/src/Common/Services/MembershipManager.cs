using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Server.Common;

namespace Obvilix.Common.Services
{
    /// <summary>
    /// The Core Server's users, kept in Membership.xml in the server's data folder:
    /// &lt;Membership&gt;&lt;User name="..." active="true|false"&gt;&lt;Role&gt;...&lt;/Role&gt;&lt;/User&gt;&lt;/Membership&gt;.
    /// </summary>
    public class MembershipManager
    {
        internal const string FileName = "Membership.xml";

        /// <summary>
        /// The user name of the console that made the current WCF call.
        /// </summary>
        public string GetLoggedInServiceUserName()
        {
            return WcfObjectFactory.CallerUserName;
        }

        /// <summary>
        /// Whether the user exists and is not disabled.
        /// </summary>
        public bool IsActive(string userName)
        {
            XmlElement user = FindUser(userName);
            return null != user && !"false".Equals(user.GetAttribute("active"), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The user's element in the membership file, matched ignoring case, or null.
        /// </summary>
        internal static XmlElement FindUser(string userName)
        {
            string path = ServerConstants.ServerConfigPath + FileName;
            if (null == userName || !File.Exists(path))
            {
                return null;
            }
            XmlDocument doc = new XmlDocument();
            doc.Load(path);
            foreach (XmlElement user in doc.SelectNodes("/Membership/User"))
            {
                if (userName.Equals(user.GetAttribute("name"), StringComparison.OrdinalIgnoreCase))
                {
                    return user;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// The roles the Core Server's users hold, as the membership file lists them; a role is a
    /// privilege group's Identifier.
    /// </summary>
    public class RoleManager
    {
        public string[] GetRolesForUser(string userName)
        {
            List<string> roles = new List<string>();
            XmlElement user = MembershipManager.FindUser(userName);
            if (null != user)
            {
                foreach (XmlElement role in user.SelectNodes("Role"))
                {
                    roles.Add(role.InnerText);
                }
            }
            return roles.ToArray();
        }
    }
}
