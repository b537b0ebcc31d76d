/*
 * Callback contract for the LDAP groups manager service, reporting the connection result after
 * adding, updating, deleting or refreshing an LDAP group. The operations are not one-way, so each
 * call waits for the client, and ILockableCallback adds the KeepAlive ping.
 */
using Obvilix.Console.Common;
using System.ServiceModel;
using Obvilix.Console.SDK;

namespace Obvilix.Common.Services
{
    [ServiceContract( Name = "CallbackContract", Namespace = "Obvilix.Services.LdapGroupsManager" )]
    public interface ILdapGroupsManagerCallback : Obvilix.Common.Services.ILockableCallback
    {
        [OperationContract(Name = "GroupAdded")]
        void GroupAdded( LdapGroupId group, LdapConnectionResult result );

        [OperationContract(Name = "GroupUpdated")]
        void GroupUpdated( LdapGroupId group, LdapConnectionResult result );

        [OperationContract(Name = "GroupDeleted")]
        void GroupDeleted( LdapGroupId group, LdapConnectionResult result );

        [OperationContract(Name = "RefreshCompleted")]
        void RefreshCompleted( LdapGroupId group, LdapConnectionResult result );
    }
}
