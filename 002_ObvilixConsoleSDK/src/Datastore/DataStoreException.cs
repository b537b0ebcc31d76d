using System;
using System.Runtime.Serialization;

namespace Obvilix.Console.SDK.Datastore
{
    /// <summary>
    /// The data store could not be opened, read or written.
    /// </summary>
    [Serializable]
    public class DataStoreException : Exception
    {
        public DataStoreException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected DataStoreException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
