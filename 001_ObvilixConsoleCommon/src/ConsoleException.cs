using System;
using System.Runtime.Serialization;

namespace Obvilix.Console.Common
{
    /// <summary>
    /// An error of the console's or the server's own logic.
    /// </summary>
    [Serializable]
    public class ConsoleException : Exception
    {
        public ConsoleException(string message)
            : base(message)
        {
        }

        protected ConsoleException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
