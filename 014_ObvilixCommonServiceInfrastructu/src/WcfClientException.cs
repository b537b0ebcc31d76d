using System;

namespace Obvilix.Common.ServiceInfrastructure
{
    /// <summary>
    /// Wraps an inner exception under a fixed message that directs readers to it for details.
    /// </summary>
    public class WcfClientException : System.Exception
    {
        public WcfClientException(Exception innerException) : base("WCF Client detected an exception. See inner exception for more details.", innerException)
        {
        }
    }
}
