/*
 * Assembly-internal exception type whose only constructor sets no message or inner exception.
 */
using System;

namespace Obvilix.Common.ServiceInfrastructure
{
    internal class ContractIsNullException : Exception
    {
        public ContractIsNullException()
        {
        }
    }
}
