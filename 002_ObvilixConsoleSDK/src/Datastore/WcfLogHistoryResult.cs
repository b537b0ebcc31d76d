using System;
using System.Runtime.Serialization;

namespace Obvilix.Console.SDK.Datastore
{
    /// <summary>
    /// A log history as the data store service sends it.
    /// </summary>
    [DataContract(Namespace = "Obvilix.Console.SDK.Datastore")]
    public class WcfLogHistoryResult
    {
        [DataMember(Name = "Result")]
        private DSAHLogHistoryResult m_result;

        public WcfLogHistoryResult(DSAHLogHistoryResult result)
        {
            m_result = result;
        }

        public DSAHLogHistoryResult Result
        {
            get { return m_result; }
        }
    }
}
