using System;

namespace Obvilix.Server.Common
{
    /// <summary>
    /// Settings of the locks that consoles take on groups and tasks.
    /// </summary>
    public class GroupsManagerConfig : ServerConfigXmlBase
    {
        public GroupsManagerConfig()
        {
            LockKeepAlivePeriod = TimeSpan.FromMinutes(1);
        }

        /// <summary>
        /// How often the holders of locks are asked whether they are still there.
        /// </summary>
        public TimeSpan LockKeepAlivePeriod { get; set; }
    }
}
