/*
 * Generic WCF client whose channel factory comes from WcfObjectFactory's one-way, non-secure
 * variant; constructor arguments pass unchanged to the base.
 */
using System;
using System.ServiceModel;
using Tracing = Obvilix.Console.Common.Tracing;

namespace Obvilix.Common.ServiceInfrastructure
{
    public class WcfNonSecureClient<I> : WcfClient<I>
    {
        public WcfNonSecureClient(WcfObjectFactory factory, string name, Tracing tracer)
            : base(factory, name, tracer)
        {
        }

        protected override ChannelFactory<I> CreateObjectFactory(WcfObjectFactory factory, string objectName, InstanceContext context)
        {
            // The context argument is ignored here; the object name alone selects the factory.
            return factory.GetOneWayNonSecureClientFactory<I>(objectName);   
        }
    }
}
