/*
 * Static helpers for the SAP agent: they create a temporary Access database and its import table,
 * read fields from SAP tables through reflection, match BAPI parameters and attribute mappings
 * against structure and field names, and work out which function calls still wait on referenced
 * aliases. Name comparisons are case-insensitive through string.Compare with ignoreCase. Alias
 * strings of the form "Param.Field" are split by ExtractObjectDotPropertyParts, which several of
 * the lookups rely on. The alias-resolution helpers edit Hashtables, whose values are ArrayLists
 * of alias strings, in place. The remaining helpers dispose objects, clear string memory and
 * format text.
 */
using System;
using System.IO;
using System.Text;
using System.Data;
using System.Data.OleDb;
using System.Text.RegularExpressions;
using System.Collections;
using System.Reflection;
using SAP.Connector;
using System.Resources;
using Microsoft.MetadirectoryServices.ERP;

namespace Microsoft.MetadirectoryServices.ERP
{
    /// <summary>
    /// Summary description for SAPMAUtils.
    /// </summary>
    internal class SAPMAUtils
    {
        /// <summary>
        /// The constructor is private because every member is static.
        /// </summary>
        private SAPMAUtils()
        {
        }

        /// <summary>
        /// Creates a temp access db.
        /// </summary>
        /// <param name="fileName">This the fullname of the file retrieved from <see cref="IList.DeltaImportConfigurationParameters"/>.</param>
        /// <param name="importDBPath">Returns the path/name of the created temp access db.</param>
        /// <returns>Returns the <see cref="ImportDBManager"/> of the new access db.</returns>
        public static ImportDBManager CreateImportDBManager(string fileName, out string importDBPath)
        {
            // get the file location and name of temporary access db
            ExtractDBPathAndDBName(fileName, out importDBPath);

            // check if file exists, delete it first
            if (File.Exists(importDBPath) == true)
                File.Delete(importDBPath);

            // create and instance of imporDBManager
            return new ImportDBManager(importDBPath);
        }

        /// <summary>
        /// Creates table used in querying from/to SAP.
        /// </summary>
        /// <param name="importTable">An instance of an <see cref="importDBManager"/> class.</param>
        /// <param name="tableName">The name of the temporary table.</param>
        public static void CreateImportTable(ImportDBManager importTable, string tableName)
        {
            // create the tables
            string[] colAndTypes = {SAPMAConstants.ANCHOR, "char(30)",
                                   SAPMAConstants.ATTRIBUTE, "char(30)",
                                   SAPMAConstants.ATTRIBUTE_VALUE, "MEMO"};
            // All three columns together form one unique index, so an identical anchor, attribute
            // and value row cannot be stored twice. One anchor can still have many attribute rows,
            // because PK_ANCHOR is created without the unique flag that UK_UNIQUEROW gets.
            string[] uniqueColIndexes = {SAPMAConstants.ANCHOR,
                                         SAPMAConstants.ATTRIBUTE,
                                         SAPMAConstants.ATTRIBUTE_VALUE};

            // create record table
            importTable.CreateTable(tableName, colAndTypes);

            // create anchor index
            importTable.CreateIndex(tableName, "PK_ANCHOR", new String[] {SAPMAConstants.ANCHOR});

            // create unique index for colum 1..3 (fixed name for index UK_UNIQUEROW)
            importTable.CreateIndex(tableName,"UK_UNIQUEROW", uniqueColIndexes, true);
        }

        private static void ExtractDBPathAndDBName(string fileLocation, out string dbPath)
        {
            string fileName = Path.GetFileNameWithoutExtension(fileLocation);

            string tempFileName = String.Format(SAPMAConstants.MDB_EXTENSION, fileName);

            // The directory length is found by subtracting the file name's length, so the trailing
            // separator stays in dbLocation and does not need to be added back. A bare file name
            // with no directory gives an empty prefix.
            int filePathStrLngth = fileLocation.Length - Path.GetFileName(fileLocation).Length;

            string dbLocation = fileLocation.Substring(0, filePathStrLngth);

            dbPath = dbLocation + tempFileName;
        }

        /// <summary>
        /// Reads one named property from each row through GetObjectProperty, so every element is a
        /// string. An element is empty when the row type has no such property, and the elements
        /// follow the table's enumeration order.
        /// </summary>
        public static Object[] ConvertTableField2Array(SAPTable tableObject, string parameterFieldName)
        {
            ArrayList items = new ArrayList();

            foreach (SAPStructure row in tableObject)
            {
                items.Add(GetObjectProperty(row, parameterFieldName)); // Get column;

            }

            return items.ToArray();
        }

        /// <summary>
        /// Gathers the table's rows into an array in enumeration order.
        /// </summary>
        public static Object[] SAPTable2Array(SAPTable sapTable)
        {
            ArrayList rows = new ArrayList();

            // extract all structures
            foreach (SAPStructure structure in sapTable)
            {
                rows.Add(structure);
            }

            return rows.ToArray();
        }

        /// <summary>
        /// Extracts BAPI Parameter's name by comparing it's structure object to the parameter info type.
        /// </summary>
        /// <param name="bapiParameters"></param>
        /// <param name="configParser"></param>
        /// <param name="infotypeName"></param>
        /// <param name="infotypeFieldName"></param>
        /// <returns></returns>
        public static string GetParameterNameFromStructureInfo(FunctionParamDefs bapiParameters, SAPConfigurationParser configParser, string infotypeName, string infotypeFieldName)
        {
            // Returns the name of the first parameter, in definition order, that matches. A
            // structure parameter matches when its structure name, with any "table" suffix
            // removed, equals infotypeName and, if a field name is given, its structure definition
            // contains that field. An alias-type parameter matches when its own name equals
            // infotypeFieldName.
            foreach (FunctionParamDef parameterInfo in bapiParameters)
            {
                if (parameterInfo.IsStructure)
                {
                    string structName = parameterInfo.StructureName;

                    // Table parameters name their structure with a "Table" suffix, checked in any
                    // letter case, so "AddrTable" is reduced to "Addr" before it is compared with
                    // the infotype name.
                    if (structName.ToLower().EndsWith(SAPMAConstants.TABLE.ToLower()))
                    {
                        structName = GetTrueStructureName(structName);
                    }

                    // not the same struct
                    if (string.Compare(structName, infotypeName, true) != 0)
                        continue;
                    // same struct with infotype name
                    // and
                    // filter on infotype field
                    else if (IsStringSet(infotypeFieldName) == true)
                    {
                        // The parameter is returned only if the structure has a field named
                        // infotypeFieldName; otherwise the search goes on to later parameters.
                        FieldDefs fieldDefinitions = configParser.GetStructureDef(structName).Fields;

                        foreach (FieldDef fieldDefinition in fieldDefinitions)
                        {
                            if (string.Compare(fieldDefinition.Name, infotypeFieldName, true) == 0)
                                return parameterInfo.Name;
                        }

                        // get the next structure type
                        continue;
                    }
                    else
                        return parameterInfo.Name;

                }
                else if (parameterInfo.IsAliasType == true)
                {
                    if (string.Compare(parameterInfo.Name, infotypeFieldName, true) == 0)
                        return parameterInfo.Name;
                }

            }


            // An empty string, not null, means that no parameter matched.
            return string.Empty;
        }

        /// <summary>
        /// Gets the C.S attribute name from structure.
        /// </summary>
        /// <param name="csAttributeMappings">The attribute mappings.</param>
        /// <param name="structureName">Name of the structure.</param>
        /// <param name="fieldName">Name of the field.</param>
        /// <returns></returns>
        public static string GetCSAttributeNameFromStructure(CSAttributes csAttributeMappings, string structureName, string fieldName)
        {
            //check if the structure name exists
            foreach (CSAttribute csEntry in csAttributeMappings)
            {
                // Structure-type entries match on both structure name and field name. Other
                // entries match on their alias name, but only when no structure name was given.
                if (csEntry.IsStructureType && string.Compare(csEntry.StructureName, structureName, true) == 0 && string.Compare(csEntry.StructureFieldName, fieldName, true) == 0)
                    return csEntry.Name;
                else if (!csEntry.IsStructureType && !IsStringSet(structureName) && string.Compare(csEntry.AliasName, fieldName, true) == 0)
                    return csEntry.Name;
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets the steps to execute from the starting point.
        /// </summary>
        /// <param name="currentStep">The current step.</param>
        /// <param name="steps">The steps.</param>
        public static OperationStepCollection GetRelatedOperationSteps(object currentStep, OperationStepCollection steps, bool inclusive)
        {
            // Collects the later steps that depend on currentStep. A later FunctionRef is kept if
            // any of its ref-parameter aliases is among the aliases that currentStep supplies
            // through its non-ref parameters, and later string steps are always kept. For example,
            // if currentStep supplies A and B, a later call that references B is kept and one that
            // references only C is not. Only direct dependence on currentStep counts. The method
            // returns null when currentStep is not in the list.
            int currStepIndx = steps.IndexOf(currentStep);
            if (currStepIndx < 0)
                return null;

            if (currStepIndx >= steps.Count)
                return null;

            OperationStepCollection newSteps = new OperationStepCollection();

            string[] aliasQueue;
            FunctionRef fRef = currentStep as FunctionRef;

            // false selects the aliases of non-ref parameters, which are the values this step
            // supplies.
            ArrayList suppliedAliases = GetAliasFromFunctionRef(fRef, false);
            aliasQueue = new string[suppliedAliases.Count];
            suppliedAliases.CopyTo(aliasQueue, 0);

            if (inclusive)
                newSteps.Add(currentStep);

            for (int i = currStepIndx + 1; i < steps.Count; i++)
            {
                object newStep = steps[i];

                if (newStep is FunctionRef)
                {
                    FunctionRef funcRef = newStep as FunctionRef;

                    // true selects the aliases of ref parameters, which are the values this later
                    // step consumes.
                    ArrayList refAliases = GetAliasFromFunctionRef(funcRef, true);

                    foreach (string refAlias in refAliases)
                    {
                        if (CheckArrayContainsValue(aliasQueue, refAlias))
                        {
                            newSteps.Add(newStep);
                            // Stops after the first match, so a step is added only once even if it
                            // references several supplied aliases.
                            break;
                        }
                    }

                }
                else if (newStep is string)
                {
                    newSteps.Add(newStep);
                }
                else
                {
                    // Any step type other than FunctionRef or string throws instead of being
                    // skipped.
                    throw new ArgumentException("Unknown type in execution step");
                }
            }


            return newSteps;
        }

        /// <summary>
        /// Returns the aliases of the parameters whose IsRef equals isRef, in assignment order.
        /// </summary>
        private static ArrayList GetAliasFromFunctionRef(FunctionRef functionRef, bool isRef)
        {
            ArrayList dynAlias = new ArrayList();
            if (isRef == false)
            {
                foreach (Param param in functionRef.ParamAssignments)
                {
                    if (!param.IsRef)
                        dynAlias.Add(param.Alias);
                }
            }
            else
            {
                foreach (Param param in functionRef.ParamAssignments)
                {
                    if (param.IsRef)
                        dynAlias.Add(param.Alias);
                }
            }
            return dynAlias;
        }

        /// <summary>
        /// Gets the C.S entry (Connector Attribute) value from attribute map.
        /// </summary>
        /// <param name="csAttributeMappings">The attribute mappings.</param>
        /// <param name="paramPropStructName">Name of the param prop struct.</param>
        /// <param name="subtypeVal">The subtype val.</param>
        /// <param name="fldName">Name of the fld.</param>
        /// <returns></returns>
        public static string GetCSEntryNameFromAttributeMap(CSAttributes csAttributeMappings, string paramPropStructName, string subtypeVal, string fldName)
        {
            // Finds the first structure-type mapping for this structure and field; when subtypeVal
            // is set, the mapping's SubType must match as well. It returns the part of the
            // mapping's name after the first dot, so "person.lastName" yields "lastName" and a
            // name without a dot yields an empty string. It returns null when nothing matches.
            string name;
            string csObjName;
            bool checkForSubType = false;
            if (IsStringSet(subtypeVal))
                checkForSubType = true;

            //check if the structure name exists
            foreach (CSAttribute csEntry in csAttributeMappings)
            {
                if (csEntry.IsStructureType && string.Compare(csEntry.StructureName, paramPropStructName, true) == 0 && string.Compare(csEntry.StructureFieldName, fldName, true) == 0)
                {
                    if (checkForSubType)
                    {
                        //check if the infotype number is the same as what we are looking for
                        if (string.Compare(csEntry.SubType, subtypeVal, true) == 0)
                        {
                            ExtractObjectDotPropertyParts(csEntry.Name, out csObjName, out name);
                            return name;
                        }
                        else
                        {
                            continue;
                        }
                    }
                    else
                    {
                        ExtractObjectDotPropertyParts(csEntry.Name, out csObjName, out name);
                        return name;
                    }

                }
            }

            return null;
        }

        /// <summary>
        /// Gets the un resolved ref parameters. ie. Function calls that wasn't invoked.
        /// </summary>
        /// <param name="alias">The alias.</param>
        /// <param name="aliasRef">The alias ref.</param>
        /// <returns></returns>
        public static Hashtable GetUnResolvedRefParameters(Hashtable alias, Hashtable aliasRef)
        {

            // this hashtable will contain keys to be removed from the execution queue
            ArrayList removeQueue = new ArrayList();

            // loop through all the aliases
            IDictionaryEnumerator enumerator = aliasRef.GetEnumerator();

            // First pass: each reference in aliasRef whose alias (the part before the dot, if
            // there is one) appears in any list in alias is queued as "function:reference".
            // Removal is deferred until the loop ends because a Hashtable cannot be changed while
            // it is enumerated.
            while (enumerator.MoveNext())
            {
                string aliasKey = (string)enumerator.Key;
                ArrayList aliasRefForFunctionName = (ArrayList)enumerator.Value;

                string aliasInfoType, aliasInfoTypeField;
                // get the function name and search on the aliasparameterlist
                // check if the function name contains values
                foreach (string aliasRefNameWithDotProps in aliasRefForFunctionName)
                {
                    aliasInfoType = aliasRefNameWithDotProps;
                    if (aliasRefNameWithDotProps.IndexOf(".") > 0)
                        ExtractObjectDotPropertyParts(aliasRefNameWithDotProps, out aliasInfoType, out aliasInfoTypeField);

                    if (IsItemInAliasParametertList(alias, aliasInfoType) == true)
                    {
                        removeQueue.Add(string.Format("{0}:{1}", aliasKey, aliasRefNameWithDotProps));
                    }
                }
            }

            // Removes the resolved references; a function whose list becomes empty here is dropped
            // at the same time.
            RemoveQueuedFunctionsFromTable(aliasRef, removeQueue);

            removeQueue.Clear();

            enumerator = aliasRef.GetEnumerator();
            // Second pass: drops functions whose lists were already empty on entry, since the
            // first pass never queues them.
            while (enumerator.MoveNext())
            {
                string sKey = (string)enumerator.Key;
                ArrayList listForFunctionType = (ArrayList)enumerator.Value;

                if (listForFunctionType.Count < 1)
                {
                    removeQueue.Add(sKey);
                }

            }

            RemoveQueuedFunctionsFromTable(aliasRef, removeQueue);

            // aliasRef is changed in place and also returned; it now holds only references whose
            // aliases no function supplies.
            return aliasRef;
        }

        /// <summary>
        /// Looks for the item among the aliases of every function in the list, so the result does
        /// not depend on the Hashtable's order.
        /// </summary>
        private static bool IsItemInAliasParametertList(Hashtable aliasParameterList, string itemKey)
        {
            // get all the alias parameterlist
            IDictionaryEnumerator aliasParameterListEnumerator = aliasParameterList.GetEnumerator();

            // Null or empty entries are skipped. Each entry is compared by its part before the
            // dot, ignoring case, so "ADDR.CITY" matches an itemKey of "addr".
            while (aliasParameterListEnumerator.MoveNext())
            {

                ArrayList items = (ArrayList)aliasParameterListEnumerator.Value;

                foreach (string val in items)
                {
                    if (IsStringSet(val))
                    {
                        string aliasInfoType = val;
                        string aliasInfoTypeField = string.Empty;
                        if (val.IndexOf(".") > 0)
                            ExtractObjectDotPropertyParts(val, out aliasInfoType, out aliasInfoTypeField);

                        if (string.Compare(aliasInfoType, itemKey, true) == 0)
                            return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// A key with a colon removes one reference from that function's list, splitting only at
        /// the first colon; a key without a colon removes the whole function entry.
        /// </summary>
        private static void RemoveQueuedFunctionsFromTable(Hashtable contentTable, ArrayList removeQueue)
        {
            if (removeQueue.Count > 0)
            {
                // remove all items found in the removequeue (completed function calls)
                foreach (string key in removeQueue)
                {
                    if (key.IndexOf(":") > 0)
                    {
                        string[] split = key.Split(":".ToCharArray(), 2);

                        string functionName = split[0];
                        string functionCall = split[1];

                        ArrayList arrayFunctionsList = (ArrayList)contentTable[functionName];
                        // ArrayList.Remove drops only the first entry equal to functionCall, using
                        // case-sensitive string equality.
                        arrayFunctionsList.Remove(functionCall);

                        if (arrayFunctionsList.Count < 1)
                            contentTable.Remove(functionName);
                        else
                            contentTable[functionName] = arrayFunctionsList;
                    }
                    else
                        contentTable.Remove(key);
                }
            }
        }

        /// <summary>
        /// Passing no preserved keys disposes and removes every entry.
        /// </summary>
        public static void DisposeAliasTableEntries(Hashtable table)
        {
            DisposeAliasTableEntries(table, null);
        }

        public static void DisposeAliasTableEntries(Hashtable table, ICollection preserveKeys)
        {
            // The keys are copied to an array first, because removing entries while enumerating
            // table.Keys would throw.
            String[] keys = new String[table.Keys.Count];
            table.Keys.CopyTo(keys, 0);

            foreach (String key in keys)
            {
                // Preserved keys are matched ignoring case; a null collection preserves nothing.
                if (StringExistsInCollection(preserveKeys, key) == false)
                {
                    object val = table[key];
                    // The entry is removed before Dispose runs, so the table no longer holds it
                    // even if Dispose throws.
                    table.Remove(key);
                    if (val is IDisposable)
                        ((IDisposable)val).Dispose();
                }
            }
        }

        /// <summary>
        /// Splits at the first dot, so "P0001.ENAME" gives "P0001" and "ENAME" and returns true. It
        /// returns false when there is no dot or the dot comes first, leaving both outputs empty.
        /// "ABC." sets parameterName to "ABC" but still returns false, because the field part is
        /// empty.
        /// </summary>
        public static bool ExtractObjectDotPropertyParts(string aliasName, out string parameterName, out string infotypeField)
        {
            parameterName = string.Empty;
            infotypeField = string.Empty;
            if (IsStringSet(aliasName) == false)
                return false;

            int indexOfDot = aliasName.IndexOf(".");
            if (indexOfDot > 0)
            {
                parameterName = aliasName.Substring(0, indexOfDot);
                infotypeField = aliasName.Substring(indexOfDot + 1);
            }

            if (parameterName.Length > 0 && infotypeField.Length > 0)
                return true;

            return false;
        }

        /// <summary>
        /// Searches the value for a string item value.
        /// </summary>
        /// <param name="arrayList"></param>
        /// <param name="itemName"></param>
        public static bool CheckArrayContainsValue(string[] arrayList, string itemName)
        {
            foreach (string arrayConent in arrayList)
            {
                if (string.Compare(arrayConent, itemName, true) == 0)
                    return true;
            }

            return false;
        }

        public static bool IsStringSet(string searchString)
        {
            // Null and empty both count as unset; a string of only whitespace counts as set.
            if (searchString == null || string.Compare(searchString, string.Empty) == 0)
                return false;
            return true;
        }

        public static bool IsBoolean(string text)
        {
            // Null or empty input throws rather than returning false. Convert.ToBoolean accepts
            // "true" or "false" in any letter case.
            if (IsStringSet(text) == false)
                throw new ArgumentNullException("text");

            try
            {
                Convert.ToBoolean(text);
                return true;
            }
            catch (InvalidCastException)
            {
                return false;
            }
            catch (FormatException)
            {
                return false;
            }

        }

        /// <summary>
        /// Gets the descriptions of the object.
        /// </summary>
        /// <param name="targetObject">The target object.</param>
        /// <returns></returns>
        public static string GetObjectProperty(object targetObject, string propertyName)
        {
            // GetProperty finds public properties by case-sensitive name, and a property whose
            // value is null also yields an empty string.
            PropertyInfo propInfo = targetObject.GetType().GetProperty(propertyName);
            // A number is given as text in the invariant culture; a missing property yields an
            // empty string.
            if (propInfo != null)
                return Convert.ToString(propInfo.GetValue(targetObject, null), System.Globalization.CultureInfo.InvariantCulture);

            return string.Empty;
        }

        private static bool StringExistsInCollection(ICollection collection, string searchKey)
        {
            // A null collection or an unset key never matches. Each element is cast to string, so
            // the collection must hold only strings.
            if (collection == null)
                return false;
            else if (IsStringSet(searchKey) == false)
                return false;

            IEnumerator enumerator = collection.GetEnumerator();
            while (enumerator.MoveNext())
            {
                string name = (string)enumerator.Current;
                if (string.Compare(name, searchKey, true) == 0)
                    return true;

            }
            return false;
        }

        private static string GetTrueStructureName(string structName)
        {
            // remove table suffix
            int structLength = structName.Length;
            // Removes the last TABLE_LENGTH (5) characters, so "AddrTable" becomes "Addr". The
            // name must end in "table", as GetParameterNameFromStructureInfo checks first, or a
            // shorter name throws.
            int extractLength = structLength - SAPMAConstants.TABLE_LENGTH;
            string newStructString = structName.Substring(0, extractLength);

            return newStructString;
        }

        public static unsafe void ZeroStringMemory(string str)
        {
            int lenPwVar = str.Length;

            fixed (char* cPtr = str)
            {
                char* cPtrIterator = cPtr;
                // Writes NUL over the string's characters in place through a pinned pointer. It
                // stops at the string's length or at the first character that is already NUL, so
                // any characters after an embedded NUL keep their values.
                while (*cPtrIterator != '\x0' && cPtrIterator - cPtr < lenPwVar)
                {
                    *cPtrIterator = '\x0';
                    cPtrIterator++;
                }
            }
        }

        /// <summary>
        /// Lowercases the text, splits it on spaces, skips empty parts, capitalises each word's
        /// first letter and joins the words with single spaces, so "  hELLO   world" becomes "Hello
        /// World". An empty input returns an empty string.
        /// </summary>
        public static string StringToProperCase(string text)
        {
            StringBuilder returnValue = new StringBuilder();

            if (text.Length > 0)
            {
                foreach (string part in text.ToLower().Split(' '))
                {
                    string firstLetter;
                    string word = part.Trim();
                    if (word.Length == 0)
                        continue;
                    firstLetter = word[0].ToString().ToUpper();
                    word = firstLetter + word.Substring(1);
                    returnValue.Append(word + " ");
                }
            }
            return returnValue.ToString().Trim();
        }

        #region Helper Methods

        public static char[] GenerateAlphaCharSet(char[] validCharSet)
        {
            // The pattern is case-sensitive and covers only ASCII A to Z, so lowercase and
            // accented letters are dropped; the characters that remain keep their input order.
            Regex rx = new Regex("[A-Z]+");
            ArrayList tmpArray = new ArrayList();

            foreach (char alphaChar in validCharSet)
            {
                if (rx.IsMatch(alphaChar.ToString()))
                    tmpArray.Add(alphaChar);
            }

            //copy
            char[] returnArray = new char[tmpArray.Count];
            tmpArray.CopyTo(returnArray, 0);
            return returnArray;
        }

        public static void DisposeSapObjects(System.Collections.ArrayList items)
        {
            // Takes items from the front until the list is empty, removing each one before
            // disposing it, so the caller's list ends up empty.
            while (items.Count > 0)
            {
                object item = items[0];
                items.Remove(item);

                if (item is System.IDisposable)
                    ((System.IDisposable)item).Dispose();
            }
        }
        #endregion
    }

}
