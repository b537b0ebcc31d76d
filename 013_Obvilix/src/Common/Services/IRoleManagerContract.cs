using System;
using System.ServiceModel;
using Obvilix.Common.ServiceInfrastructure;

namespace Obvilix.Common.Services
{
    /// <summary>
    /// The roles of the server's console users ("RoleManager.svc"); a role is the Identifier of a
    /// load-in's privilege group. The server tells of changed roles through
    /// <see cref="IRoleManagerCallbackContract"/>.
    /// </summary>
    [ServiceContract(Namespace = "Obvilix.Services.Security", SessionMode = SessionMode.Required,
                     CallbackContract = typeof(IRoleManagerCallbackContract))]
    public interface IRoleManagerContract
    {
        [OperationContract]
        string[] GetRolesForUser(string userName);

        [OperationContract]
        bool IsUserInRole(string userName, string roleName);

        [OperationContract]
        bool RoleExists(string roleName);

        [OperationContract]
        void AddUserToRole(string userName, string roleName);

        [OperationContract]
        void AddUserToRoles(string userName, string[] roleNames);

        [OperationContract]
        void RemoveUserFromRoles(string userName, string[] roleNames);
    }
}
