/*
 * Callback contract through which the database manager service reports a configuration change and
 * the results of database initialization, security-database initialization and server-name
 * discovery. Every operation is one-way, so the service does not wait for the client to handle it.
 */
using System;
using System.ServiceModel;
using Obvilix.Console.Common;
using System.Collections.Generic;
using Obvilix.Console.SDK;

namespace Obvilix.Common.Services
{
    [ServiceContract(Name="CallbackContract", Namespace="Obvilix.Services.DatabaseManager")]
    public interface IDatabaseManagerContractCallback
    {
        [OperationContract(Name="OnDatabaseConfigurationChanged", IsOneWay=true)]
        void OnDatabaseConfigurationChanged();

        [OperationContract(Name="EndInitializeDatabase", IsOneWay=true)]
        void OnEndInitializeDatabase(InitializeDatabaseResult result);

        [OperationContract(Name="EndInitializeSecurityDatabase", IsOneWay=true)]
        void OnEndInitializeSecurityDatabase(Boolean result);

        [OperationContract(Name="OnEndDiscoverServerNames", IsOneWay=true)]
        void OnEndDiscoverServerNames(List<String> result);
    }
}
