using System;
using System.Runtime.Serialization;

namespace Obvilix.Console.Common
{
    /// <summary>
    /// The base of the ids that stand for one unique object, such as a lock. Two ids compare as
    /// references here; each kind of id compares its own values.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "Obvilix.Console.Common")]
    public abstract class UniqueId
    {
    }
}
