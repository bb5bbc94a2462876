/*
 * Keeps SAP function and structure metadata in a local Access .mdb database, reached through the
 * Jet OLE DB provider, and creates the file with ADOX when it does not exist yet. Load opens one
 * OleDbConnection, and every query and insert in the class then runs on it. Close shuts that
 * connection, while Save and the Filename setter shut it and then open it again through Load.
 * Writers insert a function or structure row first and add its parameter or field rows only when
 * that row was new; they then rewrite the stored lengths for the server code page, which must
 * already be stored as the CODEPAGEENCODING setting. Readers turn '*' patterns into LIKE queries
 * capped by MaximumRowCount and rebuild metadata objects, undoing the encodings used on write for
 * table parameters and table structures.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.OleDb;
using System.IO;
using ADOX;
using Microsoft.MetadirectoryServices;
using Microsoft.MetadirectoryServices.ERP;
using System.Security.Permissions;

namespace Microsoft.MetadirectoryServices.ERP
{
    /// <summary>
    /// The class that manages the SAP Metadata cache file.
    /// </summary>
    public sealed class SAPMetadataCacheManager : IDisposable
    {
        #region Constructors

        /// <summary>
        ///  Call this constructor to open a previously initialized instance of the Metadata Cache file
        /// </summary>
        [EnvironmentPermissionAttribute(SecurityAction.LinkDemand, Unrestricted=true)]
        public SAPMetadataCacheManager()
        {
            // No file is opened and no connection exists yet, so Load or the Filename setter must
            // run before any query, search, add or schema check on this instance.
            _cacheFileName = string.Empty;
        }

        /// <summary>
        ///  Call this constructor to open/create a SAP Cache file.
        /// </summary>
        /// <param name="cacheFileName">Name of the SAP Metadata cache file.</param>
        /// <exception cref="System.ArgumentException">
        /// Thrown when the argument is empty or not set.
        /// </exception>
        [EnvironmentPermissionAttribute(SecurityAction.LinkDemand, Unrestricted=true)]
        public SAPMetadataCacheManager(string cacheFileName)
        {
            // An empty or unset name throws here, whereas Load given the same input only returns
            // false.
            if(!ConfigToolUtils.IsStringSet(cacheFileName))
            {
                throw new System.ArgumentException(string.Format("Argument '{0}' is empty or not set","cacheFileName"));
            }

            _cacheFileName = cacheFileName;

            // The extension test ignores case, so "cache.MDB" is kept as it is, "cache" becomes
            // "cache.mdb" and "cache.txt" becomes "cache.txt.mdb". Load runs the same test again,
            // so the name it receives already ends in the extension.
            if(string.Compare(System.IO.Path.GetExtension(_cacheFileName),MDB_EXT, true) != 0)
            {
                _cacheFileName += MDB_EXT;
            }

            // The bool from Load is not checked, so if the open fails the connection stays null
            // and the constructor still returns normally.
            Load(_cacheFileName);
        }

        /// <summary>
        /// Releases all managed resources if has any.
        /// </summary>
        public void Dispose()
        {
            // After this the field no longer holds a connection, but a later Load can still open a
            // new one on the same instance.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases all managed and unmanaged resources.
        /// </summary>
        /// <param name="disposing">True if not called from the destructor</param>
        private void Dispose(bool disposing)
        {
            // The connection is the only resource held, so nothing is done when disposing is
            // false. Setting the field to null lets a later DbClose or Dispose see that there is
            // nothing left to close.
            if (disposing && _dbConnection != null)
            {
                _dbConnection.Dispose();
                _dbConnection = null;
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Loads an open/close an existing SAP Cache file.
        /// </summary>
        /// <returns>True if the file is loaded successfully, otherwise false.</returns>
        [EnvironmentPermissionAttribute(SecurityAction.LinkDemand, Unrestricted=true)]
        public bool Load(string cacheFileName)
        {           
            // An empty name returns before the file name or the connection is touched, so the file
            // loaded before stays current.
            if(!ConfigToolUtils.IsStringSet(cacheFileName))
            {
                return false;
            }

            bool ret = false;

            if(string.Compare(System.IO.Path.GetExtension(cacheFileName),MDB_EXT, true) != 0)
            {
                cacheFileName += MDB_EXT;
            }

            // The name is stored before DBCreate runs because DBCreate and DbGetConnectionString
            // both read _cacheFileName rather than taking a parameter.
            _cacheFileName = cacheFileName;

            // A missing file is created with its full schema before the connection string is
            // built. DBCreate calls Load itself once the empty file exists, and that inner call
            // finds the file, so this branch cannot recurse more than once.
            if(!File.Exists(cacheFileName))
            {
                DBCreate();
            }
            
            string connectionString = DbGetConnectionString();

            try
            {
                // Each successful Load puts a new connection object into the field in place of the
                // previous one.
                _dbConnection = new OleDbConnection(connectionString);

                _dbConnection.Open();

                _cacheFileName = cacheFileName;
                // The encoding setting belongs to this file, so it is read again.
                _sapSrverEncoding = 0;
                ret = true;
            }
            catch(OleDbException e)
            {
                // The field is cleared on failure, so later queries have no connection and Dispose
                // skips it. Only OleDbException is caught; any other exception from opening
                // reaches the caller.
                _dbConnection = null;
                ret = false;
            }

            return ret;
        }

        /// <summary>
        ///  Saves changes to the SAP Cache file.
        /// </summary>
        [EnvironmentPermissionAttribute(SecurityAction.LinkDemand, Unrestricted=true)]
        public void Save()
        {
            // Each insert and update is written when its ExecuteNonQuery runs. Save closes the
            // connection and opens the same file again through Load, which also resets the cached
            // code page.
            DbClose();            
            Load(_cacheFileName);
        }

        [EnvironmentPermissionAttribute(SecurityAction.LinkDemand, Unrestricted=true)]
        public void Close()
        {
            // The connection object is closed but kept in the field; Load replaces it and Dispose
            // still releases it.
            DbClose();
        }

        [EnvironmentPermissionAttribute(SecurityAction.LinkDemand, Unrestricted=true)]
        public void TruncateCacheFile()
        {
            // A file name from the constructor, Load or Filename is required before the tables can
            // be dropped and rebuilt.
            if(!ConfigToolUtils.IsStringSet(_cacheFileName))
            {
                throw new System.ArgumentNullException(_cacheFileName);
            }

            // METAFIELDS and METAPARAMETERS reference METASTRUCTURES and METAFUNCTIONS through
            // foreign keys, so they come first in the list and each parent is dropped after its
            // children.
            string[] tables = {"METAFIELDS","METAPARAMETERS","METASTRUCTURES","METAFUNCTIONS","SAPSETTINGS"};
            foreach(string table in tables)
            {
                string dropTable = string.Format("drop table {0}",table);
                // Drop errors are ignored, so a table that is already missing does not stop the
                // loop or the rebuild.
                DbExecSQL(dropTable, true);
            }
            // Rebuilds the empty tables and writes the schema version again. SAPSETTINGS was
            // dropped too, so stored settings such as CODEPAGEENCODING are gone, while the code
            // page already cached in _sapSrverEncoding stays in use until the next Load resets it.
            DBCreateSchema();
        }

        /// <summary>
        /// Indicates whether SAP cache file contains data 
        /// </summary>
        public bool IsEmpty
        {
            [EnvironmentPermissionAttribute(SecurityAction.LinkDemand, Unrestricted=true)]
            get
            {
                // Only function rows are counted, so a file that holds structures but no functions
                // still reports empty.
                int cnt = DbGetTableRowCount("MetaFunctions");

                return (cnt < 1);
            }
        }

        /// <summary>
        /// Indicates whether SAP cache file schema is up to date.
        /// </summary>
        public bool IsSchemaValid
        {
            [EnvironmentPermissionAttribute(SecurityAction.LinkDemand, Unrestricted=true)]
            get
            {
                // A missing setting, an empty value and a failed query all give false; the last
                // happens on a file without SAPSETTINGS, because DbGetSettings swallows the error.
                string val = DbGetSettings(SETTINGS_SCHEMA_VERSION);

                if(!ConfigToolUtils.IsStringSet(val))
                {
                    return false;
                }

                float curVersion = 0;
                float cacheVersion = 0;

                try
                {
                    curVersion = (float)System.Convert.ToDouble(DB_SCHEMA_VERSION);
                    cacheVersion = (float)System.Convert.ToDouble(val);
                }
                catch(FormatException)
                {
                    return false;
                }

                // A cache newer than the current version also counts as valid: a stored "0.3"
                // against the current "0.3" gives true, while a stored "0.2" gives false.
                return (cacheVersion >= curVersion);
            }
        }       

        /// <summary>
        /// Gets/sets the name of the current SAP Cache file.
        /// </summary>
        public string Filename
        {
            get 
            { 
                return _cacheFileName; 
            }

            
            [EnvironmentPermissionAttribute(SecurityAction.LinkDemand, Unrestricted=true)]
            set
            {
                // The value is not checked here. A name without the extension gets it added by
                // Load, and an empty name makes Load return false after the old connection was
                // already closed, which leaves that closed connection in place.
                _cacheFileName = value;
                DbClose();
                Load(_cacheFileName);
            }
        }

        [EnvironmentPermissionAttribute(SecurityAction.LinkDemand, Unrestricted=true)]
        public string GetSettings(string name)
        {
            // DbGetSettings returns null when no row matches and string.Empty when the query
            // fails; both come out of this method as string.Empty.
            string ret = DbGetSettings(name);

            if(ConfigToolUtils.IsStringSet(ret))
            {
                return ret;
            }

            return string.Empty;
        }

        public int MaximumRowCount
        {
            get
            {
                return _maximumRowCount;
            }
            set
            {
                // Zero and negative values are ignored, so the previous limit stays. The limit is
                // the TOP count in every list query, including the parameter list of one function
                // and the field list of one structure, so each of those returns at most this many
                // rows.
                if(value > 0)
                {
                    _maximumRowCount = value;
                }
            }
        }

        /// <summary>
        /// This method searches the SAP function list for a names that match based on a
        /// given search pattern.  The pattern contains the * wildcard.  If '*' 
        /// is passed for the pattern, all results are returned (up to the maximum # of rows 
        /// the result set can contain).
        /// </summary>
        /// <param name="name">Search pattern that has a * or ? for the wildcard.</param>
        /// <returns>returns a string array of all matching SAP Function's returned (up to the maximum set by the property MaximumRowCount.</returns>
        /// <exception cref="System.ArgumentException">Thrown when argument is NULL</exception>
        [EnvironmentPermissionAttribute(SecurityAction.LinkDemand, Unrestricted=true)]
        public string[] SearchBapiByName(string name)
        {
            if(!ConfigToolUtils.IsStringSet(name))
            {
                throw new System.ArgumentException(string.Format("Argument '{0}' is empty or not set",ITEM_NAME_ATTR));
            }

            return FindFunctionNames(name);
        }

        /// <summary>
        /// This method searches the SAP function list for a structure that match based on a
        /// given search pattern.  The pattern contains the * wildcard.  If '*' 
        /// is passed for the pattern, all results are returned (up to the maximum # of rows 
        /// the result set can contain).
        /// </summary>
        /// <param name="name">Search pattern that has a * or ? for the wildcard.</param>
        /// <returns>returns a string array of all matching SAP Function's returned (up to the maximum set by the property MaximumRowCount.</returns>
        /// <exception cref="System.ArgumentException">Thrown when argument is NULL</exception>
        [EnvironmentPermissionAttribute(SecurityAction.LinkDemand, Unrestricted=true)]
        public string[] SearchBapiByStructureName(string name)
        {
            if(!ConfigToolUtils.IsStringSet(name))
            {
                throw new System.ArgumentException(string.Format("Argument '{0}' is empty or not set",ITEM_NAME_ATTR));
            }

            return FindFunctionNamesByStructureName(name);
        }

        /// <summary>
        /// This method searches the SAP function list for a structure that match based on a
        /// given search pattern.  The pattern contains the * wildcard.  If '*' 
        /// is passed for the pattern, all results are returned (up to the maximum # of rows 
        /// the result set can contain).
        /// </summary>
        /// <param name="name">Search pattern that has a * or ? for the wildcard.</param>
        /// <returns>returns a string array of all matching SAP Function's returned (up to the maximum set by the property MaximumRowCount.</returns>
        /// <exception cref="System.ArgumentException">Thrown when argument is NULL</exception>
        [EnvironmentPermissionAttribute(SecurityAction.LinkDemand, Unrestricted=true)]
        public string[] GetStructureListByName(string name)
        {
            if(!ConfigToolUtils.IsStringSet(name))
            {
                throw new System.ArgumentException(string.Format("Argument '{0}' is empty or not set",ITEM_NAME_ATTR));
            }

            return FindStructureNames(name);
        }

        /// <summary>
        /// Adds a new function to the SAP Metadata cache file
        /// </summary>
        /// <param name="functionInfo">The function to add to the cache.</param>
        /// <param name="overwriteIfExists">Flag indicating whether the method overwrite existed function with the same name.</param>
        [EnvironmentPermissionAttribute(SecurityAction.LinkDemand, Unrestricted=true)]
        public void AddFunction(ERPFunctionMetadata functionInfo, bool overwriteIfExists)
        {
            if(functionInfo == null)
            {
                throw new System.ArgumentException(string.Format("Argument '{0}' is empty or not set", "functionInfo"));
            }

            // Parameters are written only when the function's name row was newly inserted. When
            // the name already exists, DbAddFunction returns false and the parameters stored
            // earlier stay as they were.
            bool written = DbAddFunction(functionInfo.Name);

            if(written)
            {
                foreach(ERPFunctionParameterMetadata parameter in functionInfo.Parameters)
                {
                    string storedStructureName;

                    // Table parameters are marked by a "Table" suffix on the stored structure
                    // name, so a table parameter over structure "ABC" is stored with structure
                    // "ABCTable". GetFunctionMetadata later marks a parameter as a table when its
                    // type reads back as structure and its structure name ends in "Table"; the
                    // suffix stays on the name it returns.
                    if(parameter.Type == ERPMetadataStructureType.table)
                    {
                        storedStructureName = parameter.Structure + "Table";
                    }
                    else
                    {
                        storedStructureName = parameter.Structure;
                    }

                    // Rows are inserted in the order of the parameter collection, and the SEQUENCE
                    // identity column keeps that order for the ORDER BY in GetFunctionMetadata. A
                    // second parameter with the same name in the same function breaks the primary
                    // key and is dropped silently by DbAddParameter.
                    DbAddParameter(functionInfo.Name, 
                                parameter.Name, 
                                ERPMetadataConversion.ERPTypeToString(parameter.Type),
                                parameter.Position,
                                ERPMetadataConversion.ERPDirectionToString(parameter.Direction),
                                parameter.Length,
                                parameter.Length2,
                                parameter.Decimals,
                                parameter.Optional,
                                storedStructureName); 

                }


                // Runs after every parameter row is in place because it updates all rows of this
                // function at once. It reads CODEPAGEENCODING first, so that setting must already
                // be stored.
                DBUpdateFunctionStats(functionInfo.Name);
            }
        }

        /// <summary>
        /// Adds a new structure to the SAP Metadata cache file
        /// </summary>
        /// <param name="structureInfo">The structure to add to the cache.</param>
        /// <param name="overwriteIfExists">Flag indicating whether the method overwrite existed structure with the same name.</param>
        [EnvironmentPermissionAttribute(SecurityAction.LinkDemand, Unrestricted=true)]
        public void AddStructure(ERPStructureMetadata structureInfo, bool overwriteIfExists)
        {
            if(structureInfo == null)
            {
                throw new System.ArgumentException(string.Format("Argument '{0}' is empty or not set", "structureInfo"));
            }

            // As with functions, fields are written only when the structure's name row was newly
            // inserted; an existing structure keeps its stored fields.
            bool written = DbAddStructure(structureInfo.Name, structureInfo.Length, structureInfo.Length2);

            if(written)
            {
                // A table structure is stored as one multivalue row named "item", whose LISTOF
                // column holds the first field's name. GetStructureMetadata reads that row back as
                // a table with one field named from LISTOF, so a table with fields F1 and F2
                // returns as a table with a single field F1, carrying F1's lengths and offsets and
                // the structure type text stored for the item.
                if(structureInfo.ERPType == ERPMetadataStructureType.table)
                {
                    foreach(ERPFieldMetadata tableField in structureInfo.Fields)
                    {
                        DbAddField(structureInfo.Name, 
                            "item",
                            ERPMetadataConversion.ERPTypeToString(ERPMetadataStructureType.structure), 
                            tableField.Length,
                            tableField.Length2,
                            tableField.Decimals,
                            tableField.Offset,
                            tableField.Offset2,
                            true, string.Empty, tableField.Name);

                        // we only need to add the main item when updating the field table
                        // enough to update only with the first
                        break;
                    }
                }
                else
                {
                    // Each field keeps its own name and type. A repeated field name in one
                    // structure breaks the (NAME, STRUCTURE_FK) key and is skipped by DbAddField.
                    foreach(ERPFieldMetadata field in structureInfo.Fields)
                    {
                        DbAddField(structureInfo.Name,
                            field.Name, 
                            ERPMetadataConversion.ERPTypeToString(field.ERPType), 
                            field.Length,
                            field.Length2,
                            field.Decimals,
                            field.Offset,
                            field.Offset2,
                            false, string.Empty, string.Empty);
                    }
                }

                // Rewrites the field lengths and offsets and the structure's total length for the
                // server code page, so CODEPAGEENCODING must already be stored.
                DBUpdateStructureStats(structureInfo.Name);
            }
        }

        [EnvironmentPermissionAttribute(SecurityAction.LinkDemand, Unrestricted=true)]
        public void AddSettings(string name, string value)
        {
            // An empty name or value is ignored without error. The insert also swallows every
            // database error, so a name that already exists keeps its old value.
            if(ConfigToolUtils.IsStringSet(name) && ConfigToolUtils.IsStringSet(value))
            {
                DbAddSettings(name, value);
            }
        }

        [EnvironmentPermissionAttribute(SecurityAction.LinkDemand, Unrestricted=true)]
        public ERPFunctionMetadata GetFunction(string functionName)
        {
            if(!ConfigToolUtils.IsStringSet(functionName))
            {
                throw new System.ArgumentException(string.Format("Argument '{0}' is empty or not set","functionName"));
            }

            // The name is used as a LIKE pattern in which '*' matches anything, and the first
            // matching function is returned; null means that nothing matched.
            return GetFunctionMetadata(functionName);
        }

        [EnvironmentPermissionAttribute(SecurityAction.LinkDemand, Unrestricted=true)]
        public ERPStructureMetadata GetStructure(string structureName)
        {
            if(!ConfigToolUtils.IsStringSet(structureName))
            {
                throw new System.ArgumentException(string.Format("Argument '{0}' is empty or not set","structureName"));
            }

            // Same lookup as GetFunction, but against structures; it returns the first structure
            // matching the pattern, or null.
            return GetStructureMetadata(structureName);
        }

        #endregion

        #region Private Methods

        [EnvironmentPermissionAttribute(SecurityAction.LinkDemand, Unrestricted=true)]
        private string[] FindFunctionNames(string functionNamePattern)
        {
            // An empty array, not null, is returned when nothing matches.
            string[] ret = new string[0];
            ArrayList list = new ArrayList();

            // The user's '*' wildcards become Jet '%' wildcards, and quotes are doubled so the
            // pattern stays inside its SQL literal. '?' becomes '_', and '_' is passed to LIKE unchanged.
            functionNamePattern = functionNamePattern.Replace(ASTERISK, "%").Replace("?", "_");

            string getFunctionNames = string.Format(
                @"select top {0} name 
                FROM MetaFunctions 
                WHERE name LIKE '{1}';",_maximumRowCount.ToString(),EscapeSqlText(functionNamePattern));
            
            // A failed query throws its OleDbException from DbGetDataReader instead of returning
            // an empty result.
            OleDbDataReader dr = DbGetDataReader(getFunctionNames);

            try
            {
                while (dr.Read())
                {
                    string tmpFunctionName = dr.GetString(0);
                    if(tmpFunctionName != null)
                    {
                        list.Add(tmpFunctionName);
                    }
                }
            }
            finally
            {
                dr.Close();
            }
            
            // The ArrayList is copied into a string array of exactly the number of names found.
            if(list.Count > 0)
            {
                ret = new string[list.Count];
                list.CopyTo(ret, 0);
            }

            return ret;
        }

        [EnvironmentPermissionAttribute(SecurityAction.LinkDemand, Unrestricted=true)]
        private string[] FindFunctionNamesByStructureName(string structureNamePattern)
        {
            string[] ret = new string[0];
            ArrayList list = new ArrayList();

            // The pattern is translated the same way as in FindFunctionNames.
            structureNamePattern = structureNamePattern.Replace(ASTERISK, "%").Replace("?", "_");

            // DISTINCT folds a function that has several matching parameters into one name.
            // Matching runs over parameter rows, and table parameters carry the "Table" suffix, so
            // the pattern "ABC" finds only functions using ABC as a plain structure, while "ABC*"
            // also finds those using it as a table.
            string getFunctionNameByStructure = string.Format(
            @"SELECT DISTINCT TOP {0} Function_fk As Name 
                FROM MetaParameters 
                WHERE Structure Like '{1}'",_maximumRowCount.ToString(),EscapeSqlText(structureNamePattern));
            OleDbDataReader dr = DbGetDataReader(getFunctionNameByStructure);
    
            try
            {

                while (dr.Read())
                {
                    string sapFunctionName = dr.GetString(0);                        
                    list.Add(sapFunctionName);
                }
            }
            finally
            {
                dr.Close();
            }

            if(list.Count > 0)
            {
                ret = new string[list.Count];
                list.CopyTo(ret, 0);
            }

            return ret;
        }

        [EnvironmentPermissionAttribute(SecurityAction.LinkDemand, Unrestricted=true)]
        private ERPFunctionMetadata GetFunctionMetadata(string functionNamePattern)
        {
            ERPFunctionMetadata ret = null;
                
            // Only '*' is translated in this method; '?' is passed to LIKE unchanged, unlike in
            // the Find methods.
            functionNamePattern = functionNamePattern.Replace(ASTERISK, "%");

            //get function data
            string sqlCommandText = string.Format(@"SELECT TOP 1 Name FROM MetaFunctions WHERE name LIKE '{0}'",EscapeSqlText(functionNamePattern));

            OleDbDataReader dr = DbGetDataReader(sqlCommandText);

            try
            {
                // TOP 1 has no ORDER BY, so when a pattern matches several functions, the row the
                // database yields first is the one returned.
                if(dr.Read())
                {
                    ret = new ERPFunctionMetadata();

                    ret.Name = dr.GetString(0);

                    // The name reader is closed before the parameter query runs on the same
                    // connection, so only one reader is open at a time. The outer finally closes
                    // it again, which covers the paths where no row was found or reading threw.
                    dr.Close();
                    //get function parameters
                    sqlCommandText = string.Format(
                        @"SELECT Top {0} name, type, direction, length, length2, decimals, optional, position, structure 
                        FROM MetaParameters 
                        WHERE Function_fk='{1}'
                        ORDER BY Sequence",_maximumRowCount.ToString(),EscapeSqlText(ret.Name));

                    OleDbDataReader drParameters = DbGetDataReader(sqlCommandText);

                    try
                    {
                        while(drParameters.Read())
                        {
                            ERPFunctionParameterMetadata param = new ERPFunctionParameterMetadata();
                            
                            param.Name = drParameters.GetString(0);
                            // The stored type text is converted back to the enum; the "Table"
                            // suffix check below then restores table parameters.
                            param.Type = ERPMetadataConversion.StringToERPType(drParameters.GetString(1));
                            
                            if(!IsDBNull(drParameters.GetString(2)))
                            {
                                param.Direction = ERPMetadataConversion.StringToERPDirectionType(drParameters.GetString(2));
                            }
                            if(!IsDBNull(drParameters.GetValue(3)))
                            {
                                param.Length = drParameters.GetInt32(3);
                            }
                            if(!IsDBNull(drParameters.GetValue(4)))
                            {
                                param.Length2 = drParameters.GetInt32(4);
                            }
                            if(!IsDBNull(drParameters.GetValue(5)))
                            {
                                param.Decimals = drParameters.GetInt32(5);
                            }
                            if(!IsDBNull(drParameters.GetBoolean(6)))
                            {
                                param.Optional = drParameters.GetBoolean(6);
                            }
                            if(!IsDBNull(drParameters.GetValue(7)))
                            {
                                // POSITION is a Text(5) column, so the value is converted to an
                                // int; a stored "3" becomes 3.
                                param.Position = System.Convert.ToInt32(drParameters.GetValue(7));
                            }
                            if(!IsDBNull(drParameters.GetString(8)))
                            {
                                param.Structure = drParameters.GetString(8);
                            }
                            
                            // Undoes the marking done in AddFunction: a structure-typed parameter
                            // over "ABCTable" becomes a table parameter, and its Structure keeps
                            // the suffix.
                            if(param.Type == ERPMetadataStructureType.structure && param.Structure.EndsWith("Table"))
                            {
                                param.Type = ERPMetadataStructureType.table;
                            }

                            ret.Parameters.Add(param);
                        }
                    }
                    finally
                    {
                        drParameters.Close();
                    }
                }
            }
            finally
            {
                dr.Close();
            }

            return ret;
        }

        [EnvironmentPermissionAttribute(SecurityAction.LinkDemand, Unrestricted=true)]
        private string[] FindStructureNames(string structureNamePattern)
        {
            string[] ret = new string[0];
            ArrayList list = new ArrayList();

            structureNamePattern = structureNamePattern.Replace(ASTERISK, "%").Replace("?", "_");

            string sqlCommandText = string.Format(
                @"SELECT Top {0} Name 
                FROM MetaStructures 
                WHERE name LIKE '{1}'",_maximumRowCount.ToString(),EscapeSqlText(structureNamePattern));

            OleDbDataReader dr = DbGetDataReader(sqlCommandText);

            try
            {
                while (dr.Read())
                {
                    string currStructureName = dr.GetString(0);
                    if(ConfigToolUtils.IsStringSet(currStructureName))
                    {
                        list.Add(currStructureName);
                    }
                }
            }
            finally
            {
                dr.Close();
            }

            if(list.Count > 0)
            {
                ret = new string[list.Count];
                list.CopyTo(ret, 0);
            }

            return ret;
        }

        [EnvironmentPermissionAttribute(SecurityAction.LinkDemand, Unrestricted=true)]
        private ERPStructureMetadata GetStructureMetadata(string structureNamePattern)
        {
            ERPStructureMetadata ret = null;
                
            // Only '*' is translated here as well, and TOP 1 returns the first matching structure.
            structureNamePattern = structureNamePattern.Replace(ASTERISK, "%");
            
            string sqlCommandText = string.Format(@"SELECT TOP 1 Name, length, length2 FROM MetaStructures WHERE name LIKE '{0}'",EscapeSqlText(structureNamePattern));

            OleDbDataReader dr = DbGetDataReader(sqlCommandText);

            try
            {
                if(dr.Read())
                {
                    ret = new ERPStructureMetadata();

                    ret.Name = dr.GetString(0);
                    // The result starts as a plain structure and is switched to a table below when
                    // any of its field rows is multivalue.
                    ret.ERPType = ERPMetadataStructureType.structure;
                    // Only LENGTH is tested for null; LENGTH2 is read under the same test.
                    if(!IsDBNull(dr.GetValue(1)))
                    {
                        ret.Length = dr.GetInt32(1);
                        ret.Length2 = dr.GetInt32(2);
                    }

                    // Closed before the field query for the same reason as the function reader;
                    // the outer finally closes it again.
                    dr.Close();

                    sqlCommandText = string.Format(
                        @"SELECT top {0} name, length, length2, decimals, offset, offset2, ismultivalue, listOf, type 
                        FROM MetaFields 
                        WHERE Structure_fk='{1}'
                        ORDER BY Sequence",_maximumRowCount.ToString(),EscapeSqlText(ret.Name));

                    OleDbDataReader drFields = DbGetDataReader(sqlCommandText);

                    try
                    {
                        while(drFields.Read())
                        {
                            ERPFieldMetadata fieldMetadata = new ERPFieldMetadata();
                            
                            fieldMetadata.Name = drFields.GetString(0);
                            // The type comes from the last selected column, TYPE, not from the
                            // column order of the table.
                            fieldMetadata.ERPType = ERPMetadataConversion.StringToERPType(drFields.GetString(8));
                            if(!IsDBNull(drFields.GetValue(1)))
                            {
                                fieldMetadata.Length = drFields.GetInt32(1);
                            }
                            if(!IsDBNull(drFields.GetValue(2)))
                            {
                                fieldMetadata.Length2 = drFields.GetInt32(2);
                            }
                            if(!IsDBNull(drFields.GetValue(3)))
                            {
                                fieldMetadata.Decimals = drFields.GetInt32(3);
                            }
                            if(!IsDBNull(drFields.GetValue(4)))
                            {
                                fieldMetadata.Offset = drFields.GetInt32(4);
                            }
                            if(!IsDBNull(drFields.GetValue(5)))
                            {
                                fieldMetadata.Offset2 = drFields.GetInt32(5);
                            }

                            // ISMULTIVALUE is a YesNo column read as a bool; AddStructure sets it
                            // only on the "item" row it writes for a table structure.
                            bool isMulti = drFields.GetBoolean(6);
                            if(isMulti)
                            {
                                string listOf = drFields.GetString(7);
                                if(ConfigToolUtils.IsStringSet(listOf))
                                {
                                    // The field takes its name from LISTOF in place of "item",
                                    // undoing the naming used by AddStructure.
                                    fieldMetadata.Name = listOf;
                                }
                                ret.ERPType = ERPMetadataStructureType.table;
                            }    
                        
                            ret.Fields.Add(fieldMetadata);
                        }
                    }
                    finally
                    {
                        drFields.Close();
                    }
                }
            }
            finally
            {
                dr.Close();
            }

            return ret;
        }

        private void DBCreate()
        {
            string connectionString = DbGetConnectionString();

            // The catalog string is the provider string with an engine type setting appended after
            // it; the provider format ends with ';', so the two join into one list of keys.
            string dbCatalogConnectionString = string.Format(DBCATALOG_CONNECTIONSTRING_FORMAT,connectionString);

            // The connection is closed first so the file can be deleted and created again.
            DbClose();

            // DBCreate is reached only from Load when the file is missing, so on that path this
            // delete finds nothing.
            if(File.Exists(_cacheFileName))
            {
                File.Delete(_cacheFileName);
            }
            

            CatalogClass rawCatalog = new CatalogClass();

            _Catalog catalog = rawCatalog;

            // ADOX creates the empty database file named in the Data Source; it holds no tables
            // until DBCreateSchema runs.
            catalog.Create(dbCatalogConnectionString);

            catalog = null;//closes the catalog

            // Load now finds the file, so it does not call DBCreate again; it opens the connection
            // the schema statements need. If it fails, the file stays without tables and the
            // caller's own Load opens it anyway.
            if(!Load(_cacheFileName))
            {
                return;
            }

            DBCreateSchema();
            // Closed because the calling Load goes on to open its own new connection.
            DbClose();
        }

        /// <summary>
        /// Creates METASTRUCTURES and METAFUNCTIONS before METAFIELDS and METAPARAMETERS, whose
        /// foreign keys reference them. Each statement runs with errors raised, so one failure
        /// throws and skips the statements after it. The SEQUENCE identity columns record insertion
        /// order for the readers' ORDER BY, and the two-column primary keys make a repeated field
        /// or parameter name within one parent a duplicate error.
        /// </summary>
        private void DBCreateSchema()
        {
            //create structures table
            DbExecSQL(
            @"create table METASTRUCTURES (
                    NAME Text(100),
                    LENGTH Integer, 
                    LENGTH2 Integer, 
                    CONSTRAINT METASTRUCTURES_PK PRIMARY KEY (NAME)); ");

            //create functions table
            DbExecSQL(
            @"create table METAFUNCTIONS (
                    NAME Text(100), 
                    DESCRIPTION Text(255), 
                    CONSTRAINT METAFUNCTIONS_PK PRIMARY KEY (NAME)); ");

            //create structures fields table
            DbExecSQL(
            @"create table METAFIELDS ( 
                    NAME Text(100),
                    STRUCTURE_FK Text(100),
                    TYPE Text(50),
                    ISMULTIVALUE YesNo,
                    LENGTH Integer,
                    LENGTH2 Integer,
                    [DECIMALS] Integer,
                    OFFSET Integer,
                    OFFSET2 Integer,
                    CHANGEREFFIELD Text(100),
                    LISTOF Text(100),
                    SEQUENCE Integer Identity(1, 1),
                    CONSTRAINT METAFIELDS_PK PRIMARY KEY (NAME, STRUCTURE_FK),
                    CONSTRAINT STRUCTURESFIELDS_FK  FOREIGN KEY (STRUCTURE_FK) REFERENCES METASTRUCTURES(NAME)); ");

            //create function params table
            DbExecSQL(
            @"create table METAPARAMETERS (
                    NAME Text(100),
                    FUNCTION_FK Text(100),
                    TYPE Text(50),
                    [POSITION] Text(5),
                    DIRECTION Text(5),
                    LENGTH Integer,
                    LENGTH2 Integer,
                    OPTIONAL YesNo,
                    DECIMALS Integer,
                    STRUCTURE Text(100), 
                    SEQUENCE Integer Identity(1, 1),
                    CONSTRAINT METAPARAMETERS_PK PRIMARY KEY (NAME, FUNCTION_FK),
                    CONSTRAINT FUNCTIONSPARAMETERS_FK  FOREIGN KEY (FUNCTION_FK) REFERENCES METAFUNCTIONS(NAME)); ");

            //create settings table
            DbExecSQL(
            @"create table SAPSETTINGS ( 
                    NAME Text(30),
                    DATA Text(255),
                    CONSTRAINT SAPSETTINGS_PK PRIMARY KEY (NAME)); ");

            // The version is written last, so a file whose schema creation threw partway never
            // gets it and IsSchemaValid reports that file invalid.
            DbAddSettings(SETTINGS_SCHEMA_VERSION,DB_SCHEMA_VERSION);
        }


        [EnvironmentPermissionAttribute(SecurityAction.LinkDemand, Unrestricted=true)]
        private void DbClose()
        {
            // Closing keeps the object in the field; Load assigns a new one and Dispose releases
            // it.
            if(_dbConnection != null)
            {
                _dbConnection.Close();
            }
        }

        private string DbGetConnectionString()
        {
                // The Data Source is the current _cacheFileName, so the name must be set before
                // the string is built.
                return string.Format(DBPROVIDER_CONNECTIONSTRING_FORMAT,_cacheFileName);
        }
          
        [EnvironmentPermissionAttribute(SecurityAction.LinkDemand, Unrestricted=true)]
        private bool DbExecSQL(string commandText)
        {
            // This overload passes false, so any OleDbException reaches the caller.
            return DbExecSQL(commandText, false);
        }

        [EnvironmentPermissionAttribute(SecurityAction.LinkDemand, Unrestricted=true)]
        private bool DbExecSQL(string commandText, bool ignoreDbErrors)
        {
            bool ret = false;

            // Runs on the shared connection, which Load must have opened.
            OleDbCommand command = new OleDbCommand(commandText, _dbConnection);

            try
            {
                command.ExecuteNonQuery();
                ret = true;
            }
            catch(OleDbException e)
            {
                ret = false;
                // With ignoreDbErrors set, a failure shows only as the false return. Only
                // OleDbException is handled here; other exceptions still propagate.
                if(!ignoreDbErrors)
                {
                    throw;
                }
            }
            finally
            {
                command.Dispose();
            }
            
            return ret;
        }

        [EnvironmentPermissionAttribute(SecurityAction.LinkDemand, Unrestricted=true)]
        private OleDbDataReader DbGetDataReader(string commandText)
        {
            // The caller owns the returned reader and must close it; every caller here does so in
            // a finally block.
            OleDbCommand command = new OleDbCommand(commandText, this._dbConnection);

            return command.ExecuteReader();
        }

        [EnvironmentPermissionAttribute(SecurityAction.LinkDemand, Unrestricted=true)]
        private int DbGetTableRowCount(string tableName)
        {
            // The table name goes into the SQL text as it is; the one caller passes a fixed name.
            string sql = string.Format("SELECT COUNT(*) FROM {0}", tableName);

            object rowCount = null;
            

            OleDbCommand command = new OleDbCommand(sql,this._dbConnection);

            try
            {
                rowCount = command.ExecuteScalar();
            }
            finally
            {
                command.Dispose();
            }

            // COUNT(*) returns a single row, whose value is converted to an int.
            return System.Convert.ToInt32(rowCount);
        }

        [EnvironmentPermissionAttribute(SecurityAction.LinkDemand, Unrestricted=true)]
        private bool DbAddFunction(string functionName)
        {
            bool ret = false;

            string sqlTemplate = @"insert into MetaFunctions (name) values({0})";
            
            // The name is quoted and its single quotes doubled by SQLDataToParameterText.
            string sqlCommandText = string.Format(sqlTemplate, SQLDataToParameterText(functionName));

            OleDbCommand command = new OleDbCommand(sqlCommandText,this._dbConnection);

            try
            {
                command.ExecuteNonQuery();
                ret = true;
            }
            catch(OleDbException e)
            {
                // A duplicate key is recognized by the lowercase word "duplicate" in the
                // provider's message; it makes the method return false, and any other database
                // error is thrown again.
                if(e.Message.IndexOf("duplicate") < 0)
                {
                    throw;
                }
            }
            finally
            {
                command.Dispose();
            }

            return ret;
        }

        [EnvironmentPermissionAttribute(SecurityAction.LinkDemand, Unrestricted=true)]
        private void DbAddParameter(string functionName, string parameterName, string paramType, int paramPosition, string paramDirection, 
                            int paramLength, int paramLength2, int paramDecimals, bool paramOptional, string paramStructure)
        {
            string sqlTemplate = @"insert into MetaParameters (name, function_fk, type, [position], direction, length, length2, decimals, optional, structure) values" +
                                     @"({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9})";

            // Values are passed in the column order of the insert list, which differs from the
            // method's parameter order: parameter name first, then function name.
            string sqlCommandText = string.Format(sqlTemplate, SQLDataToParameterText(parameterName), SQLDataToParameterText(functionName),
                                               SQLDataToParameterText(paramType), SQLDataToParameterText(paramPosition),
                                               SQLDataToParameterText(paramDirection), SQLDataToParameterText(paramLength),SQLDataToParameterText(paramLength2),
                                               SQLDataToParameterText(paramDecimals), SQLDataToParameterText(paramOptional), 
                                               SQLDataToParameterText(paramStructure));
            
            OleDbCommand command = new OleDbCommand(sqlCommandText,this._dbConnection);

            try
            {
                command.ExecuteNonQuery();
            }
            catch(OleDbException e)
            {
                // A duplicate name within the same function is skipped without error; any other
                // database error propagates.
                if(e.Message.IndexOf("duplicate") < 0)
                {
                    throw;
                }
            }
            finally
            {
                command.Dispose();
            }
        }

        [EnvironmentPermissionAttribute(SecurityAction.LinkDemand, Unrestricted=true)]
        private bool DbAddStructure(string structureName, int structureLength, int structureLength2)
        {
            bool ret = false;
             
            string sqlTemplate = @"insert into MetaStructures (name, length, length2) " +
                                 @" values({0}, {1}, {2})";

            // Same pattern as DbAddFunction; true means a new structure row was written, and false
            // means the name already existed.
            string sqlCommandText = string.Format(sqlTemplate, SQLDataToParameterText(structureName),
                                                SQLDataToParameterText(structureLength), SQLDataToParameterText(structureLength2));
            
            OleDbCommand command = new OleDbCommand(sqlCommandText,this._dbConnection);

            try
            {
                command.ExecuteNonQuery();
                ret = true;
            }
            catch(OleDbException e)
            {
                if(e.Message.IndexOf("duplicate") < 0)
                {
                    throw;
                }
            }
            finally
            {
                command.Dispose();
            }

            return ret;
        }

        [EnvironmentPermissionAttribute(SecurityAction.LinkDemand, Unrestricted=true)]
        private void DbAddField(string structureName, string fieldName, string fieldType, int fieldLength, int fieldLength2, 
                                        int decimals, int fieldOffset, int fieldOffset2, bool fieldMulti, 
                                        string changeRefField, string listOf)
        {
            // AddStructure passes string.Empty for changeRefField, and it sets listOf to a field
            // name only for the "item" row of a table structure.
            string sqlTemplate = @"insert into MetaFields (name, structure_fk, type, length, length2, decimals, offset, offset2, ismultivalue, changereffield, listof) " +
                                        @" values({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}, {10})";

            string sqlCommandText = string.Format(sqlTemplate, SQLDataToParameterText(fieldName), SQLDataToParameterText(structureName),
                                                SQLDataToParameterText(fieldType), SQLDataToParameterText(fieldLength), SQLDataToParameterText(fieldLength2), 
                                                SQLDataToParameterText(decimals), SQLDataToParameterText(fieldOffset), SQLDataToParameterText(fieldOffset2), 
                                                SQLDataToParameterText(fieldMulti), SQLDataToParameterText(changeRefField), 
                                                SQLDataToParameterText(listOf));
            
            OleDbCommand command = new OleDbCommand(sqlCommandText,this._dbConnection);

            try
            {
                command.ExecuteNonQuery();
            }
            catch(OleDbException e)
            {
                // A field name already present in the structure is skipped; other database errors
                // propagate.
                if(e.Message.IndexOf("duplicate") < 0)
                {
                    throw;
                }
            }
            finally
            {
                command.Dispose();
            }
        }

        [EnvironmentPermissionAttribute(SecurityAction.LinkDemand, Unrestricted=true)]
        private void DbAddSettings(string name, string val)
        {
            string sqlTemplate = @"insert into SAPSETTINGS (name, data) " +
                                        @" values({0}, {1})";

            // Every database error from this insert is swallowed, including a duplicate name under
            // the SAPSETTINGS primary key, so a setting is written once and is never replaced
            // through this method.
            string sqlCommandText = string.Format(sqlTemplate, SQLDataToParameterText(name),
                                                SQLDataToParameterText(val));
            
            OleDbCommand command = new OleDbCommand(sqlCommandText,this._dbConnection);

            try
            {
                command.ExecuteNonQuery();
            }
            catch(OleDbException e)
            {
            }
            finally
            {
                command.Dispose();
            }
        }

        [EnvironmentPermissionAttribute(SecurityAction.LinkDemand, Unrestricted=true)]
        private string DbGetSettings(string name)
        {
            string ret = string.Empty;

            string sqlTemplate = @"select data from SAPSETTINGS where name={0}";
            string sqlCommandText = string.Format(sqlTemplate, SQLDataToParameterText(name));
            
            OleDbCommand command = new OleDbCommand(sqlCommandText,this._dbConnection);

            try
            {
                // ExecuteScalar gives null when no row matches, and a query error leaves ret as
                // string.Empty, so callers test the result with IsStringSet.
                ret = (string)command.ExecuteScalar();
            }
            catch(OleDbException e)
            {
            }
            finally
            {
                command.Dispose();
            }

            return ret;
        }

        private bool IsDBNull(object fieldValue)
        {
            // True only for DBNull, the value the reader returns for a null column.
            return (fieldValue is System.DBNull);
        }

        private static string EscapeSqlText(string text)
        {
            // Doubling single quotes keeps the text inside a quoted SQL literal, so A'B becomes
            // A''B; null is returned unchanged.
            return (text == null) ? text : text.Replace("'", "''");
        }

        private string SQLDataToParameterText(object data)
        {
            string ret = string.Empty;

            // Strings come out quoted and escaped, so ab'c becomes 'ab''c', and an empty string
            // becomes ''.
            if(data is string)
            {
                string dataString = data.ToString();

                if(!ConfigToolUtils.IsStringSet(dataString))
                {
                    ret = string.Format("'{0}'",string.Empty);
                }
                else
                {
                    ret = string.Format("'{0}'",EscapeSqlText(dataString));
                }
            }
            else if(data is bool || data is int)
            {
                string dataString;

                if(data == null)
                {
                    dataString = "null";
                }
                else
                {
                    // Ints and bools are written without quotes through Convert.ToString, so 42
                    // becomes 42 and true becomes True.
                    dataString = System.Convert.ToString(data);
                }

                ret = string.Format("{0}",dataString);
            }

            // Any other type, including a null argument, gives an empty string.
            return ret;
        }

        private void DBUpdateFunctionStats(string functionName)
        {
            // Read before any update, so a missing CODEPAGEENCODING setting throws before a row is
            // changed.
            bool isUnicode = IsSAPServerUnicode();

            // LENGTH2 is first set equal to LENGTH on every parameter of the function, so both
            // columns start from the length that was passed in.
            string updateStatement = @"UPDATE METAPARAMETERS SET [LENGTH2] = [LENGTH] WHERE FUNCTION_FK='{0}'"; 
	        DbExecSQL(string.Format(updateStatement,EscapeSqlText(functionName)));

            // On a Unicode server the given length is treated as LENGTH2 and halved into LENGTH;
            // otherwise it is treated as LENGTH and doubled into LENGTH2. A parameter stored with
            // length 20 ends as LENGTH 10 and LENGTH2 20 in the first case, and as LENGTH 20 and
            // LENGTH2 40 in the second. Rows whose TYPE text is int, byte or decimal keep LENGTH2
            // equal to LENGTH.
            if(isUnicode)
            {
                updateStatement = @"UPDATE METAPARAMETERS SET LENGTH=(LENGTH2 /2) WHERE [TYPE] NOT IN ('int','byte','decimal') AND [FUNCTION_FK]='{0}'";
	            DbExecSQL(string.Format(updateStatement,EscapeSqlText(functionName)));
            }
            else
            {
                updateStatement = @"UPDATE METAPARAMETERS SET LENGTH2=(LENGTH * 2) WHERE [TYPE] NOT IN ('int','byte','decimal') AND [FUNCTION_FK] = '{0}'";
                DbExecSQL(string.Format(updateStatement,EscapeSqlText(functionName)));
            }
        }

        private void DBUpdateStructureStats(string structureName)
        {
            bool isUnicode = IsSAPServerUnicode();

            // Field lengths and offsets, and below the structure length, are first copied into
            // their second columns, so both sides start equal.
            string updateStatement = @"UPDATE METAFIELDS SET [LENGTH2]=[LENGTH], [OFFSET2]=[OFFSET] WHERE [STRUCTURE_FK]='{0}'" ;
            DbExecSQL(string.Format(updateStatement,EscapeSqlText(structureName)));
	
	        updateStatement = @"UPDATE METASTRUCTURES SET [LENGTH2]=[LENGTH] WHERE [NAME]='{0}'" ;
            DbExecSQL(string.Format(updateStatement,EscapeSqlText(structureName)));

            // On Unicode, fields whose type is not int, byte or decimal have their length and
            // offset halved, and the structure LENGTH becomes the sum of all its field LENGTH
            // values, while LENGTH2 keeps the length passed in. For example, fields of 10 and 4 at
            // offsets 0 and 10 become 5 and 2 at offsets 0 and 5, and the structure LENGTH becomes
            // 7. Otherwise, fields are doubled and the structure LENGTH2 becomes the sum of the
            // field LENGTH2 values.
            if(isUnicode)
            {
                updateStatement = @"UPDATE METAFIELDS SET [LENGTH]=[LENGTH2] /2, [OFFSET]=[OFFSET2] /2 WHERE [TYPE] NOT IN ('int','byte','decimal') AND [STRUCTURE_FK] = '{0}'";
	            DbExecSQL(string.Format(updateStatement,EscapeSqlText(structureName)));
    	
                // DSum totals the LENGTH column of METAFIELDS over rows whose STRUCTURE_FK
                // matches; the same name fills both the criterion and the WHERE clause.
                updateStatement = @"UPDATE METASTRUCTURES SET [LENGTH] = DSum(""[LENGTH]"",""METAFIELDS"", ""[STRUCTURE_FK]='{0}'"") WHERE [NAME] = '{0}'";
	            DbExecSQL(string.Format(updateStatement,EscapeSqlText(structureName)));
            }
            else
            {
                updateStatement = @"UPDATE METAFIELDS SET [LENGTH2]=[LENGTH] * 2, [OFFSET2]=[OFFSET] * 2 WHERE [TYPE] NOT IN ('int','byte','decimal') AND [STRUCTURE_FK] = '{0}'";
	            DbExecSQL(string.Format(updateStatement,EscapeSqlText(structureName)));

                updateStatement = @"UPDATE METASTRUCTURES SET [LENGTH2] = DSum(""[LENGTH2]"",""METAFIELDS"", ""[STRUCTURE_FK]='{0}'"") WHERE [NAME] = '{0}'";
	            DbExecSQL(string.Format(updateStatement,EscapeSqlText(structureName)));
            }
        }

        /// <summary>
        /// The encoding is read once from the CODEPAGEENCODING setting and kept for later calls on
        /// the same file.
        /// Code pages 1200 and 1201 count as Unicode. If the setting is missing, Convert.ToInt32 of
        /// an empty string throws, so this setting must be stored before any function or structure
        /// is added.
        /// </summary>
        private bool IsSAPServerUnicode()
        {
            // Zero means not read yet; Load resets the field, so each opened file reads its own
            // setting once and reuses it afterwards.
            if(_sapSrverEncoding == 0)
            {
                string val = this.GetSettings("CODEPAGEENCODING");

                _sapSrverEncoding = System.Convert.ToInt32(val);
            }

            return ((_sapSrverEncoding == 1201) || (_sapSrverEncoding == 1200));
        }

        #endregion
        #region Private Members
        /// <summary>
        /// Cached code page of the SAP server; it is 0 until IsSAPServerUnicode reads the setting.
        /// </summary>
        private int _sapSrverEncoding;

        /// <summary>
        /// The one connection used by every query and insert; it is null before Load, after a
        /// failed open and after Dispose.
        /// </summary>
        private OleDbConnection _dbConnection = null;
        /// <summary>
        /// After Load runs, this holds the path including the extension.
        /// </summary>
        private string _cacheFileName = string.Empty;

        /// <summary>
        /// Default TOP limit for the list queries, changed through MaximumRowCount.
        /// </summary>
        private int _maximumRowCount = 1000;

        private const string ITEM_NAME_ATTR = "name";
        private const string CONFIGURATION_NODE_NAME = "configuration";
        private const string CONTAINER_INDENT = "  ";
        private const string ITEM_INDENT = "    ";
        /// <summary>
        /// Wildcard that callers use in patterns; each occurrence is replaced by '%' before a LIKE
        /// query.
        /// </summary>
        private const string ASTERISK = "*";
        private const string MDB_EXT = ".mdb";
        /// <summary>
        /// Written into each new file and compared by IsSchemaValid, so raising it makes files
        /// created earlier report an invalid schema.
        /// </summary>
        private string DB_SCHEMA_VERSION = "0.3";

        private SharedResourceManager _sharedResources = SharedResourceManager.GetInstance();

        /// <summary>
        /// SAPSETTINGS key under which the schema version is stored.
        /// </summary>
        private const string SETTINGS_SCHEMA_VERSION = "CACHEDB_SCHEMA_VERSION";

        /// <summary>
        /// Data Source is filled with the cache file path by DbGetConnectionString.
        /// </summary>
        private const string DBPROVIDER_CONNECTIONSTRING_FORMAT = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0};";						
        /// <summary>
        /// Appended to the provider string to form the string passed to the ADOX catalog when a new
        /// file is created.
        /// </summary>
        private const string DBCATALOG_CONNECTIONSTRING_FORMAT = @"{0}Jet OLEDB:Engine Type=5";

        #endregion
    }
}
