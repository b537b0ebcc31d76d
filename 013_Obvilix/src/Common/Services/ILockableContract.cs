using System.ServiceModel;
using Obvilix.Console.Common;

namespace Obvilix.Common.Services
{
    /// <summary>
    /// A service whose objects (of type T) a client can lock for editing. The lock lasts while the
    /// client's callback answers KeepAlive.
    /// </summary>
    [ServiceContract(Name = "LockableContract", Namespace = "Obvilix.Services.Lockable", CallbackContract = typeof(ILockableCallback))]
    public interface ILockableContract<T>
    {
        /// <summary>
        /// The key of the new lock, or null when some part of t is locked already.
        /// </summary>
        [OperationContract(Name = "Lock")]
        LockId Lock(T t);

        [OperationContract(Name = "IsLocked")]
        bool IsLocked(T t);

        [OperationContract(Name = "Unlock")]
        bool Unlock(LockId key, T t);
    }
}
