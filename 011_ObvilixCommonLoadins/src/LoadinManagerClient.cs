using Obvilix.Common.ServiceInfrastructure;

namespace Obvilix.Common.Loadins
{
    public class LoadinManagerClient : WcfClient<Services.ILoadinManagerContract>
    {
        /// <summary>
        /// Protected constructor, so instances come only from derived classes; "LoadinManager.svc"
        /// is the endpoint name handed to the WcfClient base.
        /// </summary>
        protected LoadinManagerClient(WcfObjectFactory factory, Obvilix.Console.Common.Tracing parent)
            : base(factory, "LoadinManager.svc", parent)
        {
        }
        
    	/// <summary>
    	/// Internal wrapper exposing the base Contract to code in this assembly.
    	/// </summary>
    	internal Services.ILoadinManagerContract AccessContract
        {
            get
            {
                return Contract;
            }
        }

        internal void HandleContractError(System.Exception ex)
        {
            HandleError(ex);
        }
    }
}
