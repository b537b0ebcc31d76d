/*
 * Derives a console-side loadin manager client from a shared base class, built from a
 * CoreServiceClient, and declares delegate signatures for LDAP group event notifications and
 * task-history expiry changes.
 */
using System;
using System.ServiceModel;


using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Console.Common;


using Obvilix.Common.Services;
using Obvilix.Console.SDK.LdapGroups;
using System.Dynamic;

namespace Obvilix.Console.MMC
{
    public class LoadinManagerClient : Obvilix.Common.Loadins.LoadinManagerClient
    {
        private CoreServiceClient CoreClient
        { get; set; }

        /// <summary>
        /// Re-exposes the inherited Contract to code in this assembly, reading it again on every
        /// access.
        /// </summary>
        internal Obvilix.Common.Services.ILoadinManagerContract AccessContract
        { get { return Contract; } }

        /// <summary>
        /// The core client goes to the base constructor along with a tracing tag, and is also kept
        /// in CoreClient.
        /// </summary>
        internal LoadinManagerClient(CoreServiceClient coreClient)
            : base(coreClient, new Tracing("CoreServiceClient", "LoadinManagerClient"))
        {
            CoreClient = coreClient;
        }
    }

    public delegate void LdapManagerEventHandler(Obvilix.Console.SDK.LdapGroups.ELdapGroupsEvents eventType,
                                       Obvilix.Console.Common.LdapGroupId group,
                                       Obvilix.Common.Services.LdapConnectionResult result);
    public delegate void TaskHistoryExpiryChangeHandler();
}
