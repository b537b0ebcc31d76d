using System;
using System.ServiceModel;
using Obvilix.Common.ServiceInfrastructure;
using Tracing = Obvilix.Console.Common.Tracing;

namespace Obvilix.Common.Services
{
    /// <summary>
    /// The console's side of the roles of the server's console users ("RoleManager.svc"). A call
    /// that fails is logged and answers as a failure: false or no roles.
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    public class RoleManagerProxy : WcfDuplexClient<IRoleManagerContract>, IRoleManagerCallbackContract
    {
        #region Construction

        public RoleManagerProxy(WcfObjectFactory factory)
            : base(factory, "RoleManager.svc", new Tracing("CoreServiceClient", "RoleManagerProxy"))
        {
        }

        #endregion

        #region Methods

        public string[] GetRolesForUser(string userName)
        {
            return Call(contract => contract.GetRolesForUser(userName), new string[0]);
        }

        public bool IsUserInRole(string userName, string roleName)
        {
            return Call(contract => contract.IsUserInRole(userName, roleName), false);
        }

        public bool RoleExists(string roleName)
        {
            return Call(contract => contract.RoleExists(roleName), false);
        }

        public bool AddUserToRole(string userName, string roleName)
        {
            return Call(contract => { contract.AddUserToRole(userName, roleName); return true; }, false);
        }

        public bool AddUserToRoles(string userName, string[] roleNames)
        {
            return Call(contract => { contract.AddUserToRoles(userName, roleNames); return true; }, false);
        }

        public bool RemoveUserFromRoles(string userName, string[] roleNames)
        {
            return Call(contract => { contract.RemoveUserFromRoles(userName, roleNames); return true; }, false);
        }

        public void OnUserRoleUpdated(RoleManagerEventArgs eventArgs)
        {
            Tracer.Trace("The roles of user " + eventArgs.UserName + " changed.");
        }

        private T Call<T>(Func<IRoleManagerContract, T> call, T failed)
        {
            try
            {
                return call(Contract);
            }
            catch (Exception e)
            {
                HandleError(e);
                return failed;
            }
        }

        #endregion
    }
}
