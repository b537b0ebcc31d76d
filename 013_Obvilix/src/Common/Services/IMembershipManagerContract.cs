using System;
using System.ServiceModel;
using Obvilix.Common.ServiceInfrastructure;

namespace Obvilix.Common.Services
{
    /// <summary>
    /// The server's console users ("MembershipManager.svc"). A user name is matched ignoring
    /// case. The server tells of changed users through <see cref="IMembershipManagerCallbackContract"/>.
    /// </summary>
    [ServiceContract(Namespace = "Obvilix.Services.Security", SessionMode = SessionMode.Required,
                     CallbackContract = typeof(IMembershipManagerCallbackContract))]
    public interface IMembershipManagerContract
    {
        /// <summary>
        /// The name of the user whose credentials the call carries.
        /// </summary>
        [OperationContract]
        string GetLoggedInServiceUserName();

        [OperationContract]
        string[] GetAllUsers();

        /// <summary>
        /// The user, or null when there is none of that name.
        /// </summary>
        [OperationContract]
        UserInfo GetUserInfo(string userName);

        [OperationContract]
        bool UserExists(string userName);

        /// <summary>
        /// False when the user exists already or the password is refused.
        /// </summary>
        [OperationContract]
        bool CreateUser(string userName, string password, string email, string passwordQuestion, string passwordAnswer, bool isApproved);

        [OperationContract]
        void UpdateUser(string userName, string email, bool isApproved, bool isLockedOut);

        [OperationContract]
        bool DeleteUser(string userName, bool deleteAllRelatedData);

        /// <summary>
        /// Whether the user exists and is approved.
        /// </summary>
        [OperationContract]
        bool IsActive(string userName);

        [OperationContract]
        bool SetActive(string userName, bool active);

        /// <summary>
        /// False when oldPassword is not the user's password.
        /// </summary>
        [OperationContract]
        bool ChangePassword(string userName, string oldPassword, string newPassword);
    }
}
