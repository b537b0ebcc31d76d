using System;
using System.Runtime.Serialization;

namespace Obvilix.Common.ServiceInfrastructure
{
    /// <summary>
    /// Names the user whose roles changed, as IRoleManagerCallbackContract.OnUserRoleUpdated
    /// reports it.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "Obvilix.Services.Security")]
    public class RoleManagerEventArgs
    {
        public RoleManagerEventArgs(string userName)
        {
            UserName = userName;
        }

        [DataMember]
        public string UserName { get; private set; }
    }
}
