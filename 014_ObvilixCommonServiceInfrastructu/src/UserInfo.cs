using System;
using System.Runtime.Serialization;

namespace Obvilix.Common.ServiceInfrastructure
{
    /// <summary>
    /// A console user of the Core Server. IsApproved is the user's active state; a locked-out
    /// user cannot log in until unlocked. When users are imported from a file, PasswordQuestion
    /// carries the password read from it.
    /// </summary>
    [DataContract(Namespace = "Obvilix.Services.Security")]
    public class UserInfo
    {
        public UserInfo(string name, string email, string passwordQuestion, bool isApproved, bool isLockedOut)
        {
            Name = name;
            Email = email;
            PasswordQuestion = passwordQuestion;
            IsApproved = isApproved;
            IsLockedOut = isLockedOut;
        }

        [DataMember]
        public string Name { get; private set; }

        [DataMember]
        public string Email { get; private set; }

        [DataMember]
        public string PasswordQuestion { get; private set; }

        [DataMember]
        public bool IsApproved { get; private set; }

        [DataMember]
        public bool IsLockedOut { get; private set; }
    }
}
