using System;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// Why a connection to a Core Server ended: the error that broke it, or none when it was
    /// closed.
    /// </summary>
    public class ConnectionEventArgs : EventArgs
    {
        public ConnectionEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; private set; }
    }

    public delegate void ConnectionChangedDelegate(object sender, ConnectionEventArgs args);
}
