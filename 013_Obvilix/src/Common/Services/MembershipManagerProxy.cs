using System;
using System.ServiceModel;
using Obvilix.Common.ServiceInfrastructure;
using Tracing = Obvilix.Console.Common.Tracing;

namespace Obvilix.Common.Services
{
    /// <summary>
    /// The console's side of the server's console users ("MembershipManager.svc"). A call that
    /// fails is logged and answers as a failure: false, null, or no users.
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    public class MembershipManagerProxy : WcfDuplexClient<IMembershipManagerContract>, IMembershipManagerCallbackContract
    {
        #region Construction

        public MembershipManagerProxy(WcfObjectFactory factory)
            : base(factory, "MembershipManager.svc", new Tracing("CoreServiceClient", "MembershipManagerProxy"))
        {
        }

        #endregion

        #region Methods

        public string GetLoggedInServiceUserName()
        {
            return Call(contract => contract.GetLoggedInServiceUserName(), null);
        }

        public string[] GetAllUsers()
        {
            return Call(contract => contract.GetAllUsers(), new string[0]);
        }

        public UserInfo GetUserInfo(string userName)
        {
            return Call(contract => contract.GetUserInfo(userName), null);
        }

        public bool UserExists(string userName)
        {
            return Call(contract => contract.UserExists(userName), false);
        }

        public bool CreateUser(string userName, string password, string email, string passwordQuestion, string passwordAnswer, bool isApproved)
        {
            return Call(contract => contract.CreateUser(userName, password, email, passwordQuestion, passwordAnswer, isApproved), false);
        }

        public bool UpdateUser(string userName, string email, bool isApproved, bool isLockedOut)
        {
            return Call(contract => { contract.UpdateUser(userName, email, isApproved, isLockedOut); return true; }, false);
        }

        public bool DeleteUser(string userName, bool deleteAllRelatedData)
        {
            return Call(contract => contract.DeleteUser(userName, deleteAllRelatedData), false);
        }

        public bool IsActive(string userName)
        {
            return Call(contract => contract.IsActive(userName), false);
        }

        public bool SetActive(string userName, bool active)
        {
            return Call(contract => contract.SetActive(userName, active), false);
        }

        public bool ChangePassword(string userName, string oldPassword, string newPassword)
        {
            return Call(contract => contract.ChangePassword(userName, oldPassword, newPassword), false);
        }

        public void OnUserUpdated(string user, EMembershipEventType eventType)
        {
            Tracer.Trace("User " + user + ": " + eventType);
        }

        private T Call<T>(Func<IMembershipManagerContract, T> call, T failed)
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
