/*
 * Base callback contract whose two-way KeepAlive lets a server check that a client channel still
 * answers.
 */
using System.ServiceModel;

namespace Obvilix.Common.Services
{
    [ServiceContract( Name = "Callback", Namespace = "Obvilix.Services.Lockable" )]
    public interface ILockableCallback
    {
        [OperationContract(Name = "KeepAlive", IsOneWay = false)]
        bool KeepAlive();
    }
}
