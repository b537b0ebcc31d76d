using System;
using System.Data;
using System.Runtime.Serialization;

namespace Obvilix.Console.SDK.Datastore
{
    /// <summary>
    /// A status table as the data store service sends it; <see cref="StatusDataResult"/> reads it.
    /// </summary>
    [DataContract(Namespace = "Obvilix.Console.SDK.Datastore")]
    public class WcfStatusDataResult
    {
        [DataMember(Name = "Data")]
        private DataTable m_data;

        public WcfStatusDataResult(DataTable data)
        {
            m_data = data;
        }

        public DataTable Data
        {
            get { return m_data; }
        }
    }
}
