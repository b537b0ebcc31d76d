using System;
using System.IO;
using System.Reflection;
using Obvilix.Common.Services;
using Obvilix.Console.DataStore;
using Xunit;

namespace Obvilix.Tests
{
    /// <summary>
    /// S5: DBXmlParser checks a database schema file against the XSD it names before it touches
    /// the database.
    /// </summary>
    public class DBXmlParserTests
    {
        private const string Schema =
            "<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema'>" +
            "<xs:element name='ObvilixDataStore'><xs:complexType><xs:sequence>" +
            "<xs:element name='server'><xs:complexType><xs:sequence>" +
            "<xs:element name='databases'><xs:complexType><xs:sequence>" +
            "<xs:element name='database'><xs:complexType>" +
            "<xs:attribute name='name' type='xs:string' use='required'/>" +
            "</xs:complexType></xs:element>" +
            "</xs:sequence></xs:complexType></xs:element>" +
            "</xs:sequence></xs:complexType></xs:element>" +
            "</xs:sequence></xs:complexType></xs:element>" +
            "</xs:schema>";

        private static string WriteSchemaFile(string database)
        {
            string l_Folder = Path.Combine(Path.GetTempPath(), "obvilix-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(l_Folder);
            File.WriteAllText(Path.Combine(l_Folder, "DataStore.xsd"), Schema);
            string l_File = Path.Combine(l_Folder, "DataStore.xml");
            File.WriteAllText(l_File,
                "<ObvilixDataStore xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xsi:noNamespaceSchemaLocation='DataStore.xsd'>" +
                "<server><databases>" + database + "</databases></server></ObvilixDataStore>");
            return l_File;
        }

        [Fact]
        public void ASchemaFileThatFailsItsXsdIsRejectedBeforeTheDatabaseIsAsked()
        {
            Type l_Type = typeof(DataStoreAccessServerComplete).Assembly.GetType("Obvilix.Console.DataStore.DBXmlParser");
            object l_Parser = Activator.CreateInstance(l_Type, true);
            MethodInfo l_IsValid = l_Type.GetMethod("IsDocumentValid", BindingFlags.Instance | BindingFlags.NonPublic);
            Assert.True((bool)l_IsValid.Invoke(l_Parser, new object[] { WriteSchemaFile("<database name='ObvilixCore'/>") }));

            // A database element without its name fails the XSD. No database manager is given:
            // asking it anything would throw.
            object[] l_Arguments = new object[] { null, WriteSchemaFile("<database/>"), null };
            object l_Database = l_Type.GetMethod("CreateDatabaseFromXml", new Type[] { typeof(DatabaseManager), typeof(string), typeof(EDatabaseStatus).MakeByRefType() })
                .Invoke(l_Parser, l_Arguments);

            Assert.Null(l_Database);
            Assert.Equal(EDatabaseStatus.DatabaseError, l_Arguments[2]);
        }
    }
}
