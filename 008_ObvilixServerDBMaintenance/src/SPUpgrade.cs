/*
 * Rebuilds the CLR stored procedures and functions of one SQL Server database from an assembly
 * file on disk, using SMO for server access and T-SQL scripts for the changes.
 * InstallStoredProcAssembly drives the sequence: it finds the registered assembly, drops every
 * object bound to it, drops and re-creates the assembly from the file's bytes, then scans the file
 * by reflection to emit CREATE PROCEDURE and CREATE FUNCTION statements. The script builders
 * return text that uses GO batch separators and is run through the server's ConnectionContext.
 * Every failure is written to the class tracer and rethrown unchanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Reflection;

using Microsoft.SqlServer.Management.Smo;
using Microsoft.SqlServer.Management.Common;

using Obvilix.Console.Common;
using Obvilix.Server.Common;

namespace Obvilix.Server.DBMaintenance
{
    using Server = Microsoft.SqlServer.Management.Smo.Server;
    /// <summary>
    /// Helper functions for database upgrade to modify stored procedures.
    /// </summary>
    public class SPUpgrade
    {
        /// <summary>
        /// Upgrades the database stored procedures, needs to be called only once.
        /// </summary>
        /// <param name="srv"></param>
        public void UpgradeSP(Server srv)
        {
            // Targets the database named ObvilixCore with the assembly at the configured path; the
            // assembly must already be registered there, or InstallStoredProcAssembly throws
            // before changing anything.
            InstallStoredProcAssembly(srv, "ObvilixCore", ServerConstants.StoredProceduresFilepath);
        }

        /// <summary>
        /// Deploy stored procedures from a selected assembly to a selected database on an instance
        /// </summary>
        /// <param name="instanceName">An instance name</param>
        /// <param name="databaseName">A database name</param>
        /// <param name="newAssemblyFullPathName">Full path of an assembly</param>
        protected void DeployStoredProcedures(Server instanceName, string databaseName,
                                              string newAssemblyFullPathName)
        {
            ArrayList existingProceduresOnServer = new ArrayList();
            try
            {
                // The file name without extension is used both as the class name to scan and as
                // the SQL assembly name, so the file, the main class and the registered assembly
                // must share one name.
                string newAssemblyName = Path.GetFileNameWithoutExtension(newAssemblyFullPathName);
                // Loading the file into this process lets reflection see the public method
                // signatures that become the SQL declarations.
                Assembly storedAssembly = Assembly.LoadFrom(newAssemblyFullPathName);
                StringBuilder deployString = new StringBuilder(200000);
                // Every script starts with USE so that it runs against the target database
                // whatever the connection's current database is; the bracketed name is escaped so
                // that a closing bracket in it cannot end the identifier.
                deployString.AppendFormat("USE [{0}]\nGO\n", EscapeIdentifier(databaseName));

                Type[] types = storedAssembly.GetExportedTypes();
                foreach (Type type in types)
                {
                    //get stored procedures
                    if (type.Name == newAssemblyName || type.Name.Equals("UserDefinedFunctions"))
                    {
                        // Without FlattenHierarchy, static methods of base classes are not
                        // returned, so only public static methods declared on the class are
                        // deployed.
                        MethodInfo[] methods = type.GetMethods(BindingFlags.Public | BindingFlags.Static);

                        foreach (MethodInfo info in methods)
                        {
                            // The SQL object name is the .NET method name.
                            // GetStoredProceduresFromServerAssembly depends on this, because it
                            // reads method names back and uses them as object names when dropping.
                            string procName = info.Name;
                            existingProceduresOnServer.Add(procName);

                            ArrayList arrayListParameters = new ArrayList();

                            foreach (ParameterInfo pInfo in info.GetParameters())
                            {
                                Parameter prm = new Parameter();
                                prm.prmName = pInfo.Name;
                                prm.prmType = GetSqlServerParameterTypeFromNETParameterType(pInfo.ParameterType);
                                // Out and ref parameters become OUTPUT. For example, out SqlInt32
                                // total has the by-ref type SqlInt32&, which maps to [int] and
                                // then becomes [int] OUTPUT.
                                if (pInfo.Attributes == ParameterAttributes.Out ||
                                    pInfo.ParameterType.IsByRef)
                                {
                                    prm.prmType += " OUTPUT";
                                }
                                arrayListParameters.Add(prm);
                            }

                            deployString.Append(GetStoredProceduresDeployString(
                                newAssemblyName, procName, arrayListParameters, type.Name));
                        }
                    }
                }

                if (deployString.Length > 0)
                {
                    // All CREATE statements go to the server as one text, so the first unknown
                    // parameter type throws before anything is sent.
                    instanceName.ConnectionContext.ExecuteNonQuery(deployString.ToString());
                }
            }
            catch (ArgumentNullException e)
            {
                this.m_TracerSPUpgrade.Error("The assembly name is missing.", e);
                // Each handler uses a bare throw so the caller still gets the original exception
                // and stack. The narrower argument exceptions are caught before ArgumentException
                // because they derive from it.
                throw;
            }
            catch (FileNotFoundException e)
            {
                this.m_TracerSPUpgrade.Error(
                    "The assembly file is not found, or the module you are trying to load does not specify a filename extension.",
                    e);
                throw;
            }
            catch (FileLoadException e)
            {
                this.m_TracerSPUpgrade.Error("A file that was found could not be loaded.", e);
                throw;
            }
            catch (BadImageFormatException e)
            {
                this.m_TracerSPUpgrade.Error(
                    "The assembly image is not compatible with the version of CLR.", e);
                throw;
            }
            catch (ArgumentException e)
            {
                this.m_TracerSPUpgrade.Error("The assembly file parameter is the empty string. ", e);
                throw;
            }
            catch (PathTooLongException e)
            {
                this.m_TracerSPUpgrade.Error("The assembly name is longer than MAX_PATH characters.", e);
                throw;
            }
            catch (Exception e)
            {
                this.m_TracerSPUpgrade.Error("Stored procedures deploymnet failed.", e);
                throw;
            }
        }

        /// <summary>
        /// Creates string to delete the procedures
        /// </summary>
        /// <param name="databaseName">The database name to connect</param>
        /// <param name="proceduresToDelete">Array of the names of the procedures to delete</param>
        /// <returns></returns>
        protected string GetStringDeleteProceduresFromDatabase(string databaseName,
                                                               ArrayList proceduresToDelete)
        {
            // Produces a USE line followed by one guarded DROP per name. With no names, the result
            // is only the USE batch.
            StringBuilder deleteString = new StringBuilder(1024);
            deleteString.AppendFormat("USE [{0}]\nGO\n", EscapeIdentifier(databaseName));
            foreach (string procedureName in proceduresToDelete)
            {
                // The sys.objects check limits the drop to existing SQL or CLR procedures (P, PC),
                // so a name that belongs to a function is skipped here rather than raising an
                // error.
                deleteString.AppendFormat(
                    "IF  EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[{0}]') AND type in (N'P', N'PC')) DROP PROCEDURE [dbo].[{0}]\nGO\n",
                    procedureName);
            }
            return deleteString.ToString();
        }

        /// <summary>
        /// Creates string to delete the functions
        /// </summary>
        /// <param name="databaseName">The database name to connect</param>
        /// <param name="functionsToDelete">Array of the names of the functions to delete</param>
        /// <returns></returns>
        protected string GetStringDeleteFunctionsFromDatabase(string databaseName,
                                                              ArrayList functionsToDelete)
        {
            StringBuilder deleteString = new StringBuilder(1024);
            deleteString.AppendFormat("USE [{0}]\nGO\n", EscapeIdentifier(databaseName));
            foreach (string functionName in functionsToDelete)
            {
                // FS limits this to CLR scalar functions. Because the procedure script is also
                // guarded, one list of names can be passed to both builders and each name is
                // dropped by whichever statement matches its type.
                deleteString.AppendFormat(
                    "IF  EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[{0}]') AND type in (N'FS')) DROP FUNCTION [dbo].[{0}]\nGO\n",
                    functionName);
            }
            return deleteString.ToString();
        }

        /// <summary>
        /// Gets SQL Server parameter type based on NET type
        /// </summary>
        /// <param name="netPrm">NET parameter</param>
        /// <returns></returns>
        protected string GetSqlServerParameterTypeFromNETParameterType(Type netPrm)
        {
            // Type.Name of a by-ref parameter ends in '&', so trimming it lets ref and out
            // parameters share the mapping of their element type.
            string netType = netPrm.Name.ToString().TrimEnd('&');
            switch (netType)
            {
                // Both SqlTypes and plain CLR integer names are matched. Any type not listed, for
                // example Guid, falls to default and stops the whole deployment.
                case "SqlBinary":
                    return "[varbinary](8000)";
                case "SqlByte":
                    return "[tinyint]";
                case "byte":
                    return "[varbinary](1)";
                case "SqlChars":
                    return "[nvarchar](max)";
                case "SqlString":
                    return "[nvarchar](4000)";
                case "SqlBoolean":
                    return "[bit]";
                case "SqlInt16":
                case "Int16":
                    return "[smallint]";
                case "SqlInt32":
                case "Int32":
                    return "[int]";
                case "SqlInt64":
                case "Int64":
                    return "[bigint]";
                case "SqlDecimal":
                    return "[decimal]";
                case "SqlSingle":
                    return "[real]";
                case "SqlDouble":
                    return "[float]";
                case "SqlDateTime":
                    return "[datetime]";
                case "SqlXml":
                    return "[xml]";
                default:
                    this.m_TracerSPUpgrade.Error("The unknown data type in stored procedure.");
                    // The exception leaves DeployStoredProcedures before any script is executed.
                    throw new InvalidArgumentException("The unknown data type in stored procedure.");
            }
        }

        /// <summary>
        /// Forms the string to deploy a stored procedure
        /// </summary>
        /// <param name="newAssemblyName">A new assembly name</param>
        /// <param name="procName">A procedure name</param>
        /// <param name="prmList">A list of parameters</param>
        /// <param name="className">A stored procedure class name</param>
        /// <returns></returns>
        protected StringBuilder GetStoredProceduresDeployString(string newAssemblyName, string procName,
                                                                ArrayList prmList, string className)
        {
            StringBuilder spCreateString = new StringBuilder(512);
            // This value fills the assembly part of EXTERNAL NAME, so it has to match the name
            // used in CREATE ASSEMBLY.
            string dbName = Path.GetFileNameWithoutExtension(newAssemblyName);

            try
            {
                StringBuilder prmListWords = new StringBuilder();

                // Every parameter is written as "@name type," and the trailing comma is removed
                // below. Parameters keep their reflection order, which SQL binds by position.
                foreach (Parameter prm in prmList)
                {
                    prmListWords.Append("@");
                    prmListWords.Append(prm.prmName);
                    prmListWords.Append(" ");
                    prmListWords.Append(prm.prmType);
                    prmListWords.Append(",");
                }

                // Functions always get parentheses even with no parameters and are declared
                // RETURNS INT whatever the .NET return type is. For example, Add(SqlInt32 a,
                // SqlInt32 b) becomes CREATE FUNCTION [dbo].[Add] (@a [int],@b [int]) RETURNS INT
                // AS EXTERNAL NAME [ObvilixCore].[UserDefinedFunctions].[Add].
                if (className.Equals("UserDefinedFunctions"))
                {
                    // The length check avoids removing a character from an empty builder, which
                    // would throw ArgumentOutOfRangeException.
                    if (prmListWords.Length > 0)
                    {
                        prmListWords.Remove(prmListWords.Length - 1, 1);
                    }
                    string prms = prmListWords.ToString();
                    spCreateString.AppendFormat(
                        "CREATE FUNCTION [dbo].[{0}] ({1}) RETURNS INT AS EXTERNAL NAME [{2}].[{3}].[{0}]\nGO\n",
                        procName,
                        prms,
                        dbName,
                        className);
                }
                else
                {
                    // Procedures use a separate format when there are no parameters, because the
                    // parameter list is written without parentheses and an empty one must leave no
                    // stray comma.
                    if (prmList.Count > 0)
                    {
                        prmListWords.Remove(prmListWords.Length - 1, 1);
                        string prms = prmListWords.ToString();

                        // For example, Get(SqlInt32 id, out SqlString name) in class ObvilixCore
                        // gives CREATE PROCEDURE [dbo].[Get] @id [int],@name [nvarchar](4000)
                        // OUTPUT WITH EXECUTE AS CALLER AS EXTERNAL NAME
                        // [ObvilixCore].[ObvilixCore].[Get].
                        spCreateString.AppendFormat(
                            "CREATE PROCEDURE [dbo].[{0}] {1} WITH EXECUTE AS CALLER AS EXTERNAL NAME [{2}].[{3}].[{0}]\nGO\n",
                            procName,
                            prms,
                            dbName,
                            className);
                    }
                    else
                    {
                        spCreateString.AppendFormat(
                            "CREATE PROCEDURE [dbo].[{0}] WITH EXECUTE AS CALLER AS EXTERNAL NAME [{1}].[{2}].[{0}]\nGO\n",
                            procName,
                            dbName,
                            className);
                    }
                    // Only procedures get the AutoDeployed extended property, which marks them as
                    // created by this deployment. Functions are not marked.
                    spCreateString.AppendFormat(
                        "EXEC sys.sp_addextendedproperty @name=N'AutoDeployed', @value=N'yes', @level0type=N'SCHEMA', @level0name=N'dbo', @level1type=N'PROCEDURE', @level1name=N'{0}'\nGO\n",
                        procName);
                }
            }
            catch (ArgumentNullException e)
            {
                this.m_TracerSPUpgrade.Error("The argument for a store procedure is missing.", e);
                throw;
            }
            catch (ArgumentOutOfRangeException e)
            {
                this.m_TracerSPUpgrade.Error("The argument for a store procedure is out of range.", e);
                throw;
            }
            catch (ArgumentException e)
            {
                this.m_TracerSPUpgrade.Error("Wrong argument for a store procedure.", e);
                throw;
            }
            catch (FormatException e)
            {
                this.m_TracerSPUpgrade.Error("Wrong string format for deploy string.", e);
                throw;
            }

            return spCreateString;
        }

        /// <summary>
        /// Installs all the stored procedures
        /// </summary>
        /// <param name="instanceName">An instance name</param>
        /// <param name="dbName">The name of a database</param>
        /// <param name="storedProcDllFullFilePathName">An assembly file path</param>
        protected void InstallStoredProcAssembly(Server instanceName, string dbName,
                                                 string storedProcDllFullFilePathName)
        {
            // The registered SQL assembly is matched by the file name without its extension,
            // compared exactly with the == operator.
            string assemblyName = Path.GetFileNameWithoutExtension(storedProcDllFullFilePathName);
            // get the assembly ID.
            int assemblyId = -1;
            // A missing database returns null here. It then leaves assemblyId at -1 and ends in
            // the DllNotFoundException below, so dbToConnet is non-null past that check.
            Database dbToConnet = instanceName.Databases[dbName];

            if (dbToConnet != null)
            {
                SqlAssemblyCollection sacl = dbToConnet.Assemblies;
                foreach (SqlAssembly sa in sacl)
                {
                    string name = sa.Name;
                    if (name == assemblyName)
                    {
                        // The numeric ID is needed because sys.assembly_modules links modules to
                        // assemblies by assembly_id, not by name.
                        assemblyId = sa.ID;
                        break;
                    }
                }
            }

            if (assemblyId == -1)
            {
                // Throwing before any drop means that a missing assembly leaves the database
                // unchanged.
                throw new DllNotFoundException(string.Format("Cannot find assembly {0} in the database.",
                                                             assemblyName));
            }

            // get the sql server object names (sps) corresponding to the assembly
            ArrayList existingProceduresInServer =
                GetStoredProceduresFromServerAssembly(instanceName, dbName, assemblyId);

            // delete all the procs from the assembly
            string deleteProcedures = GetStringDeleteProceduresFromDatabase(dbToConnet.Name, existingProceduresInServer);

            // delete all the functions from the assembly
            string deleteFunctions = GetStringDeleteFunctionsFromDatabase(dbToConnet.Name, existingProceduresInServer);

            // Both scripts run before DeleteAssembly because SQL Server refuses to drop an
            // assembly while procedures or functions still reference it. Each script carries its
            // own USE, so joining them is valid.
            instanceName.ConnectionContext.ExecuteNonQuery(deleteProcedures + deleteFunctions);

            // delete asembly from db
            DeleteAssembly(instanceName, dbToConnet.Name, assemblyName);

            // create an assembly in SQL Server
            CreateAssembly(instanceName, dbToConnet.Name, assemblyName, storedProcDllFullFilePathName);

            // deploy sp's
            DeployStoredProcedures(instanceName, dbToConnet.Name, storedProcDllFullFilePathName);
        }

        /// <summary>
        /// Gets an array of stored procedures present in the database
        /// </summary>
        /// <param name="instanceName">An instance name</param>
        /// <param name="databaseName">A database name</param>
        /// <param name="assemblyId">An assembly Id</param>
        /// <returns>An array of stored procedures on the database server</returns>
        protected ArrayList GetStoredProceduresFromServerAssembly(Server instanceName,
                                                                  string databaseName, int assemblyId)
        {
            // The query goes through the SMO database object, so it runs in that database's
            // context, where sys.assembly_modules lists only that database's modules.
            Database dbToConnect = instanceName.Databases[databaseName];
            ArrayList arrayStoredProceduresOnServer = new ArrayList();
            if (dbToConnect != null)
            {
                // The ID is an int, so building the query text by concatenation cannot insert
                // anything but digits. A missing database returns an empty list, and the drop
                // scripts then contain only USE.
                DataSet assemblyStoredProcedures =
                    dbToConnect.ExecuteWithResults(
                        "SELECT assembly_method FROM sys.assembly_modules WHERE assembly_id=" +
                        assemblyId.ToString() + ";");

                DataTable dtAssemblyStoredProcedures = assemblyStoredProcedures.Tables[0];
                foreach (DataRow dr in dtAssemblyStoredProcedures.Rows)
                {
                    // assembly_method holds the .NET method name, which matches the SQL object
                    // name only because deployment names each object after its method.
                    arrayStoredProceduresOnServer.Add(dr["assembly_method"]);
                }
            }

            return arrayStoredProceduresOnServer;
        }

        /// <summary>
        /// This function tries to delete an assembly
        /// </summary>
        /// <param name="instanceName">An instance name</param>
        /// <param name="databaseName">A database name</param>
        /// <param name="assemblyName">An assembly name</param>
        protected void DeleteAssembly(Server instanceName, string databaseName, string assemblyName)
        {
            Database dbToConnect = instanceName.Databases[databaseName];

            // Unlike the other methods here, a missing database is an error at this point, since
            // the drop has nothing to act on.
            if (dbToConnect == null)
            {
                this.m_TracerSPUpgrade.Error("The assembly can't be removed as the database '" + databaseName +
                                             "' does not exist on the server.");
                throw new Exception("Cannot find the database on the server.");
            }
            // The assembly is looked up by name in the SMO collection and dropped directly,
            // without a T-SQL script.
            dbToConnect.Assemblies[assemblyName].Drop();
        }

        /// <summary>
        /// Creates assembly in the destination server
        /// </summary>
        /// <param name="instanceName">An instance name</param>
        /// <param name="assemblyName">An assembly name</param>
        /// <param name="dbname">A database name</param>
        /// <param name="storedProcDllFullPathName">An assembly file path</param>
        protected void CreateAssembly(Server instanceName, string dbname, string assemblyName,
                                      string storedProcDllFullPathName)
        {
            this.m_TracerSPUpgrade.Trace("Creating assembly in SQL Server during upgrade.");

            try
            {
                // The DLL is embedded as a varbinary literal so that the SQL Server process never
                // has to read the file path itself.
                StringBuilder builder = new StringBuilder();
                builder.Append("0x");

                using (
                    FileStream stream = new FileStream(storedProcDllFullPathName, FileMode.Open, FileAccess.Read,
                                                       FileShare.Read))
                {
                    // Each byte becomes two uppercase hex digits. For example, the bytes 4D 5A
                    // give 0x4D5A, so the literal is about twice the file size plus two
                    // characters.
                    int num = stream.ReadByte();
                    while (num > -1)
                    {
                        builder.Append(num.ToString("X2", CultureInfo.InvariantCulture));
                        num = stream.ReadByte();
                    }
                }
                // Placeholder {2} is the database and {0} the assembly, both escaped. The hex
                // literal needs no escaping. The Safe permission set is what the assembly is
                // created with.
                string sql =
                    string.Format(
                        " USE [{2}];\nGO\n CREATE ASSEMBLY [{0}] FROM {1} WITH permission_set = Safe;\nGO\n",
                        EscapeIdentifier(assemblyName),
                        builder,
                        EscapeIdentifier(dbname));
                // CREATE ASSEMBLY also checks the bytes; a file SQL Server rejects surfaces as a
                // SqlException in the handler below.
                instanceName.ConnectionContext.ExecuteNonQuery(sql);
            }
            catch (FileNotFoundException e)
            {
                // FileNotFoundException derives from IOException, so it has to be caught first to
                // get its own message.
                this.m_TracerSPUpgrade.Error("Cannot find stored procedures dll on disk.", e);
                throw;
            }
            catch (IOException e)
            {
                this.m_TracerSPUpgrade.Error("Cannot load stored procedures dll from disk.", e);
                throw;
            }
            catch (SqlException e)
            {
                this.m_TracerSPUpgrade.Error("Cannot create assembly.", e);
                throw;
            }
            catch (Exception e)
            {
                this.m_TracerSPUpgrade.Error("Cannot create assembly.", e);
                throw;
            }
        }

        /// <summary>
        /// Escapes a name for use inside a bracketed SQL identifier
        /// </summary>
        /// <param name="name">The name to escape</param>
        /// <returns></returns>
        private static string EscapeIdentifier(string name)
        {
            // Doubling each closing bracket keeps the name inside [ ... ]. For example, a]b
            // becomes a]]b and is written as [a]]b]. Null passes through, and AppendFormat prints
            // it as empty text.
            return name == null ? null : name.Replace("]", "]]");
        }

        /// <summary>
        /// One tracer per instance is shared by all methods; the two strings are passed to the
        /// Tracing constructor as given.
        /// </summary>
        private Tracing m_TracerSPUpgrade = new Tracing("DBMaintenance", "SPUpgrade");

        #region Nested types

        /// <summary>
        /// Represents a single parameter
        /// </summary>
        private class Parameter
        {
            /// <summary>
            /// Parameter name without the leading @, which the deploy string adds.
            /// </summary>
            public string prmName;
            /// <summary>
            /// Bracketed SQL type from the type mapping, possibly followed by " OUTPUT" for out and
            /// ref parameters.
            /// </summary>
            public string prmType;
        }

        #endregion
    }
}
