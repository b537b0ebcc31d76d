namespace Obvilix.Console.DataStore
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using Obvilix.Common.Services;
    using Obvilix.Console.Common;
    using Microsoft.SqlServer.Management.Smo;
    using System.Xml;
    using System.IO;

    using System.Xml.Schema;
    
    /// <summary>
    /// This class reads the database schema definition from the XML and creates the database object with all tables
    /// </summary>
    class DBXmlParser
    {
        /// <summary>
        /// Database object
        /// </summary>
        private Database m_database;
        
        /// <summary>
        /// Variable to hold the trace object
        /// </summary>
        private Tracing trace = new Tracing("CoreConsole", "DBDeployment");

        /// <summary>
        /// Holds the Boolean value after the successful validation of the XML file
        /// </summary>
        private bool m_validationIsOK = true;


        public DBXmlParser()
        {
        }

        /// <summary>
        /// Create new instance of database if this is a new install, else open the existing database
        /// </summary>
        /// <param name="dbManager">The dbManager used to open/create the database</param>
        /// <param name="xmlFileName">Database schema in XML format</param>
        /// <param name="specificTablesToCreate">Specific tables in the database to create</param>
        /// <param name="dbOriginalStatus">The status of database prior to parsing the XML file with schema definition. If new installation then status == EDatabaseStatus.DatabaseNotFound, else database Exists</param>
        /// <returns>null if there is any problem with database operations like Open or Create</returns>
        public Database CreateDatabaseTablesFromXml(DatabaseManager dbManager, string xmlFileName, List<string> specificTablesToCreate, out EDatabaseStatus dbOriginalStatus)
        {
            return CreateDatabaseFromXml(dbManager, xmlFileName, specificTablesToCreate, out dbOriginalStatus);
        }

        /// <summary>
        /// Create new instance of database if this is a new install, else open the existing database
        /// </summary>
        /// <param name="dbManager">The dbManager used to open/create the database</param>
        /// <param name="xmlFileName">Database schema in XML format</param>
        /// <param name="dbOriginalStatus">The status of database prior to parsing the XML file with schema definition. If new installation then status == EDatabaseStatus.DatabaseNotFound, else database Exists</param> 
        /// <returns>null if there is any problem with database operations like Open or Create</returns>
        public Database CreateDatabaseFromXml(DatabaseManager dbManager, string xmlFileName, out EDatabaseStatus dbOriginalStatus)
        {
            return CreateDatabaseFromXml(dbManager, xmlFileName, null, out dbOriginalStatus);
        }
        
        /// <summary>
        /// Create new instance of database if this is a new install, else open the existing database
        /// </summary>
        /// <param name="dbManager">The dbManager used to open/create the database</param>
        /// <param name="xmlFileName">Database schema in XML format</param>
        /// <param name="specificTablesToCreate">Specific tables in the database to create</param>
        /// <param name="dbOriginalStatus">The status of database prior to parsing the XML file with schema definition. If new installation then status == EDatabaseStatus.DatabaseNotFound, else database Exists</param>
        /// <returns>null if there is any problem with database operations like Open or Create</returns>
         private Database CreateDatabaseFromXml(DatabaseManager dbManager, string xmlFileName, List<string> specificTablesToCreate, out EDatabaseStatus dbOriginalStatus)
        {
            if (!IsDocumentValid(xmlFileName))
            {
                dbOriginalStatus = EDatabaseStatus.DatabaseError;
                return null;
            }
            
            // Collects each table once its closing element has been reached; tables are only
            // created on the server after the whole file has been parsed, so a parse error part
            // way through leaves nothing created.
            ArrayList tblList = new ArrayList(10);
            Table tbl = null;
            Column col = null;
            
            // Default until the database element is read; if the file has no database element,
            // this status is what the caller receives.
            dbOriginalStatus = EDatabaseStatus.DatabaseError;
           
            XmlTextReader reader = new XmlTextReader(xmlFileName);
            reader.WhitespaceHandling = WhitespaceHandling.None;
            // DTDs are refused here, so a schema file that declares one fails at the first read
            // instead of being expanded.
            reader.DtdProcessing = DtdProcessing.Prohibit;
            // Positions the reader on the root element; the loop below then reads the root's
            // children, so the root name only needs its own case for the end tag.
            reader.MoveToContent();
            
            while (reader.Read())
            {
                // The switch is by element name, so start and end tags of the same element both
                // land in one case; each case checks NodeType to tell them apart.
                switch (reader.Name)
                {
                    case "ObvilixDataStore":
                    case "server":
                    case "databases":
                    case "tables":
                    case "columns":
                        // do nothing.
                        break;

                    case "database":
                        if (reader.NodeType != XmlNodeType.EndElement)
                        {
                            m_database = CreateDatabase(dbManager, reader, out dbOriginalStatus);
                            if (m_database == null)
                            {
                                // Clears the collected tables and closes the reader;
                                // dbOriginalStatus keeps whatever CreateDatabase returned.
                                FinishOnError(tblList, reader);
                                trace.Assert(false, "Failure to create a new database.");
                                return null;
                            }
                        }
                        break;
                    case "table":
                        if (reader.NodeType != XmlNodeType.EndElement)
                        {
                            // A new table definition replaces tbl; the previous table is already
                            // in tblList if its end tag was seen.
                            if (!SetTableAttributes(reader, out tbl))
                            {
                                FinishOnError(tblList, reader);
                                return null;
                            }
                        }
                        else if (tbl == null)
                        {
                            reader.Close();
                            trace.Assert(false, "The Table definition in XML file is missing.");
                            return null;
                        }
                        else
                        {
                            // Composite indexes are added only when the table's end tag is
                            // reached, after all its columns exist; the log events index refers to
                            // two of those columns by name.
                            if (!SetCompositeIndexes(tbl, null))
                            {
                                FinishOnError(tblList, reader);
                                return null;
                            }
                            tblList.Add(tbl);
                        }
                        break;

                    case "column":
                        if (reader.NodeType != XmlNodeType.EndElement)
                        {
                            if (tbl == null)
                            {
                                reader.Close();
                                trace.Assert(false, "The column definition can't be made prior to the table definition.");
                                return null;
                            }
                            // Attributes are read before SetColumnDetails moves the reader into
                            // the child elements, because afterwards the reader is no longer on
                            // the column start tag.
                            if (!SetColumnAttributes(tbl, reader, out col))
                            {
                                reader.Close();
                                trace.Assert(false, "There is no column available for importing.");
                                return null;
                            }
                            // Consumes everything up to and including the column's end tag, so the
                            // column end tag is never seen by this loop.
                            if (!SetColumnDetails(reader, tbl, col))
                            {
                                FinishOnError(tblList, reader);
                                trace.Trace("Cannot ad columns. SetColumnDetails finished with an error.");
                                return null;
                            }
                            // Only added after its constraints and identity are set; on failure
                            // the column is dropped with the rest of the parse.
                            tbl.Columns.Add(col);
                            trace.Trace("Added a column to a table. Table name/Column name = " + tbl.Name + "/" + col.Name);
                        }
                        break;
                    // Any element name not listed above ends the parse, so new element types in
                    // the schema file need a case here.
                    default:
                        if (reader.NodeType == XmlNodeType.Comment)
                        {
                            break;
                        }
                        reader.Close();
                        trace.Assert(false, "The element from XML file is not handled.");
                        return null;
                }

                //if database already existed and we are not specifically waiting for only few tables to create,
                // stop here and return the opened database object. 
                // Its tables are not created again.
                if (dbOriginalStatus == EDatabaseStatus.DatabaseExists && specificTablesToCreate == null)
                {
                    reader.Close();
                    trace.Trace("Database is set up");
                    return m_database;
                }
            }

            reader.Close();

            trace.Trace("Reader closed successfully.");


            try
            {
                // Keeps only tables whose name is in the requested list; the comparison is exact
                // and case-sensitive, and names not defined in the file are ignored.
                if (specificTablesToCreate != null)
                {
                    ArrayList tempList = new ArrayList(tblList);
                    tblList.Clear();
                    foreach (Table tblExisting in tempList)
                    {
                        if (specificTablesToCreate.Contains(tblExisting.Name))
                        {
                            tblList.Add(tblExisting);
                        }
                    }
                }

                trace.Trace("Constructed tblList. Number of tables = " + tblList.Count.ToString());

                // An empty list is only asserted and traced; the loop below then creates nothing
                // and the database is still returned.
                trace.Assert((tblList.Count > 0), "In CreateDatabaseFromXml, tblList.Count > 0");

                foreach (Table tblCurrent in tblList)
                {
                    trace.Trace("About trace create the table on the instance of SQL Server : " + tblCurrent.Name);
                    // Tables are created in file order; if one fails, earlier ones stay created on
                    // the server and null is returned.
                    tblCurrent.Create();
                    trace.Trace("The table " + tblCurrent.Name + " created successfully.");
                }
            }
            catch (SmoException smoex)
            {
                String message = "SmoException Message: " + smoex.Message;
                // The inner exception usually carries the server's own error, so it is appended
                // when it has text.
                if (smoex.InnerException != null && smoex.InnerException.Message != null && smoex.InnerException.Message != String.Empty)
                {
                    message += " Inner Exception message: " + smoex.InnerException.Message;
                }

                trace.Assert(false, "Can't create the table(s) on the server. " + message);
                trace.Error("Trace message for DBXmlParser.CreateDatabaseFromXml()-->caught SmoException: " + message, smoex);
                return null;
            }
            catch (Exception ex)
            {
                trace.Error("Failed to create SMO table. " + ex.Message, ex);
                return null;
            }
            
            return m_database;
        }


        /// <summary>
        /// Creates new instance of database if this is a new install, else opens the existing database
        /// </summary>
        /// <param name="dbManager">The dbManager used to open/create the database</param>
        /// <param name="reader">XML file (with database schema) reader</param>
        /// <param name="dbOriginalStatus">The status of database prior to parsing the XML file with schema definition. If new installation then status == EDatabaseStatus.DatabaseNotFound, else database Exists</param>
        /// <returns>Database object (created or opened)</returns>
        protected Database CreateDatabase(DatabaseManager dbManager, XmlTextReader reader, out EDatabaseStatus dbOriginalStatus)
        {
            String strAttr = reader.GetAttribute("name");
            // Only an empty name is rejected here; a missing attribute gives null and is passed on
            // to GetDatabaseStatus.
            if (strAttr == String.Empty)
            {
                reader.Close();
                trace.Assert(false, "The database name is missing.");
                dbOriginalStatus = EDatabaseStatus.DatabaseError;
                return null;
            }
            
            Database db = null;

            dbOriginalStatus = dbManager.GetDatabaseStatus(strAttr);

            switch (dbOriginalStatus)
            {
                case EDatabaseStatus.DatabaseExists:
                // A corrupt database is opened like an existing one, but since its status is not
                // DatabaseExists the caller goes on to create every table in the file.
                case EDatabaseStatus.DatabaseIsCorrupt:
                    db = dbManager.OpenExistingDatabase(strAttr);
                    break;
                case EDatabaseStatus.DatabaseNotFound:
                    db = dbManager.CreateDatabase(strAttr);
                    // change the database growth rate to 100MB.
                    dbManager.SetDatabaseDataFileGrowthRate(db, FileGrowthType.KB, 102400);
                    break;
                case EDatabaseStatus.DatabaseError:
                default:
                    // Null makes the caller trace an assertion and stop.
                    db = null;
                    break;
            }

            return db;
        }

        /// <summary>
        /// Validates the XML schema definition file against its schema
        /// <param name="xmlFileName">File name of the XML schema definition file</param>
        /// <returns>true if the document is valid without any XSD violations</returns>
        /// </summary>
        protected bool IsDocumentValid(string xmlFileName)
        {
            m_validationIsOK = true;
            XmlReaderSettings settings = new XmlReaderSettings();

            settings.ConformanceLevel = ConformanceLevel.Document;
            settings.IgnoreWhitespace = true;
            settings.IgnoreComments = true;
            settings.ValidationType = ValidationType.Schema;
            // Schema locations named inside the document are followed, so the XSD must be
            // reachable from where the file is read.
            settings.ValidationFlags = XmlSchemaValidationFlags.ProcessSchemaLocation;
            settings.ValidationEventHandler += new ValidationEventHandler(this.settings_ValidationEventHandler);
            
            XmlReader reader = XmlReader.Create(xmlFileName,settings);
            // Reads to the end of the document or stops at the first validation event, since the
            // handler clears m_validationIsOK; the flag is reset above so a previous failed run
            // does not leak into this call.
            do{} while(reader.Read() && m_validationIsOK);

            reader.Close();
            
            return m_validationIsOK;

        }

        protected void settings_ValidationEventHandler(object sender, ValidationEventArgs e)
        {
            // Any validation warning or error marks the whole document as invalid.
            m_validationIsOK = false;
            trace.Assert(false, e.Message);
        }

        /// <summary>
        /// Sets the table definition on the deserialized XmlTextReader object post verification.
        /// </summary>
        /// <param name="reader">Deserialized XmlTextReader object</param>
        /// <param name="tbl">Table object to be created. Note: Out param.</param>
        /// <returns>Boolean value for a successful operation</returns>
        protected bool SetTableAttributes(XmlTextReader reader, out Table tbl)
        {
            trace.Trace("In SetTableAttributes.");
            
            tbl = new Table();
            tbl.Parent = m_database;

            // Walks the attributes of the table start tag; any attribute other than name or schema
            // fails the table.
            while (reader.MoveToNextAttribute())
            {
                if (reader.NodeType == XmlNodeType.EndElement)
                {
                    break;
                }

                switch (reader.Name)
                {
                    case "name":
                        if (reader.Value != String.Empty)
                        {
                            tbl.Name = reader.Value;
                        }
                        break;
                    case "schema":
                        if (reader.Value != String.Empty)
                        {
                            tbl.Schema = reader.Value;
                        }
                        break;
                    default:
                        trace.Assert(false, "Unknown attribute for a table.");
                        return false;
                }
            }

            trace.Trace("Table name = " + tbl.Name);
            // Checked after all attributes because name may come in any order, or not at all.
            if (tbl.Name == null || tbl.Name == String.Empty)
            {
                trace.Assert(false, "The table name is missing.");
                return false;
            }
            
            trace.Trace("Schema = tbl.Schema");
            if (tbl.Schema == null || tbl.Schema == String.Empty)
            {
                // A table with no schema attribute goes under the database's default schema.
                tbl.Schema = m_database.DefaultSchema;
            }
            
            return true;
        }

        /// <summary>
        /// Sets the column, it's data type, number precision, maximum length and scale 
        /// on a Table.
        /// </summary>
        /// <param name="table">Table object to place the column in</param>
        /// <param name="reader">Deserialized XmlTextReader object</param>
        /// <param name="col">Column definition</param>
        /// <returns>Boolean value for a successful operation</returns>
        protected bool SetColumnAttributes(Table table, XmlTextReader reader, out Column col)
        {
            trace.Trace("In SetColumnAttributes");

            String colName = null;
            SqlDataType dataType = SqlDataType.None;
            int precisionOrMaxLength = 0, scale = 0;

            String stringDefaultSchema = null;

            if (!reader.HasAttributes)
            {
                trace.Trace("No column attributes available.");
                col = null;
                return false;
            }

            trace.Trace("About to read attributes.");
            while (reader.MoveToNextAttribute())
            {
                if (reader.NodeType == XmlNodeType.EndElement)
                {
                    break;
                }

                switch (reader.Name)
                {
                    case "name":
                        if (reader.Value == String.Empty)
                        {
                            col = null;
                            return false;
                        }
                        colName = reader.Value;
                        break;
                    case "type":
                        if (reader.Value == String.Empty)
                        {
                            col = null;
                            trace.Assert(false, "The column type definition in an XML file is missing.");
                            return false;
                        }
                        // An unknown type name does not fail here; it becomes SqlDataType.None and
                        // reaches the DataType constructor below.
                        dataType = GetSqlDataTypeFromString(reader.Value);
                        break;
                    case "constraints":
                        String constraints = reader.Value;
                        break;
                    case "precisionormaxlength":
                        if (reader.Value != String.Empty)
                        {
                            // One value serves as both precision and maximum length, and both are
                            // set below; the data type decides which one applies, for example 50
                            // for a varchar(50) or 18 for a decimal(18,2).
                            precisionOrMaxLength = XmlConvert.ToInt32(reader.Value);
                        }
                        break;
                    case "scale":
                        if (reader.Value != String.Empty)
                        {
                            // Parsed as a byte, so a scale outside 0 to 255 throws a format or
                            // overflow exception that is not caught in this method.
                            scale = XmlConvert.ToByte(reader.Value);
                        }
                        break;
                    case "defaultschema":
                        if (reader.Value != String.Empty)
                        {
                            stringDefaultSchema = reader.Value;
                        }
                        break;
                    default:
                        trace.Assert(false, "Unknown attribute for the column.");
                        col = null;
                        return false;
                }
            }

            trace.Trace("Finished reading attributes.");

            try
            {
                DataType sqlD8T8 = new DataType(dataType);
                sqlD8T8.NumericPrecision = precisionOrMaxLength;
                sqlD8T8.MaximumLength = precisionOrMaxLength;
                sqlD8T8.NumericScale = scale;

                // colName stays null if the element had no name attribute; that case surfaces here
                // as an exception caught below.
                col = new Column(table, colName, sqlD8T8);

                if (stringDefaultSchema == null)
                {
                    col.DefaultSchema = m_database.DefaultSchema;
                }
                else
                {
                    col.DefaultSchema = stringDefaultSchema;
                }
            }
            catch (FailedOperationException e)
            {
                trace.Error(e.Message, e);
                col = null;
                return false;
            }
            catch (SmoException smoEx)
            {
                trace.Error(smoEx.Message, smoEx);
                col = null;
                return false;
            }
            catch (Exception e)
            {
                trace.Error(e.Message, e);
                col = null;
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// Storing column constraints for the last variable column in a list.
        /// "IdentityClause" property (seed and increment) will be stored here as well
        /// within the Column object.
        /// </summary>
        /// <param name="reader">Deserialized XmlTextReader object</param>
        /// <param name="tbl">Table to place the column in</param>
        /// <param name="col">Column for constraints to be applied to</param>
        /// <returns>Boolean value for a successful operation</returns>
        protected bool SetColumnDetails(XmlTextReader reader, Table tbl, Column col)
        {
            trace.Trace("In SetColumnDetails.");
            
            
            // Reads the children of the current column until its end tag; only constraint and
            // identity elements are allowed in between.
            while (reader.Read())
            {
                switch (reader.Name)
                {
                    case "column":
                        if (reader.NodeType == XmlNodeType.EndElement)
                        {
                            trace.Trace("SetColumnDetails finished OK.");
                            return true;
                        }
                        else
                        {
                            trace.Trace("Error in SetColumnDetails. The opening 'column' element is missing in XML database definition file probably.");
                            return false;
                        }
                    case "constraint":
                        if (reader.NodeType == XmlNodeType.EndElement)
                        {
                            break;
                        }
                        else
                        {
                            // SetColumnConstraint reads up to and including the constraint end
                            // tag, which is why the end tag case above only breaks.
                            bool ok = SetColumnConstraint(reader, tbl, col);
                            if (!ok)
                            {
                                trace.Trace("Error while parsing constraints.");
                                if (tbl != null)
                                {
                                    trace.Trace("Error in a table: " + tbl.Name);
                                }
                                if (col != null)
                                {
                                    trace.Trace("Error in a column: " + col.Name);
                                }
                                return false;
                            }
                        }
                        break;
                    // IDENTITY(your_seed,your_increment).
                    case "identity":
                        if (reader.NodeType == XmlNodeType.EndElement)
                        {
                            break;
                        }
                        long seed = 0;
                        long increment = 0;
                        if (!reader.HasAttributes)
                        {
                            break;
                        }
                        // Attribute values are parsed as Int64; a non-numeric value throws instead
                        // of returning false.
                        while (reader.MoveToNextAttribute())
                        {
                            switch (reader.Name)
                            {
                                case "seed":
                                    seed = reader.ReadContentAsLong();
                                    break;
                                case "increment":
                                    increment = reader.ReadContentAsLong();
                                    break;
                                default:
                                    trace.Error("Unknown column's identity attribute.");
                                    return false;

                            }
                        }

                        // Moves from the attributes back to the element and reads its text, which
                        // must be "true" or another non-empty value; anything other than "true"
                        // turns identity off.
                        String stringBool = reader.ReadString();
                        if (stringBool == String.Empty)
                        {
                            return false;
                        }
                        
                        if (stringBool == "true")
                        {
                            // Zero in either value means the attribute was missing, because both
                            // start at 0.
                            if (seed == 0 || increment == 0)
                            {
                                trace.Assert(false, "Identity attributes are present but not set up in an XML file.");
                                return false;
                            }
                        }

                        if (stringBool == "true")
                        {
                            col.Identity = true;
                            col.IdentitySeed = seed;
                            col.IdentityIncrement = increment;
                        }
                        else
                        {
                            col.Identity = false;
                        }

                        break;
                    default:
                        if (reader.NodeType == XmlNodeType.Comment)
                        {
                            break;
                        }
                        trace.Trace("Non recognized element for column details.");
                        return false;
                }
            }

            trace.Trace("SetColumnDetails didn't parse columns properly. Exited from outside of reader.Read()");

            return false;
        }
        
        /// <summary>
        /// Set column constraints such as index (if PrimaryKey == true -- composite index), 
        /// null/not null, defaults
        /// </summary>
        /// <param name="reader">Deserialized XmlTextReader</param>
        /// <param name="tbl">Table object</param>
        /// <param name="col">Column object</param>
        /// <returns>Boolean value for a successful operation</returns>
        protected bool SetColumnConstraint(XmlTextReader reader, Table tbl, Column col)
        {
            
            trace.Trace("In SetColumnConstraint.");
            
            String indexName = null;
            bool isClustered = false;
            bool isUnique = false;
            bool nullable = true;
            String constraintType = null;

            
            if (reader.Name != "constraint")
            {
                trace.Trace("No constraints available.");
                return false;
            }

            while (reader.Read())
            {
                switch (reader.Name)
                {
                    case "constraint":
                        if (reader.NodeType == XmlNodeType.EndElement)
                        {
                            // The index is only built at the constraint end tag, after every child
                            // has been read, so attribute order and the index text value both
                            // count.
                            if (indexName != null)
                            {
                                Index idx = new Index(tbl, indexName);
                                tbl.Indexes.Add(idx);
                                idx.IndexedColumns.Add(new IndexedColumn(idx, col.Name));
                                idx.IsClustered = isClustered;
                                idx.IsUnique = isUnique;
                                // Any other or missing type leaves the index key type as SMO's
                                // default.
                                if (constraintType == "PRIMARY KEY")
                                {
                                    idx.IndexKeyType = IndexKeyType.DriPrimaryKey;
                                }
                                else if (constraintType == "UNIQUE KEY")
                                {
                                    idx.IndexKeyType = IndexKeyType.DriUniqueKey;
                                }
                                else if (constraintType == "None")
                                {
                                    idx.IndexKeyType = IndexKeyType.None;
                                }
                            }

                            trace.Trace("Finished SetColumnConstraint.");
                            return true;
                        }
                        else
                        {

                            break;
                        }
                    case "index":
                        if (reader.NodeType == XmlNodeType.EndElement)
                        {
                            break;
                        }

                        if (reader.HasAttributes)
                        {
                            while (reader.MoveToNextAttribute())
                            {
                                switch (reader.Name)
                                {
                                    case "name":
                                        indexName = reader.Value;
                                        break;
                                    case "clustered":
                                        // Unlike unique, an empty clustered value is not skipped
                                        // and will throw.
                                        isClustered = reader.ReadContentAsBoolean();
                                        break;
                                    case "unique":
                                        if (reader.Value != String.Empty)
                                        {
                                            isUnique = reader.ReadContentAsBoolean();
                                        }
                                        break;
                                    case "type":
                                        if (reader.Value != String.Empty)
                                        {
                                            constraintType = reader.Value;
                                        }
                                        break;
                                    default:
                                        trace.Error("Unknown column's index attribute.");
                                        return false;
                                }
                            }
                        }

                        // Text such as "True" is lowercased because XmlConvert.ToBoolean accepts
                        // only lowercase "true"/"false" or "1"/"0".
                        String indexBool = reader.ReadString().ToLower();

                        if (indexBool == String.Empty)
                        {
                            trace.Assert(false, "Missing text value for index element.");
                            return false;
                        }

                        bool index = XmlConvert.ToBoolean(indexBool);
                        if (!index)
                        {
                            // A false index value cancels the index even if a name was given.
                            indexName = null;
                        }
                        trace.Trace("Index for a column = " + index.ToString());
                        break;

                    // Default values are accepted but not applied.
                    case "default":
                        if (reader.NodeType == XmlNodeType.EndElement)
                        {
                            break;
                        }
                        else
                        {
                            reader.ReadString();
                            break;
                        }
                    case "nullable":
                        if (reader.NodeType == XmlNodeType.EndElement)
                        {
                            break;
                        }
                        else
                        {
                            String nullableBool = reader.ReadString().ToLower();
                            
                            // Empty text keeps the column's current nullability.
                            if (nullableBool == String.Empty)
                            {
                                break;
                            }

                            nullable = XmlConvert.ToBoolean(nullableBool);
                            col.Nullable = nullable;
                            trace.Trace("col.Nullable = " + col.Nullable.ToString());
                            break;
                        }
                    default:
                        {
                            if (reader.NodeType == XmlNodeType.Comment)
                            {
                                break;
                            }
                            trace.Assert(false, "Unknown element in the column's constraint.");
                            trace.Trace("SetColumnConstraint failed ( reached default).");
                            return false;
                        }
                }
            }

            trace.Trace("SetColumnConstraint failed (didn't reached 'constraint' end element.)");
            return false;
        }
        
        /// <summary> 
        /// This method creates a composite index for the tables that need one.
        /// 
        /// Notes:
        /// indexList is null by default (unless you create a new composite index)
        /// there is a call """if(SetCompositeIndexes(tbl, null) == false)""" in CreateDatabaseFromXml
        /// </summary>
        /// <param name="tbl">Table object</param>
        /// <param name="indexList">List holding all indexes for a table</param>
        /// <returns>Boolean value for a successful operation</returns>
        protected bool SetCompositeIndexes(Table tbl, List<Index> indexList)
        {
            trace.Trace("In SetCompositeIndexes.");
            
            bool myReturnValue = false;
            if (tbl == null)
            {
                trace.Trace("No table available.");
                return false;
            }

            // The log events table gets a fixed composite index on top of its per-column indexes;
            // the index list argument is not used for it.
            if (tbl.Name == "tbl_LogEvents")
            {
                myReturnValue = AddIndexesForLogEvents(tbl);
                return myReturnValue;
            }
            
            if (indexList == null)
            {
                trace.Trace("No indexes to add.");
                return true;
            }
            // A non-null list returns false, which aborts the whole parse.
            return myReturnValue;
        }


        /// <summary>
        /// Adds the composite index for the log events table.
        /// </summary>
        /// <param name="tbl">Table object</param>
        /// <returns>Boolean value for a successful operation</returns>
        private bool AddIndexesForLogEvents(Table tbl)
        {
            Index idxComposite = new Index();
            
            trace.Trace("In AddIndexesForLogEvents");
            
            idxComposite.Name = "IX_ProductIdEventId";           
            tbl.Indexes.Add(idxComposite);
            idxComposite.IndexedColumns.Add(new IndexedColumn(idxComposite, "ProductNumberId"));
            idxComposite.IndexedColumns.Add(new IndexedColumn(idxComposite, "ActionEventId"));
            idxComposite.IsClustered = false;
            idxComposite.IsUnique = false;
            // constraint type used is "None"
            idxComposite.IndexKeyType = IndexKeyType.None;
            
            return true;
        }


        /// <summary>
        /// A service call that in case of data type string returns SQL data type
        /// (SqlDataType method does not have a call for this functionality.
        /// There is a way to re-implement the SqlDataType to allow ToString()
        /// functionality but still we won't get rid of the mismatch Int64 != bigint,
        /// Int32 != int, etc)
        /// </summary>
        /// <param name="sqlDataTypeString">String value of SQL data type</param>
        /// <returns>SQL data type</returns>
        protected SqlDataType GetSqlDataTypeFromString(String sqlDataTypeString)
        {
            try
            {
                SqlDataType myReturnValue;
                // Case-insensitive match against SMO's enum names, so "bigint" and "BigInt" both
                // work; any failure maps to None.
                myReturnValue = (SqlDataType)Enum.Parse(typeof(SqlDataType), sqlDataTypeString, true);
                return myReturnValue;
            }
            catch (ArgumentNullException e)
            {
                trace.Error(e.Message, e);
                return SqlDataType.None;
            }
            catch (ArgumentException e)
            {
                trace.Error(e.Message, e);
                return SqlDataType.None;
            }
            catch (Exception e)
            {
                trace.Error(e.Message, e);
                return SqlDataType.None;
            }
        }


        protected void FinishOnError(ArrayList tblList, XmlTextReader reader)
        {
            tblList.Clear();
            // Only the local reference is cleared; the caller's list has already been emptied by
            // Clear.
            tblList = null;
            reader.Close();
        }
        
    }
}
