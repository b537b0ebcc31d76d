using System;

namespace Obvilix.Common.ServiceInfrastructure
{
    /// <summary>
    /// What happened to a user account, as IMembershipManagerCallbackContract.OnUserUpdated
    /// reports it.
    /// </summary>
    public enum EMembershipEventType
    {
        UserCreated,
        UserUpdated,
        UserDeleted
    }
}
