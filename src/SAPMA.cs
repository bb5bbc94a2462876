using System;
using System.Collections;
using System.Data.OleDb;
using System.Globalization;
using System.IO;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;

using Microsoft.MetadirectoryServices;

using SAP.Connector;

namespace Microsoft.MetadirectoryServices.ERP
{
	/// <summary>
	/// Implements a FIM/Identity Manager MA to a SAP ERP-HCM Database
	/// </summary>
	public class SAPMA : IMAExtensibleFileImport, IMAExtensibleCallExport, IMAPasswordManagement
	{
		private const int DEFAULT_ITERATION_DEPTH_COUNT = 2;

		private ServerInfo _serverInfo;
		private int _codePage;
		private int _searchDepthCount;
		private bool _dayLightSaving;
		private char[] _validCharSet;
		private SAPConfigurationParser _configParser;
		private SAPBindingAgent _sapBindingAgent;
		private NetDateTimeManager _dateMgr;
		private NetDateTimeManager _dateTimeMgr;
		private StreamWriter _importFileStream;
		private PasswordGenerator _passwordGenerator;
		private string _maConfigurationPath = string.Empty;
		private string _maInstanceName = string.Empty;
		private string _tempImportTableName = string.Empty;
		private string _codePageName = string.Empty;
		private string _serverName = string.Empty;
		private string _dateFormat = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
		private string _dateTimeFormat = CultureInfo.CurrentCulture.DateTimeFormat.FullDateTimePattern;
		private string _targetTimeZone = TimeZone.CurrentTimeZone.StandardName;
		private string _inclusionSet = string.Empty;
		private string _exclusionSet = string.Empty;
		private SharedResourceManager _resourceMgr = SharedResourceManager.GetInstance();

		/// <summary>
		/// Creates the management agent and resolves its configuration file path.
		/// </summary>
		public SAPMA()
		{
			_maConfigurationPath = GetMAInstanceConfigurationFilePath();
		}

		#region IMAPasswordManagment implementations

		/// <summary>
		/// Pass the string password to the password filter to begin the change password operation.
		/// </summary>
		/// <param name="csentry">The CSEntry that connect to the cs object who's password needs to be change.</param>
		/// <param name="oldPassword">The old password. </param>
		/// <param name="newPassword">The new password.</param>
		public void ChangePassword(CSEntry csentry, string oldPassword, string newPassword)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Pass the CSEntry of the object to require to change the password of on the next login attempt. 
		/// The connected directory will persist this information.
		/// </summary>
		/// <param name="csentry">CSEntry of the object to require to change the password.</param>
		/// <param name="requireChangeNextLogin">A Boolean value indicating whether a data provider user object is required to change the password 
		/// the next time the password setup utility updates or synchronizes the password.</param>
		public void RequireChangePasswordOnNextLogin(CSEntry csentry, bool requireChangeNextLogin)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Specifies the security level {Secure or UnSecure} between Identity Manager and the Management Agent.
		/// </summary>
		/// <returns>The ConnectionSecurityLevel {Secure or UnSecure} between Identity Manager and the Management Agent.</returns>
		public ConnectionSecurityLevel GetConnectionSecurityLevel()
		{
			return ConnectionSecurityLevel.NotSecure;
		}

		/// <summary>
		/// Encrypt the password and set the Password attribute in the data provider.
		/// </summary>
		/// <param name="csentry">CSEntry containing the object who's password needs to be set.</param>
		/// <param name="newPassword">New password.</param>
		public void SetPassword(CSEntry csentry, string newPassword)
		{
			if (csentry == null)
			{
				throw new ArgumentException(string.Format(_resourceMgr.GetString("MSG_ARGUMENT_PARAMETER_NOT_SET"), "csentry"));
			}

			if (!IsStringSet(newPassword))
			{
				throw new ArgumentException(string.Format(_resourceMgr.GetString("MSG_ARGUMENT_PARAMETER_NOT_SET"), "newPassword"));
			}

			Hashtable aliasTable = new Hashtable();
			CSObjectType objToProccess = null;
			Operation operationToProccess = null;

			try
			{
				// The copy is zeroed in the finally block, so the caller's string is not touched.
				newPassword = string.Copy(newPassword);
				objToProccess = _configParser.ObjectTypes[csentry.ObjectType];

				string opName = "setpassword";
				operationToProccess = objToProccess.Operations[opName];
				if (operationToProccess == null)
				{
					throw new SAPMAException(string.Format(_resourceMgr.GetString("MSG_INVALID_OPERATION"), opName));
				}

				// The password is passed to the configured steps through the alias
				// "<type>.newPassword".
				SetPasswordValueInTable(newPassword, objToProccess.Name, aliasTable);
				SetAnchorValueToTable(csentry, aliasTable);
				aliasTable["ma.currentRuntimeDate"] = _dateMgr.ToString();
				aliasTable["ma.currentRuntimeDateTime"] = _dateTimeMgr.Format(_dateTimeFormat);
				RunExportOperation(objToProccess, operationToProccess, aliasTable, new string[] { }, csentry);
			}
			catch (Exception ex)
			{
				throw new ExtensibleExtensionException(ex.Message);
			}
			finally
			{
				// This runs even when the call fails, so the password copy is cleared on every
				// path.
				SAPMAUtils.ZeroStringMemory(newPassword);
			}
		}

		/// <summary>
		/// Sets the provided password into a password alias in the given alias table.
		/// </summary>
		/// <param name="newPassword">Password to set.</param>
		/// <param name="objectTypeName">Object type whose password is being set.</param>
		/// <param name="aliasTable">Alias Table to hold the newly set password.</param>
		private void SetPasswordValueInTable(string newPassword, string objectTypeName, Hashtable aliasTable)
		{
			string passwordKey = string.Format("{0}.newPassword", objectTypeName);
			aliasTable.Add(passwordKey, newPassword);
		}

		#endregion //IMAPasswordManagment implementations

		#region IMAExtensibleCallExport Members

		/// <summary>
		/// Initialize data that is used for the export operations.
		/// </summary>
		/// <param name="connectTo">Connect To Configuration Parameter set in the FIM/Identity Manager Console.</param>
		/// <param name="user">User to connect to the SAP Server.</param>
		/// <param name="password">Password to connect to SAP Server.</param>
		/// <param name="configParameters">Collection of configuration parameters set from the FIM/Identity Manager Console.</param>
		/// <param name="types">List of objects being exported.</param>
		public void BeginExport(string connectTo, string user, string password, ConfigParameterCollection configParameters, TypeDescriptionCollection types)
		{
			try
			{
				// The copy is cleared both at the end of the try block and in finally, so it is
				// cleared on every path.
				password = string.Copy(password);
				ValidateConnectionParameters(connectTo, user, password);
				_serverName = GetServerNameFromConnecToParam(connectTo);
				_configParser = new SAPConfigurationParser(_maConfigurationPath);
				_serverInfo = _configParser.ServerInformation;
				if (_serverInfo != null)
				{
					RetreiveServerInfoProperties(out _codePage, out _codePageName, out _dateFormat, out _dateTimeFormat, out _targetTimeZone, out _dayLightSaving);
				}
				ParseAdditionalConfigurationParameters(configParameters, out _inclusionSet, out _exclusionSet, out _searchDepthCount);
				_validCharSet = GenerateCharacterSetForCodePage(_codePage, _codePageName);
				ValidateObjectsExistsInConfiguration(types);

				_dateMgr = new NetDateTimeManager(_targetTimeZone, _dateFormat);
				_dateMgr.AdjustForDaylightSavingsTime = _dayLightSaving;
				_dateTimeMgr = new NetDateTimeManager(_targetTimeZone, _dateTimeFormat);
				_dateTimeMgr.AdjustForDaylightSavingsTime = _dayLightSaving;

				_sapBindingAgent = new SAPBindingAgent(_configParser, _maInstanceName, connectTo, user, password);
				// The agent object is kept even when the connection fails, so EndExport still
				// tries to disconnect it.
				if (_sapBindingAgent.IsConnected == false)
				{
					throw new ServerDownException(_resourceMgr.GetString("MSG_CONNECTION_TO_SAP_FAILED"));
				}

				string passPolicy;
				int passMinLen;
				int passMaxLen;
				RetreiveServerPasswordProperties(out passMinLen, out passMaxLen, out passPolicy);
				
				// The generator uses the code page character set after inclusion or exclusion
				// filtering, and the lengths and policy from the server settings.
				_passwordGenerator = new PasswordGenerator(passMinLen, passMaxLen, _validCharSet, passPolicy);
				SAPMAUtils.ZeroStringMemory(password);
			}
			catch (Exception ex)
			{
				if ((ex is NullReferenceException) ||
					(ex is ServerDownException))
				{
					throw;
				}
				throw new ExtensibleExtensionException(ex.Message);
			}
			finally
			{
				SAPMAUtils.ZeroStringMemory(password);
			}
		}

		/// <summary>
		/// Exports a CSEntry data to the SAP system using the provided BAPI operations.
		/// </summary>
		/// <param name="modificationType">Modification Type.  One of {Add, Delete, Replace}.</param>
		/// <param name="changedAttributes">Changed Attributes in CSEntry.</param>
		/// <param name="csentry">CSOEntry object.</param>
		public void ExportEntry(ModificationType modificationType, string[] changedAttributes, CSEntry csentry)
		{
			if (changedAttributes == null)
			{
				throw new ArgumentNullException("changedAttributes");
			}

			if (csentry == null)
			{
				throw new ArgumentNullException("csentry");
			}

			// Reset Alias Table					
			Hashtable aliasTable = new Hashtable();
			CSObjectType objToProccess = null;
			Operation operationToProccess = null;

			try
			{
				// Read current object definition (Person, Position) based on the csentry.
				objToProccess = _configParser.ObjectTypes[csentry.ObjectType];

				// Verify object's Anchor exist in Connector Entry before processing
				if (csentry[objToProccess.Anchor].IsPresent == false)
				{
					throw new AttributeNotPresentException(objToProccess.Anchor);
				}
				
				// Connect to SAP if disconnected
				if (_sapBindingAgent.IsConnected == false)
				{
					_sapBindingAgent.Connect();
				}

				string opName = string.Empty;
				switch (modificationType)
				{
					case ModificationType.Add:
					{ 
						// If modification is Add, then User is being Created
						opName = "add";
						break;
					}

					case ModificationType.Delete:
					{
						opName = "delete";
						SetAnchorValueToTable(csentry, aliasTable);
						break;
					}

					case ModificationType.Replace:
					{
						// If modification type is Replace, then attributes need to be Updated
						opName = "replace";
						SetAnchorValueToTable(csentry, aliasTable);
						break;
					}

					default:
					{
						throw new SAPMAException(_resourceMgr.GetString("MSG_MODIFICATION_TYPE_NOT_SUPPORTED"));
					}
				}

				operationToProccess = objToProccess.Operations[opName];
				if (operationToProccess == null)
				{
					throw new SAPMAException(_resourceMgr.GetString("MSG_MODIFICATION_TYPE_NOT_SUPPORTED"));
				}

				// Add system variables
				aliasTable["ma.currentRuntimeDate"] = _dateMgr.ToString();
				aliasTable["ma.currentRuntimeDateTime"] = _dateTimeMgr.Format(_dateTimeFormat);
				// A new password is generated for every exported entry, whether or not a step uses
				// it.
				aliasTable["ma.runtimeGeneratedPassword"] = _passwordGenerator.GeneratePassword();

				RunExportOperation(objToProccess, operationToProccess, aliasTable, changedAttributes, csentry);
			}
			catch (Exception ex)
			{
				// These are passed on unchanged so the engine handles them itself; the other types
				// below are wrapped.
				if ((ex is AttributeNotPresentException) ||
					(ex is NullReferenceException) ||
					(ex is ExtensibleExtensionException) ||
					(ex is ServerDownException))
				{
					throw;
				}

				// Errors from SAP and from the data fail only this entry; any other error fails
				// the export as a whole.
				if ((ex is SAPMAException) ||
					(ex is SAPAgentException) ||
					(ex is UnexpectedDataException) || 
					(ex is RfcAbapException))
				{
					throw new EntryExportException(ex.ToString());
				}
				else
				{
					throw new FatalEntryExportException(ex.ToString());
				}
			}
			finally
			{
				// The alias table is disposed after every entry so SAP objects do not pile up over
				// a long export.
				SAPMAUtils.DisposeAliasTableEntries(aliasTable);
				if (_sapBindingAgent != null)
				{
					// Release Bapi Comm Elements - Client Connection Object is kept for multiple uses
					_sapBindingAgent.ReleaseObjects();
				}

				aliasTable = null;
			}
		}

		/// <summary>
		/// Cleanup global resources
		/// </summary>
		public void EndExport()
		{
			if (_sapBindingAgent != null)
			{
				_sapBindingAgent.Disconnect();
				_sapBindingAgent = null;
			}
		}

		#endregion

		#region Connection Members

		/// <summary>
		/// Opens a connection to the SAP Server.
		/// </summary>
		/// <param name="connectTo">Connect To Configuration Parameter set in the FIM/Identity Manager Console.</param>
		/// <param name="user">User to connect to the SAP Server.</param>
		/// <param name="password">Password to connect to SAP Server.</param>
		public void BeginConnectionToServer(string connectTo, string user, string password)
		{
			try
			{
				// The password is copied before the parameters are checked, so the finally block
				// zeroes this copy and not the caller's string.
				password = string.Copy(password);
				ValidateConnectionParameters(connectTo, user, password);
				_configParser = new SAPConfigurationParser(_maConfigurationPath);
				// The date aliases of the password steps use the server's formats and time zone,
				// as in export.
				_serverInfo = _configParser.ServerInformation;
				if (_serverInfo != null)
				{
					RetreiveServerInfoProperties(out _codePage, out _codePageName, out _dateFormat, out _dateTimeFormat, out _targetTimeZone, out _dayLightSaving);
				}
				_dateMgr = new NetDateTimeManager(_targetTimeZone, _dateFormat);
				_dateMgr.AdjustForDaylightSavingsTime = _dayLightSaving;
				_dateTimeMgr = new NetDateTimeManager(_targetTimeZone, _dateTimeFormat);
				_dateTimeMgr.AdjustForDaylightSavingsTime = _dayLightSaving;
				_sapBindingAgent = new SAPBindingAgent(_configParser, _maInstanceName, connectTo, user, password);
				if (_sapBindingAgent.IsConnected == false)
				{
					throw new ServerDownException(_resourceMgr.GetString("MSG_CONNECTION_TO_SAP_FAILED"));
				}
			}
			catch (ServerDownException serverDownEx)
			{
				// This wraps the exception again so the message contains the full details of the
				// first one.
				throw new ServerDownException(serverDownEx.ToString());
			}
			catch (Exception ex)
			{
				throw new ExtensibleExtensionException(ex.Message);
			}
			finally
			{
				SAPMAUtils.ZeroStringMemory(password);
			}
		}

		/// <summary>
		/// Closes the connection to the SAP Server.
		/// </summary>
		public void EndConnectionToServer()
		{
			if (_sapBindingAgent != null)
			{
				_sapBindingAgent.Disconnect();
			}
		}

		#endregion

		#region IMAExtensibleFileImport members
		/// <summary>
		/// Reads data from the SAP Server and writes it to a file in the format defined by the File Import MA framework.
		/// </summary>
		/// <param name="fileName">Name of the file that will contain the data read in by this method.</param>
		/// <param name="connectTo">Data from the Connect To field in the management agent Configure page in the FIM/Identity Manager Console.</param>
		/// <param name="user">Data from the User field in the management agent Configure page in the FIM/Identity Manager Console.</param>
		/// <param name="password">Data from the Password field in the management agent Configure page in the FIM/Identity Manager Console.</param>
		/// <param name="configParameters">Other configuration parameters from the management agent Configure page in the FIM/Identity Manager Console.</param>
		/// <param name="fFullImport">Indicates whether the method is to generate a full or delta import file. true if it is a full import file, false if it is a delta import file.</param>
		/// <param name="types">List of objects being imported</param>
		/// <param name="customData">Contains custom information about this management agent. You can save checkpoint data from here between operation calls.</param>
		public void GenerateImportFile(string fileName, string connectTo, string user, string password, ConfigParameterCollection configParameters, bool fFullImport, TypeDescriptionCollection types, ref string customData)
		{
			CSObjectType objToProccess = null;
			Operation operationToProccess = null;
			ImportDBManager importTable = null;
			string opName = string.Empty;
			string tempTableFilePath = string.Empty;
			// The password is copied so that zeroing it at the end clears this copy and not the
			// caller's string.
			password = string.Copy(password);

			try
			{
				ValidateConnectionParameters(connectTo, user, password);
				_serverName = GetServerNameFromConnecToParam(connectTo);
				_importFileStream = CreateMAImportFile(fileName);
				_configParser = new SAPConfigurationParser(_maConfigurationPath);
				_serverInfo = _configParser.ServerInformation;

				Hashtable aliasTable = null;
				AppSettingsParser customDataParser = new AppSettingsParser(customData);

				if (_serverInfo != null)
				{
					RetreiveServerInfoProperties(out _codePage, out _codePageName, out _dateFormat, out _dateTimeFormat, out _targetTimeZone, out _dayLightSaving);
				}

				ParseAdditionalConfigurationParameters(configParameters, out _inclusionSet, out _exclusionSet, out _searchDepthCount);
				_validCharSet = GenerateCharacterSetForCodePage(_codePage, _codePageName);
				ValidateObjectsExistsInConfiguration(types);

				_dateMgr = new NetDateTimeManager(_targetTimeZone, _dateFormat);
				_dateMgr.AdjustForDaylightSavingsTime = _dayLightSaving;
				_dateTimeMgr = new NetDateTimeManager(_targetTimeZone, _dateTimeFormat);
				_dateTimeMgr.AdjustForDaylightSavingsTime = _dayLightSaving;

				if (fFullImport)
				{
					opName = "full";
				}
				else
				{
					opName = "delta";
				}

				_sapBindingAgent = new SAPBindingAgent(_configParser, _maInstanceName, connectTo, user, password);
				if (_sapBindingAgent.IsConnected == false)
				{
					throw new ServerDownException(_resourceMgr.GetString("MSG_CONNECTION_TO_SAP_FAILED"));
				}

				int typesMapCount = 0;

				// Instatiate File Import DB Manager to Store SAP Objects/Alias Mappings, and incrementally write them
				// to the MA Import File.
				//
				// This mechanism was implemented to allow Management Agent to run for long perios of time in a scenario
				// where each object attribute in each object depends on an external system call to SAP to return information.
				// This method allows each object to be processed incrementally, and write its values to the Import File,
				// rather than build massive in-memory lists which could cause OutOfMemory bugs.
				importTable = SAPMAUtils.CreateImportDBManager(fileName, out tempTableFilePath);
				// Duplicate rows are ignored instead of stopping the import, since the same value
				// can arrive from several steps.
				importTable.IgnoreDuplicateRecordException = true;

				// GenerateImportFile is called for each object type implemented in configuration.
				// These objects are processed based on the order that they show up in the configuration file.
				foreach (TypeDescription type in types)
				{
					objToProccess = _configParser.ObjectTypes[type.Name];

					// Reset Alias Table
					aliasTable = new Hashtable(); 

					// Verify Object is implemented within Configuration
					if (objToProccess != null)
					{
						// The run's start is saved as the checkpoint, so the next delta picks up
						// changes made during this run.
						string runStartTime = _dateTimeMgr.ToString();
						aliasTable["ma.currentRuntimeDate"] = _dateMgr.NowString();
						aliasTable["ma.currentRuntimeDateTime"] = _dateTimeMgr.Format(_dateTimeFormat);

						// If Delta Run, retrieve last Run Time.
						// This is used in Delta Subroutines to pick up Changes from last DIS Run.
						if (string.Compare(opName, "delta", true) == 0)
						{
							// The saved date of the previous run is what the delta steps receive.
							string lastUpdateValue = GetLastImportDateUTC(customDataParser, objToProccess.Name);
							
							if (IsStringSet(lastUpdateValue) == false)
							{
								// A delta run without a stored date from an earlier full import
								// stops the run.
								throw new SAPMAException(_resourceMgr.GetString("MSG_RUN_FULL_BEFOR_DELTA"));
							}

							aliasTable["ma.lastrundate"] = lastUpdateValue;
						}

						// Create Temporary Table to Store Import Values
						// Table Name uses convention ImportedObjectTypes. All tables use this convention
						// in order to make it simple to iterate over them.
						_tempImportTableName = string.Format("Imported{0}s", SAPMAUtils.StringToProperCase(objToProccess.Name));
						SAPMAUtils.CreateImportTable(importTable, _tempImportTableName);
						operationToProccess = objToProccess.Operations[opName];
						if (operationToProccess == null)
						{
							throw new SAPMAException(_resourceMgr.GetString("MSG_IMPORT_OP_UNSUPPORTED"));
						}
						
						RunImportOperation(objToProccess, operationToProccess, aliasTable, importTable);
						// The first type written gets no blank line in front of it, so the file
						// does not start with an empty line.
						WriteImportTableToFileStream(importTable, objToProccess.Name, typesMapCount == 0);
						// The checkpoint is set only after the file has been written, so a failed
						// type keeps its old date.
						aliasTable["ma.lastrundate"] = runStartTime;
						SetLastImportDateUTC(customDataParser, objToProccess.Name, aliasTable);

						// Drop Temporaty Import Table
						importTable.DropTable(_tempImportTableName);
						_tempImportTableName = string.Empty;

						typesMapCount++;
					} //object is defined.

					SAPMAUtils.DisposeAliasTableEntries(aliasTable);
					aliasTable = null;
				} //each object in configuration.
				
				//Update Custom Data in FIM/Identity Manager Engine
				customData = customDataParser.Xml;

				//Cleanup Import DB Resources
				importTable.Close();
			}
			catch (Exception ex)
			{
				//Just allow standard exceptions to be uncached..they matter to the operation of the SAPMA (NullReferenceException)
				//MA Handling Exceptions
				if ((ex is NullReferenceException) ||
					(ex is ServerDownException) ||
					(ex is IOException))
				{
					throw;
				} //ExtensibleFileImportException- This exception is more general and prevents an operation from succeeding and was probably thrown by the server.
				else
				{
					throw new ExtensibleExtensionException(ex.Message);
				}
			}
			finally
			{
				// Clean-up Resources
				if (_sapBindingAgent != null)
				{
					_sapBindingAgent.Disconnect();
				}

				if (_importFileStream != null)
				{
					_importFileStream.Close();
				}

				if (importTable != null)
				{
					importTable.Dispose();
					importTable = null;
				}

				SAPMAUtils.ZeroStringMemory(password);
			}
		}

		/// <summary>
		/// Runs an operation on the SAP System
		/// </summary>
		/// <param name="currentObj">Object being proccessed</param>
		/// <param name="currentOperation">Operation action to proccess</param>
		/// <param name="aliasTable">Alias Table to update with popuated values</param>
		/// <param name="importTable">Database to store values for import in Import File</param>
		private void RunImportOperation(CSObjectType currentObj, Operation currentOperation, Hashtable aliasTable, ImportDBManager importTable)
		{
			int loopLength = 0;
			string loopVariableName = string.Empty;
			// When a step refers to an array in the alias table, the operation runs once for each
			// element, with the alias holding that one element.
			if (GetOperationLoopInfo(currentOperation, aliasTable, out loopLength, out loopVariableName))
			{
				Hashtable loopVal = new Hashtable();
				// The whole array is held aside because the alias is overwritten with one element
				// on every pass.
				loopVal[loopVariableName] = aliasTable[loopVariableName];

				if (loopLength > 0)
				{					
					// Keys present before the loop are kept so each pass removes only what it
					// added.
					string[] hashTableKeys = new string[aliasTable.Keys.Count];
					aliasTable.Keys.CopyTo(hashTableKeys, 0);

					for (int i = 0; i < loopLength; i++)
					{
						// The alias is assumed to hold an object array here; any other array type
						// fails on this cast.
						object loopValue = ((object[])loopVal[loopVariableName])[i];
						aliasTable[loopVariableName] = loopValue;
						RunImportOperationSteps(currentObj, currentOperation, aliasTable, importTable, null);
						SAPMAUtils.DisposeAliasTableEntries(aliasTable, hashTableKeys);
					}

					// The full array is put back after the loop so later steps see the array, not
					// its last element.
					aliasTable[loopVariableName] = loopVal[loopVariableName];
				}
			} //if OperationSteps contain an object which was returned in a Func.
			else
			{
				RunImportOperationSteps(currentObj, currentOperation, aliasTable, importTable, null);
			}
		}

		/// <summary>
		/// Runs steps within the specified operation
		/// </summary>
		/// <param name="currentObj">Current Object being proccessed</param>
		/// <param name="currentOperation">Operation being proccessed</param>
		/// <param name="aliasTable">Alias Table to accept new values</param>
		/// <param name="importTable">Database to store values for import in Import File</param>
		/// <param name="steps">OPTIONAL - Execution Steps to process.  Primarily used for Paginated Search</param>
		private void RunImportOperationSteps(CSObjectType currentObj, Operation currentOperation, Hashtable aliasTable, ImportDBManager importTable, ArrayList steps)
		{
			ArrayList executionSteps = null;
			if (steps != null)
			{
				executionSteps = steps;
			}
			else
			{
				executionSteps = currentOperation.ExecutionSteps;
			}

			// An operation with no steps does nothing; this also ends recursion through empty
			// sub-operations.
			if (executionSteps.Count < 1)
			{
				return;
			}

			//This code was implemented to support paginated steps which occurr after the paginated function
			//in the list of steps to proccess.
			ArrayList processedSteps = new ArrayList();

			//This method processes paginated information by looking for FunctionRefs and operations in current
			//list of steps.  Sub operations have to be processed outside of current paginated function and use the main
			//steps list as a source of information
			foreach (object currentOperationStep in executionSteps)
			{
				// A step already run as part of a paginated function is skipped so it does not run
				// a second time without a segment filter.
				if (processedSteps.Contains(currentOperationStep))
				{
					continue;
				}

				//If step is a FunctionRefence then run it through (make sure search is not paginated function)
				if (currentOperationStep is FunctionRef)
				{
					FunctionRef nextFuncRef = currentOperationStep as FunctionRef;
					FunctionDef nextFuncDef = _configParser.GetFunctionDef(nextFuncRef.Name);

					string paramName = string.Empty;
					bool isPaginated = IsFunctionPaginated(nextFuncDef, nextFuncRef, out paramName);
					if (isPaginated)
					{
						// Steps tied to the paginated function are marked as processed here, so
						// the outer loop skips them and they run only inside each segment.
						processedSteps = SAPMAUtils.GetRelatedOperationSteps(currentOperationStep, currentOperation.ExecutionSteps, false);
						RunImportFunctionInSegments(currentObj, currentOperation, nextFuncDef, nextFuncRef.ParamAssignments, aliasTable, importTable, paramName, processedSteps);
					}
					else
					{
						RunImportFunction(currentObj, currentOperation, nextFuncDef, nextFuncRef.ParamAssignments, aliasTable, importTable);
					}

				} //if step was a function reference
				else if (currentOperationStep is string)
				{
					// Runtime date aliases are refreshed before each sub-operation so that it sees
					// the current time.
					aliasTable["ma.currentRuntimeDate"] = _dateMgr.NowString();
					aliasTable["ma.currentRuntimeDateTime"] = _dateTimeMgr.Format(_dateTimeFormat);

					//Else it is an operation step
					string subOperation = currentOperationStep as string;
					// A string step names another operation on the same object type and is run
					// recursively with the same alias table.
					RunImportOperation(currentObj, currentObj.Operations[subOperation], aliasTable, importTable);
				}
				else
				{
					// A step that is neither a function reference nor a string cannot be run, so
					// the whole import fails.
					throw new SAPMAException(string.Format(_resourceMgr.GetString("MSG_INVALID_OPERATION"), currentOperationStep.ToString()));
				}
			} //each step in operation
		}

		/// <summary>
		/// Runs an import function against the SAP System
		/// </summary>
		/// <param name="currentObj">Object being proccessed</param>
		/// <param name="currentOperation">Operation being proccessed</param>
		/// <param name="bapiFunctionDef">Function Definition in configuration</param>
		/// <param name="aliasParameters">Reference Parameters to pass to function</param>
		/// <param name="aliasTable">Alias Table to implement new variables to</param>
		/// <param name="importTable">Database to store values for import in Import File</param>
		private void RunImportFunction(CSObjectType currentObj, Operation currentOperation, FunctionDef bapiFunctionDef, Params aliasParameters, Hashtable aliasTable, ImportDBManager importTable)
		{
			_sapBindingAgent.InitializeBapi(bapiFunctionDef, aliasTable);
			SetBapiParametersFromRefParam(aliasParameters, aliasTable, null, null);
			_sapBindingAgent.InvokeBapi(true, false);

			ProcessBapiReturnParameters(bapiFunctionDef, aliasParameters, aliasTable);
			ImportMappedAttributesInAliasTable(currentOperation.CSAttributes, aliasTable, importTable, currentObj.Anchor);
		}

		/// <summary>
		/// Runs an import function against the SAP System in segments - This Method implements pagination support for ImportOperations
		/// </summary>
		/// <param name="currentObj">Object being proccessed</param>
		/// <param name="currentOperation">Operation being proccessed</param>
		/// <param name="bapiFunctionDef">Function Definition in configuration</param>
		/// <param name="functionRefParams">Reference Parameters to pass to function</param>
		/// <param name="aliasTable">Alias Table to implement new variables to</param>
		/// <param name="importTable">Database to store values for import in Import File</param>
		/// <param name="wildCardParamName">Parameter which uses WildCard Filter</param>
		/// <param name="steps">Operation Steps to run outside of function, and within import function call</param>
		private void RunImportFunctionInSegments(CSObjectType currentObj, Operation currentOperation, FunctionDef bapiFunctionDef, Params functionRefParams, Hashtable aliasTable, ImportDBManager importTable, string wildCardParamName, ArrayList steps)
		{			
			// The wildcard parameter is changed in place for each segment and put back after the
			// loop, so the operation definition keeps its configured filter for later runs.
			Param wildCardParam = functionRefParams[wildCardParamName];
			string currentFilter = wildCardParam.Value;

			ArrayList filterSegments = GenerateFilterSegments(currentFilter);
			// The keys present before the loop are recorded so that each segment can drop only the
			// aliases it added and keep the values from outside the loop.
			string[] hashTableKeys = new string[aliasTable.Keys.Count];
			aliasTable.Keys.CopyTo(hashTableKeys, 0);

			foreach (string segment in filterSegments)
			{
				// The function is initialized again for every segment so parameters and results
				// from the previous segment are not carried over.
				_sapBindingAgent.InitializeBapi(bapiFunctionDef, aliasTable);
				wildCardParam.Value = segment;
				functionRefParams[wildCardParamName] = wildCardParam;
				SetBapiParametersFromRefParam(functionRefParams, aliasTable, null, null);
				_sapBindingAgent.InvokeBapi(true, false);

				ProcessBapiReturnParameters(bapiFunctionDef, functionRefParams, aliasTable);
				ImportMappedAttributesInAliasTable(currentOperation.CSAttributes, aliasTable, importTable, currentObj.Anchor);

				// Steps that depend on this paginated function run once per segment, using the
				// aliases that segment has just filled in.
				if (steps != null && steps.Count > 0)
				{
					RunImportOperationSteps(currentObj, currentOperation, aliasTable, importTable, steps);
				}
				
				// Aliases added by this segment are removed before the next one, so a segment with
				// no results never reuses the previous segment's values.
				SAPMAUtils.DisposeAliasTableEntries(aliasTable, hashTableKeys);
			} //while we still have segments to process.

			//Revert Back to Original Paginated Argument
			wildCardParam.Value = currentFilter;
			functionRefParams[wildCardParamName] = wildCardParam;
			// Function objects are released only after all segments have finished, not after each
			// one.
			_sapBindingAgent.ReleaseObjects();
		}

		/// <summary>
		/// Given the code page, generates an array of all bounded characters for a code page
		/// </summary>
		/// <param name="codePage">Code Page</param>
		/// <param name="codePageName">Name of Code Page</param>
		/// <returns>An array of valid characters represented by a code page</returns>
		private char[] GenerateCharacterSetForCodePage(int codePage, string codePageName)
		{
			char[] validCharacters;
			// This checks the field _codePage, not the parameter; a zero code page falls back to
			// lookup by name.
			if (_codePage != 0)
			{
				validCharacters = CodePageCharacterSetUtils.GetValidCharacters(codePage);
			}
			else
			{
				validCharacters = CodePageCharacterSetUtils.GetValidCharacters(codePageName);
			}

			//Generated set contains non-printable and white space characters.
			//Lets remove them.
			validCharacters = CodePageCharacterSetUtils.RemoveNonPrintableAndWhiteSpaceFromCharacterSet(validCharacters);

			// When both are set, exclusion wins and the inclusion pattern is ignored.
			if (IsStringSet(_exclusionSet))
			{
				// A backslash in the pattern is rejected, so character classes must be written
				// without escapes.
				if (_exclusionSet.IndexOf("\\") >= 0)
				{
					throw new SAPMAException(_resourceMgr.GetString("MSG_REGEX_FORMAT_ERROR"));
				}

				//Character Set Exclusion
				validCharacters = CodePageCharacterSetUtils.RefineCharacterSet(validCharacters, new Regex(_exclusionSet), true);
			}
			else if (IsStringSet(_inclusionSet))
			{
				//Character Set Inclusion
				if (_inclusionSet.IndexOf("\\") >= 0)
				{
					throw new SAPMAException(_resourceMgr.GetString("MSG_REGEX_FORMAT_ERROR"));
				}

				validCharacters = CodePageCharacterSetUtils.RefineCharacterSet(validCharacters, new Regex(_inclusionSet), false);
			}

			return validCharacters;
		}

		/// <summary>
		/// Generates a sequence of alphabets using the input string, given the current valid character set and
		/// iteration depth level.
		/// </summary>
		/// <param name="currentFilter">Sequence of characters to prefix to all generated characters</param>
		/// <returns>Returns an array segmented alphabet strings</returns>
		private ArrayList GenerateFilterSegments(string currentFilter)
		{
			string prefixString = string.Empty;
			string suffixString = string.Empty;

			//The prefix will be everything thats not currently '*'.
			int prefixIndex = currentFilter.IndexOf("*");
			// With no "*" in the filter both prefix and suffix stay empty and the generated
			// segments are used unchanged.
			if (prefixIndex >= 0 && prefixIndex < currentFilter.Length)
			{
				prefixString = currentFilter.Substring(0, prefixIndex);
				// Only a single "*" is kept as the suffix, so any text after the first wildcard is
				// dropped. Example: "AB*X" gives prefix "AB" and suffix "*".
				suffixString = currentFilter.Substring(prefixIndex, "*".Length);
			}
			
			// The search list is built only from the valid character set and depth; the configured
			// filter contributes just its prefix and the "*" suffix afterwards.
			ArrayList filterSet = BuildPaginatedSearchList(null, _searchDepthCount);
			FixupPaginatedSearchList(filterSet, prefixString, suffixString);
			return filterSet;
		}

		/// <summary>
		/// Builds a list of prefix strings using the valid character set and iteration depth count.
		/// This function is recursive and generates strings combinatorially; by comparing previous lists
		/// with the character set every time it is called.
		/// </summary>
		/// <param name="prevList">Previous list to compare to character set</param>
		/// <param name="depthCount">Iteration depth count</param>
		/// <returns>Returns a paginated list of search strings</returns>
		private ArrayList BuildPaginatedSearchList(ArrayList prevList, int depthCount)
		{
			ArrayList builtFilterList = new ArrayList();
			// A depth below 1, including zero or a negative configured value, yields an empty list
			// and so no paginated calls.
			if (depthCount < 1)
			{
				return builtFilterList;
			}

			// An empty character set yields no segments, so a paginated function is then never
			// called at all.
			if (_validCharSet.Length < 1)
			{
				return builtFilterList;
			}

			// Each recursion step replaces every entry of the previous list with that entry
			// followed by each valid character. Example: set {A,B} at depth 2 gives A, B and then
			// AA, AB, BA, BB.
			if (prevList != null)
			{
				builtFilterList = prevList.Clone() as ArrayList;
				for (int i = 0; i < prevList.Count; i++)
				{
					for (int j = 0; j < _validCharSet.Length; j++)
					{
						builtFilterList.Add(string.Concat(prevList[i].ToString(), _validCharSet[j].ToString()));
					}
				}

				// The clone copied the shorter previous entries to the front of the list; removing
				// them leaves only the extended strings, so one depth never mixes lengths.
				builtFilterList.RemoveRange(0, prevList.Count);
			}
			else
			{
				// This check runs only on the first call (prevList is null), so the limits apply
				// once to the whole build and not to each level.
				if (depthCount > 100)
				{
					//Exponential Casting Error
					throw new SAPMAException(_resourceMgr.GetString("MSG_PAGINATION_CHARACTERSET_TOO_LARGE"));
				}

				// The final list holds charset length raised to the depth entries. Example: 62
				// characters at depth 2 gives 3844 segments, and at depth 3 gives 238328, which is
				// over the 64000 limit and throws.
				double prospectiveListCount = Math.Pow(_validCharSet.Length, depthCount);
				if (prospectiveListCount > 64000)
				{
					//Out of Memory Error - varies based on the hardware this is running on - This error should be
					//reconfigured based on hardware capacity (memory)
					throw new SAPMAException(_resourceMgr.GetString("MSG_PAGINATION_CHARACTERSET_TOO_LARGE"));
				}

				builtFilterList = new ArrayList();
				for (int i = 0; i < _validCharSet.Length; i++)
				{
					builtFilterList.Add(_validCharSet[i].ToString());
				}
			}

			// The depth is counted down once per level, so the recursion ends after depthCount
			// levels in total.
			depthCount -= 1;
			if (depthCount > 0)
			{
				builtFilterList = BuildPaginatedSearchList(builtFilterList, depthCount);
			}

			return builtFilterList;
		}

		/// <summary>
		/// Prefixes all entries in the search list with a prefix value and suffix value.
		/// </summary>
		/// <param name="list">List to Modifyy</param>
		private void FixupPaginatedSearchList(ArrayList list, string prefixString, string suffixString)
		{
			if (list.Count < 1)
			{
				return;
			}

			// When the filter had no "*" there is nothing to add and the list is returned as
			// built.
			if (IsStringSet(prefixString) == false && IsStringSet(suffixString) == false)
			{
				return;
			}

			for (int i = 0; i < list.Count; i++)
			{
				// Each segment becomes prefix + generated characters + suffix. Example: prefix
				// "AB", suffix "*" and segment "C" give "ABC*".
				list[i] = string.Format("{0}{1}{2}", prefixString, list[i], suffixString);
			}
		}

		/// <summary>
		/// Parses additional configuration parameters in the FIM/Identity Manager UI.  Supports
		/// 1. Character Set Inclusion/Exclusion
		/// 2. Paginated Query Iteration Depth (Legacy)
		/// </summary>
		private void ParseAdditionalConfigurationParameters(ConfigParameterCollection configParameters, out string inclusionRegEx, out string exlusionRegEx, out int depthCount)
		{
			inclusionRegEx = string.Empty;
			exlusionRegEx = string.Empty;
			depthCount = DEFAULT_ITERATION_DEPTH_COUNT;

			foreach (ConfigParameter entry in configParameters)
			{
				//Character Set Exclusion/Inclusion
				if ((string.Compare(entry.Name, "characterSet", true) == 0) &&
					(IsStringSet(entry.Value)))
				{
					//Smart Detect
					string entryValueLower = entry.Value.ToLower();
					// A value starting with "exclude" or "include" sets that mode; any other value
					// is taken as an inclusion pattern as it stands.
					if (entryValueLower.StartsWith("exclude"))
					{
						exlusionRegEx = entry.Value.Substring("exclude".Length).Trim();
					} //Force Exclude
					else if (entryValueLower.StartsWith("include"))
					{
						inclusionRegEx = entry.Value.Substring("include".Length).Trim();
					} //Force Include
					else
					{
						inclusionRegEx = entry.Value;
					}
				} //Character Set Exclusion/Inclusion Proccessing

				//Paginated Iteration Depth Count
				if ((string.Compare(entry.Name, "iterationDepthCount", true) == 0) &&
					(IsStringSet(entry.Value)))
				{
					try
					{
						// A value that is not a number falls back to the default depth; an
						// overflowing number throws OverflowException, which is not caught here.
						depthCount = Int32.Parse(entry.Value);
					}
					catch (FormatException)
					{
						//Set back to default
						depthCount = DEFAULT_ITERATION_DEPTH_COUNT;
					}
				}
			}
		}

		/// <summary>
		/// Tests a function information to see wethe Filter is a WildCard value (Paginated)
		/// </summary>
		/// <param name="function">Function Definintion in configuration</param>
		/// <param name="functionRef">Function Reference - one occurrence of a function</param>
		/// <param name="filterParam">Name of parameter which defines WildCard Search Filter</param>
		/// <returns>Returns True if WildCard Filter url is detected, false otherwise</returns>
		private bool IsFunctionPaginated(FunctionDef function, FunctionRef functionRef, out string filterParam)
		{
			filterParam = string.Empty;
			// Only the function definition is checked; the functionRef argument does not change
			// the result.
			foreach (FunctionParamDef funcParam in function.Parameters)
			{
				// The first parameter marked for paginated search is used; any others are ignored.
				if ((funcParam != null) && (funcParam.IsPaginateSearch))
				{
					filterParam = funcParam.Name;
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Used to decipher loop information from alias table and operation collection
		///	by trying to determine which function references require an array (since they
		///	are dependent on a loop in the SAP Ecosystem), and iterates onward freom there.
		/// </summary>
		/// <param name="currentOperation">Current Operation to proccess</param>
		/// <param name="aliasTable">Alias table to proccess</param>
		/// <param name="itemsCount">Output Loop - The amount of objects that were found to be Arrays</param>
		/// <param name="loopVariableName">Output Loop - Name of object found to be Array</param>
		/// <returns>True if loop arrays were found, false if they were not foind</returns>
		public bool GetOperationLoopInfo(Operation currentOperation, Hashtable aliasTable, out int itemsCount, out string loopVariableName)
		{
			if (currentOperation == null)
			{
				throw new ArgumentNullException("currentOperation");
			}

			if (aliasTable == null)
			{
				throw new ArgumentNullException("aliasTable");
			}

			itemsCount = 0;
			loopVariableName = string.Empty;

			//Create FuncRef table with all alias table references as keys
			Hashtable FuncRefAliasRefLookupTable = new Hashtable();

			//Hashmap for FuncRef - AliasRef.  Using this instead of Param Array because we might
			//need some logic to distinguish where these parameters go in the parameter order
			//of the function.
			Hashtable FuncRefParamOrderMap = new Hashtable();

			//Loop through operation, and fetch referenced variables using function mapping
			foreach (object currentOperationStep in currentOperation.ExecutionSteps)
			{
				// A null step ends the search and reports that there is no loop, even when later
				// steps would have given one.
				if (currentOperationStep == null)
				{
					return false;
				}

				FunctionRef currentOperationStepAsFuncRef = currentOperationStep as FunctionRef;
				if (currentOperationStepAsFuncRef != null)
				{
					ArrayList funcRefAliasRefList = new ArrayList();
					ArrayList funcRefOrderedParamList = new ArrayList();
					foreach (Param funcParam in currentOperationStepAsFuncRef.ParamAssignments)
					{
						if (funcParam.IsRef)
						{
							funcRefAliasRefList.Add(funcParam.Alias);
						}
						else
						{
							funcRefOrderedParamList.Add(funcParam.Alias);
						}
					}

					// The step's position joins the function name in the key, so an operation may
					// refer to the same function twice and both steps count.
					string stepKey = string.Format("{0} {1}", currentOperationStepAsFuncRef.Name, FuncRefParamOrderMap.Count);
					FuncRefParamOrderMap.Add(stepKey, funcRefOrderedParamList);
					FuncRefAliasRefLookupTable.Add(stepKey, funcRefAliasRefList);

				} //If OperationStep is FuncRef
			} //ForEach OperationStep in Operation

			//We now have a map of FuncRefs and their corresponding references.  Lets find the ones which the
			//AliasTable Array type is a reference, and make it our loop array
			Hashtable anticipatedRefParametersTable = SAPMAUtils.GetUnResolvedRefParameters(FuncRefParamOrderMap, FuncRefAliasRefLookupTable);
			IDictionaryEnumerator aliasLookupEnum = anticipatedRefParametersTable.GetEnumerator();
			while (aliasLookupEnum.MoveNext())
			{
				ArrayList refParams = (ArrayList)aliasLookupEnum.Value;
				foreach (string refParam in refParams)
				{
					string innerObjectProperty = string.Empty;
					string outerObjectName = string.Empty;

					//AliasName is a dot notation property.  Process functions with dot notation differently
					if (refParam.IndexOf(".") > 0 && IsInternalSystemVariable(refParam) == false)
					{
						//Extract Object Property information to index properties in AliasTable
						SAPMAUtils.ExtractObjectDotPropertyParts(refParam, out outerObjectName, out innerObjectProperty);
						loopVariableName = outerObjectName;

						//Check count and make it our loop count
						Array loopingArray = aliasTable[loopVariableName] as Array;
						// Only an object part that holds an array makes a loop; a missing alias or a
						// single structure does not.
						if (loopingArray != null)
						{
							itemsCount = loopingArray.Length;
							return true;
						}
					} //Dot Notation Loop Parameter
					else if (aliasTable[refParam] is Array)
					{
						loopVariableName = refParam;
						itemsCount = (aliasTable[loopVariableName] as Array).Length;
						return true;
					}//Loop Parameter
				} //Each unresolved array param..
			} //Loop until operation references determined to be loop candidates

			// Returning false makes the caller run the steps once without looping.
			return false;
		}

		/// <summary>
		/// Processes bapi input parameters (-> +) and process them into the Alias Table
		/// </summary>
		/// <param name="bapiFunctionDef">Function Definition</param>
		/// <param name="aliasParameters">Parameters passed to Function</param>
		/// <param name="aliasTable">Alias Table to process newly aquired information</param>
		private void ProcessBapiReturnParameters(FunctionDef bapiFunctionDef, Params aliasParameters, Hashtable aliasTable)
		{
			if (aliasParameters == null)
			{
				//Some function calls have no parameters passed in. All Func Calls tested have BAPI_Release as a method since
				//function references require some parameter to be passed in
				return;
			}

			foreach (Param refParam in aliasParameters)
			{
				// Only parameters that are not references, have no literal value and have an alias
				// are outputs to read back into the alias table.
				if ((refParam.IsRef != true) && (IsStringSet(refParam.Value) == false) && (IsStringSet(refParam.Alias)))
				{
					string parameterStructName = string.Empty;
					string parameterFieldName = string.Empty;

					//Struct
					if (refParam.Name.IndexOf(".") > 0)
					{
						SAPMAUtils.ExtractObjectDotPropertyParts(refParam.Name, out parameterStructName, out parameterFieldName);
					}
					else
					{
						parameterStructName = refParam.Name;
						parameterFieldName = string.Empty;
					}

					object sapParam = _sapBindingAgent.GetBapiParameterValue(parameterStructName);
					// A configured output the function does not return is a configuration error
					// and stops this call.
					if (sapParam == null)
					{
						throw new SAPMAException(string.Format(_resourceMgr.GetString("MSG_FUNCTION_PARAMETER_NOT_FOUND"), parameterStructName, bapiFunctionDef.Name));
					}

					//If Parameter is a SAPTable
					if (sapParam is SAPTable)
					{
						Array infoTypeArray = null;
						// An old table result in this alias is disposed before being replaced so
						// its SAP objects are released.
						if ((aliasTable[refParam.Alias] != null) && (aliasTable[refParam.Alias] is ArrayList))
						{
							SAPMAUtils.DisposeSapObjects(aliasTable[refParam.Alias] as ArrayList);
							aliasTable[refParam.Alias] = null;
						}

						//If Field has SubType, or only a portion of a table was needed.. Just sift through records for matched elements
						if (IsStringSet(parameterFieldName))
						{
							infoTypeArray = SAPMAUtils.ConvertTableField2Array(sapParam as SAPTable, parameterFieldName);
							aliasTable[refParam.Alias] = infoTypeArray;
						} //Extract single element of structs
						else
						{
							infoTypeArray = SAPMAUtils.SAPTable2Array(sapParam as SAPTable);
							aliasTable[refParam.Alias] = infoTypeArray;
						} //normal field - (SubType, Number vs. B, S)
					} //Table type
					else if (sapParam is SAPStructure)
					{
						SAPStructure sapStructure = sapParam as SAPStructure;
						
						//If a parameter field was specified, do not map the entire structure, rather just
						//extract the values in the structure this parameter points to.
						if (IsStringSet(parameterFieldName))
						{
							//Structure Field
							string parameterFieldValue = _sapBindingAgent.GetObjectPropertyValue(sapStructure, parameterFieldName);
							aliasTable[refParam.Alias] = parameterFieldValue;
						} //Extract Indiviudal Structure Fields
						else
						{
							//Structure
							aliasTable[refParam.Alias] = sapStructure;
						} //Map an entire Structure
					} //Struct type
					else if (sapParam is string)
					{
						//Regular Parameter
						string paramValue = (string)sapParam;
						aliasTable[refParam.Alias] = paramValue;
					}
					else
					{
						throw new SAPMAException(string.Format(_resourceMgr.GetString("MSG_UNHANDLED_PARAMETER_TYPE"), bapiFunctionDef.Name, parameterStructName));
					}
				} //refParam.IsRef or (NotIsRef and Not(Parameter is Literal value) and It is bound to null)
			}//Function Parameter Processing
		}

		/// <summary>
		/// Imports mapped attributes to an Alias Table
		/// </summary>
		/// <param name="attributes">List of attributes for the Object Operation</param>
		/// <param name="aliasTable">Alias Table to implement the values to</param>
		/// <param name="importTable">Database to store values for import in Import File</param>
		/// <param name="csObjectAnchor">The Anchor Attribute of the current object being proccessed</param>
		private void ImportMappedAttributesInAliasTable(CSAttributes attributes, Hashtable aliasTable, ImportDBManager importTable, string csObjectAnchor)
		{
			//The objective of this method is to enumerate through each CSAttribute in the operation
			//and to Map the value into a CSEntry.
			//
			//This method includes support for the following attribute permutations
			// 1. AliasName + SubType
			// 2. StructureName
			// 3. StructureName + AttributeStructureField
			// 4. StructureName + SubType
			// 4. StructureName + SubType  + AttributeStructureField
			// 5. InfoTypeStructureArray
			// 6. InfoTypeStructureArray + SubType
			// 7. InfoTypeStructureArray + SubType + AttributeStructureField
			// 8. InfoTypeStructureArray + AttributeStructureField.

			//In addition to the above, it also has support for writing implicit entries
			//based on objects being structures, and multi-valued attributes.

			CSAttributes anchorCSAttributeCollection = GenerateAnchorMappingCollection(attributes, csObjectAnchor);
			// The anchor is resolved once per call and used for every attribute that does not
			// carry its own anchor.
			string anchorValue = GetAnchorValueFromAliasTable(anchorCSAttributeCollection, aliasTable);

			foreach (CSAttribute currentMap in attributes)
			{
				//The structure name is required in all objects, so it used for checking.			
				string outerObjectName = string.Empty;
				string innerObjectProperty = string.Empty;
				SAPMAUtils.ExtractObjectDotPropertyParts(currentMap.Name, out outerObjectName, out innerObjectProperty);

				//AliasName defined in Config - Processor Foreach Alias in AliasTable
				if (IsStringSet(currentMap.AliasName))
				{
					// An alias is mapped only when the function subtype and the mapping subtype
					// agree, or when neither has one.
					if (aliasTable.Contains(currentMap.AliasName) && CompareFunctionAndCSAttributeSubtypes(currentMap))
					{
						//Alias is ParameterArray
						if (aliasTable[currentMap.AliasName] is Array)
						{
							object[] anArray = (object[])aliasTable[currentMap.AliasName];
							// Empty arrays write nothing; the first element decides how the whole
							// array is treated.
							if (anArray.Length >= 1)
							{
								// Each structure's mapped fields are written under the shared
								// anchor from the alias table, not an anchor taken from that
								// structure.
								if (anArray[0] is SAPStructure)
								{
									//Process as Structure Array (IT, TT, SP03)
									foreach (SAPStructure structure in anArray)
									{
										StructureDef infoTypeDef = _configParser.GetStructureDef(currentMap.StructureName);
										ImportMappedStructureFields(attributes, structure, infoTypeDef, anchorValue, importTable);
									}
								} //Structure
								else if (anArray[0] is string)
								{
									//Process As String
									foreach (string literal in anArray)
									{
										AddAVPToImportTable(importTable, anchorValue, innerObjectProperty, literal);
									}
								} //String
								else
								{
									throw new SAPMAException(string.Format(_resourceMgr.GetString("MSG_UNKNOWNTYPE_IN_TABLE"), currentMap.Name));
								} //Unknown Type
							} //Non-Empty Array
						} //Alias is ParameterArray
						else if (aliasTable[currentMap.AliasName] is SAPStructure)
						{
							//AliasName Points to a SAP Structure (Function returned some object and variable was assigned to reference it - NOT A SAP TABLE)
							object sapObject = aliasTable[currentMap.AliasName];
							
							//Process AliasName structure->mcfFieldName = CSEntry
							string structureFieldValue = SAPMAUtils.GetObjectProperty(sapObject, innerObjectProperty);
							AddAVPToImportTable(importTable, anchorValue, innerObjectProperty, structureFieldValue);
						} //Alias is Single Structure
						else if (aliasTable[currentMap.AliasName] is string)
						{
							//Process As String
							AddAVPToImportTable(importTable, anchorValue, innerObjectProperty, (aliasTable[currentMap.AliasName] as string));
						} //Alias is Single String
						else
						{
							// An alias holding a null value fails here with a null reference
							// exception, not with a configuration message.
							string aliasTableType = aliasTable[currentMap.AliasName].GetType().Name;
							throw new SAPMAException(string.Format(_resourceMgr.GetString("MSG_UNHANDLED_TYPE"), aliasTableType));
						}
					} //Alias Processing
				} //Map AliasName
				else if (IsStringSet(currentMap.StructureName) && IsStringSet(currentMap.StructureFieldName))
				{
					//Process StructureName and/or StructureName.FieldName -> CSEntry
					string anAliasTableKey = GetAliasTableKeyFromStructureInfo(aliasTable, currentMap.StructureName);
					if (IsStringSet(anAliasTableKey))
					{
						if (aliasTable[anAliasTableKey] is Array)
						{
							//Structure Arrays (IT,TT,SP03)
							object[] structArray = (object[])aliasTable[anAliasTableKey];
							foreach (SAPStructure nextStruct in structArray)
							{
								// Each structure in a table may carry its own anchor; only when it
								// has none is the anchor from the alias table used.
								string structureAnchorValue = GetAnchorValueFromStructure(anchorCSAttributeCollection, nextStruct);
								if (IsStringSet(structureAnchorValue) == false)
								{
									structureAnchorValue = anchorValue;
								}

								//SubType/Non-SubType Processing
								if (IsStringSet(currentMap.SubType))
								{
									//SubType Processing
									string structSType = GetSubtypeParameterValue(nextStruct);

									//Implicit Mapping is desired structure field - SubType = SubType Argument pased
									if (string.Compare(structSType, currentMap.SubType, true) == 0)
									{
										//Process StructureName + SubType -> CSEntry
										//Process StructureName + SubType + FieldName -> CSEntry
										if (IsStringSet(currentMap.StructureFieldName))
										{
											string structureFieldValue = SAPMAUtils.GetObjectProperty(nextStruct, currentMap.StructureFieldName);
											AddAVPToImportTable(importTable, structureAnchorValue, innerObjectProperty, structureFieldValue);
										} //Structure Property
										else
										{
											//Structure (None)
											string serializedStructure = _sapBindingAgent.SerializeSapObject(nextStruct);
											AddAVPToImportTable(importTable, structureAnchorValue, innerObjectProperty, serializedStructure);
										} //No Structure Property -> Serialize Structure
									}
								}
								else if (IsStringSet(currentMap.SubType) == false)
								{
									//Non-SubType Processing
									if (IsStringSet(currentMap.StructureFieldName))
									{
										//Process StructureName + FieldName -> CSEntry
										string structureFieldValue = SAPMAUtils.GetObjectProperty(nextStruct, currentMap.StructureFieldName);
										AddAVPToImportTable(importTable, structureAnchorValue, innerObjectProperty, structureFieldValue);
									}
									else
									{
										//Process StructureName -> CSEntry
										string serializedStructure = _sapBindingAgent.SerializeSapObject(nextStruct);
										AddAVPToImportTable(importTable, structureAnchorValue, innerObjectProperty, serializedStructure);
									}
								}
							}//foreach
						} //Table of Structures
						else if (aliasTable[anAliasTableKey] is SAPStructure)
						{
							//1-N Structure
							string structureType = GetSubtypeParameterValue(aliasTable[anAliasTableKey]);

							if (IsStringSet(structureType))
							{
								// A single structure with a subtype is mapped only when the
								// mapping asks for the same subtype.
								if (string.Compare(structureType, currentMap.SubType, true) == 0)
								{
									//Structure Field has SubType
									object singleStruct = aliasTable[anAliasTableKey];

									string structureMapToAliasVal = SAPMAUtils.GetObjectProperty(singleStruct, currentMap.StructureFieldName);
									AddAVPToImportTable(importTable, anchorValue, innerObjectProperty, structureMapToAliasVal);
								} //SubType-SubType equals
							} //Structure has type, (IsNumber vs NumberB)
							else
							{
								//Structure Field Has no SubType 
								object singleStruct = aliasTable[anAliasTableKey];

								string structureMapToAliasVal = SAPMAUtils.GetObjectProperty(singleStruct, currentMap.StructureFieldName);
								AddAVPToImportTable(importTable, anchorValue, innerObjectProperty, structureMapToAliasVal);
							}
						} //1-N Structure
					} // We found an AliasTable mapping using StructureName.
				} //IsStringSet(StructureName) and IsStringSet(StructureFieldName)
				else if (IsStringSet(currentMap.StructureName) && (IsStringSet(currentMap.StructureFieldName) == false))
				{
					//Process as Fields iterating over each field in a specified structure
					string anAliasTableKey = GetAliasTableKeyFromStructureInfo(aliasTable, currentMap.StructureName);
					if (IsStringSet(anAliasTableKey))
					{
						if (aliasTable[anAliasTableKey] is Array)
						{
							//Structure is an Array type.  Write Serialized table to CSEntry.
							string tableName = FindTableNameFromStructureName(currentMap.StructureName);
							if (IsStringSet(tableName) == false)
							{
								throw new SAPMAException(string.Format(_resourceMgr.GetString("MSG_STRUCTURE_NOT_EXISTS"), currentMap.StructureName));
							}

							// A structure array is rebuilt into a SAP table so it can be
							// serialized into a single attribute value.
							Object[] arrayStructures = (Object[])aliasTable[anAliasTableKey];
							SAPTable table = _sapBindingAgent.CreateSapObject(tableName) as SAPTable;
							_sapBindingAgent.AddInfotypesToTable(table, arrayStructures);

							string tableAsString = _sapBindingAgent.SerializeSapObject(table);
							AddAVPToImportTable(importTable, anchorValue, innerObjectProperty, tableAsString);
						} //Structure is an Array
						else if (aliasTable[anAliasTableKey] is SAPStructure)
						{
							//Structure is a standalone object. Write Serialized structure to CSEntry
							Object objStructure = aliasTable[anAliasTableKey];
							string serializedStructure = _sapBindingAgent.SerializeSapObject(objStructure);
								
							AddAVPToImportTable(importTable, anchorValue, innerObjectProperty, serializedStructure);
						} //Else Structure was sinlge
					} //AliasTableKey Found
				}// Map to entire structure or structure array to CSEntry
			} //Foreach CSAttribute Mapping
		}

		/// <summary>
		/// Finds the table by iterating through SAP Configuration file, and using the first field
		/// to determine in which table does a particular structure exist
		/// </summary>
		/// <param name="structureName">Name of struct</param>
		/// <returns>Name of table where the structure belongs to</returns>
		private string FindTableNameFromStructureName(string structureName)
		{
			StructureDefs allStructs = _configParser.GetAllStructureDefs();
			foreach (StructureDef structDef in allStructs)
			{
				// Only the first field of each structure is checked; a structure defined with no
				// fields throws here.
				string structDefFirstFieldListOf = structDef.Fields[0].ListOf;
				if (IsStringSet(structDefFirstFieldListOf) && string.Compare(structDefFirstFieldListOf, structureName, true) == 0)
				{
					return structDef.Name;
				} //structureName matches
			} //Each structure definition
			
			return string.Empty;
		}


		/// <summary>
		/// Validates that if the function in the current operation has a SubType, then that subType to a CSEntry
		/// is supported in configuration.
		/// </summary>
		/// <param name="attributeMapping">CSEntry - Attribute Mapping to Test.</param>
		/// <returns>True if subtype is supported, false if it is not.</returns>
		private bool CompareFunctionAndCSAttributeSubtypes(CSAttribute attributeMapping)
		{
			bool subtypesSupported = false;
			bool subtypeDetected = false;

			// This reads the SUBTYPE of the function call, not of the structure; empty on both
			// sides also counts as a match.
			string currentSubType = GetSubtypeParameterValue();
			if (IsStringSet(currentSubType))
			{
				subtypeDetected = true;
			}

			if (subtypeDetected && string.Compare(attributeMapping.SubType, currentSubType, true) == 0)
			{
				subtypesSupported = true;
			}
			else if (subtypeDetected == false && (IsStringSet(attributeMapping.SubType) == false))
			{
				subtypesSupported = true;
			}

			return subtypesSupported;
		}

		/// <summary>
		/// Generates CSAttribute list to fetch Anchor Values from Alias Table
		/// </summary>
		/// <param name="anchorMappingCollection">List to fetch anchor values from</param>
		/// <param name="aliasTable">Alias Table</param>
		/// <returns>The Anchor Value of the CSEntry being worked on</returns>
		private string GetAnchorValueFromAliasTable(CSAttributes anchorMappingCollection, Hashtable aliasTable)
		{
			//Map Attributes to Anchor Values
			foreach (CSAttribute attribute in anchorMappingCollection)
			{
				//Structure	-> Anchor Mapping
				if (attribute.IsStructureType)
				{
					string aliasTableKey = GetAliasTableKeyFromStructureInfo(aliasTable, attribute.StructureName);
					if (IsStringSet(aliasTableKey) && (aliasTable[aliasTableKey] is SAPStructure))
					{
						//First Structure -> Anchor Mapping
						Object structure = aliasTable[aliasTableKey];
						string structureFieldValue = SAPMAUtils.GetObjectProperty(structure, attribute.StructureFieldName);
						return structureFieldValue;
					} //AliasTableKey value is for a key structure, return value..
				} //IsStructureType
				else
				{
					string aliasRef = attribute.AliasName;
					string innerObjProperty = string.Empty;
					if (aliasRef.IndexOf(".") > 0)
					{
						SAPMAUtils.ExtractObjectDotPropertyParts(aliasRef, out aliasRef, out innerObjProperty);
					}

					//AliasName Mapping
					if (aliasTable.Contains(aliasRef))
					{
						if (aliasTable[aliasRef] is string)
						{
							//Property was found to not be a structure..
							return aliasTable[attribute.AliasName].ToString();
						} //AliasEntry is plain string
						else if (aliasTable[aliasRef] is SAPStructure)
						{
							//Alias Property was a structure, and Structure information was specified..
							if (IsStringSet(innerObjProperty))
							{
								object structure = aliasTable[aliasRef];
								string structureFieldValue = SAPMAUtils.GetObjectProperty(structure, innerObjProperty);
								return structureFieldValue;
							}
							else
							{
								// An anchor cannot come from a whole structure, because a
								// structure has no single value.
								throw new SAPMAException(string.Format(_resourceMgr.GetString("MSG_ANCHOR_CANNOT_REF_STRUCTURE"), aliasRef));
							}
						} //AliasEntry is Structure, but DotNotation was specified
					} //ContainsKey contains order!
				} //AliasName Mapping
			} //Retreive Anchor Value from AliasTable method

			return string.Empty;
		}

		/// <summary>
		/// Retreives an Anchor Value from a single structure in Alias Store.
		/// This method exists for the design of getting an Anchor Value from a structured array (IT, TT, SP03, etc.)
		/// </summary>
		/// <param name="anchorMappingCollection">List to map anchors from</param>
		/// <param name="structureObj">Structure Object who's property will have an anchor value</param>
		/// <returns>The anchor value of the property in a given structure</returns>
		private string GetAnchorValueFromStructure(CSAttributes anchorMappingCollection, SAPStructure structureObj)
		{
			// Structures are matched to mappings by their .NET type name, compared without case.
			string structureType = structureObj.GetType().Name;

			//Map Attributes to Anchor Values
			foreach (CSAttribute attribute in anchorMappingCollection)
			{
				//Structure	-> Anchor Mapping
				if (attribute.IsStructureType && (string.Compare(structureType, attribute.StructureName, true) == 0))
				{
					//First Structure -> Anchor Mapping
					string structureFieldValue = SAPMAUtils.GetObjectProperty(structureObj, attribute.StructureFieldName);
					return structureFieldValue;
				} //IsStructureType and object is nested
			} //forEach attributeMapping in anchorMappingCollection
			
			return string.Empty;
		}

		/// <summary>
		/// Returns a Collection of Attribute Mappings which use a specific Anchor.  Used by Export functions
		/// to verify an object's Anchor is present.
		/// </summary>
		/// <param name="csAttributes">All CSAttributes Defined in ImportOperation</param>
		/// <returns>CSAttributes which use specified anchor.</returns>
		private CSAttributes GenerateAnchorMappingCollection(CSAttributes csAttributes, string anchor)
		{
			CSAttributes anchorMappingCollection = new CSAttributes();

			//Filter Anchor Attribute Mappings into its own collection.
			foreach (CSAttribute attribute in csAttributes)
			{
				string obj = string.Empty;
				string objProp = string.Empty;
				SAPMAUtils.ExtractObjectDotPropertyParts(attribute.Name, out obj, out objProp);
				// Mappings are picked when the part after the dot equals the anchor name. Example:
				// anchor "id" picks "Person.id".
				if (string.Compare(objProp, anchor, true) == 0)
				{
					anchorMappingCollection.Add(attribute);
				}
			}

			return anchorMappingCollection;
		}

		/// <summary>
		/// Retreives the Sub Type parameter from a function based on type description.
		/// </summary>
		/// <returns>Fetches the Subtype of a parameter</returns>
		private string GetSubtypeParameterValue()
		{
			string subType = _sapBindingAgent.GetBapiParameterValue("SUBTYPE") as string;

			//Mandated by Convention.
			if (IsStringSet(subType))
			{
				return subType;
			}

			// This repeats the lookup above with the same name, since "SUBTYPE" is already
			// uppercase.
			subType = _sapBindingAgent.GetBapiParameterValue("SUBTYPE".ToUpper()) as string;
			if (IsStringSet(subType))
			{
				return subType;
			}

			return subType;
		}

		/// <summary>
		/// Returns the value of an object's property
		/// </summary>
		/// <param name="structureObject">Object to find the subtype parameter in</param>
		/// <returns>String of the Subtype Parameter</returns>
		private string GetSubtypeParameterValue(object structureObject)
		{
			string subType = _sapBindingAgent.GetObjectPropertyValue(structureObject, "SUBTYPE");
			return subType;
		}

		/// <summary>
		/// Adds an Attribute value pair to the import Database Manager.
		/// </summary>
		/// <param name="importTable">Database Manager Object - Stores information to bound objectTypes and Attribute Value Pairs (+) to Anchors</param>
		/// <param name="key">Anchor</param>
		/// <param name="attributeName">AttributeName</param>
		/// <param name="attributeValue">ValueToWrite</param>
		private void AddAVPToImportTable(ImportDBManager importTable, string key, string attributeName, string attributeValue)
		{		
			// Every imported value needs an anchor; without one the value could not be tied to any
			// entry, so the import stops.
			if (IsStringSet(key) == false)
			{
				throw new SAPMAException(string.Format(_resourceMgr.GetString("MSG_NULL_ANCHOR_WHILE_IMPORTING"), attributeName));
			}

			// Only trailing blanks are cut. A value that is only blanks is dropped and nothing is
			// written.
			string trimmedAttributeValue = attributeValue.TrimEnd(); 
			if (IsStringSet(trimmedAttributeValue) == false)
			{
				return;
			}

			// For a single-valued attribute the first value stored for an anchor is kept and any
			// later value is ignored.
			if (IsAttributeMultiValued(attributeName) == false &&
				importTable.CheckAttributeExists(key, attributeName) == true)
			{
				return;
			}

			string[] avPair = new string[3] { key, attributeName, trimmedAttributeValue };
			importTable.InsertValues(_tempImportTableName, avPair);
		}

		/// <summary>
		/// Checks if an attribute is Multivalued.
		/// </summary>
		/// <param name="attributeName">AttributeName To Test</param>
		/// <returns>Returns true if attribute is multi-valued, false otherwise.</returns>
		private bool IsAttributeMultiValued(string attributeName)
		{
			//Remove Prefix..
			string obj = string.Empty;
			string attr = string.Empty;

			// The object prefix is removed so that the attribute can be looked up in the schema.
			// Example: "Person.name" becomes "name".
			if (attributeName.IndexOf(".") > 0)
			{
				SAPMAUtils.ExtractObjectDotPropertyParts(attributeName, out obj, out attr);
				attributeName = attr;
			}

			// The object type being imported, the one whose import table is in use, decides
			// whether it is multi-valued.
			foreach (CSObjectType objectType in _configParser.ObjectTypes)
			{
				SchemaAttribute schemaAttribute = objectType.SchemaAttributes[attributeName];
				if (schemaAttribute != null && _tempImportTableName == string.Format("Imported{0}s", SAPMAUtils.StringToProperCase(objectType.Name)))
				{
					return schemaAttribute.IsMultiValue;
				}
			} //each attribute

			// An attribute missing from every schema stops the import instead of being written
			// without a check.
			throw new SAPMAException(string.Format(_resourceMgr.GetString("MSG_ATTRIBUTE_NOT_EXISTS"), attributeName));
		}

		/// <summary>
		/// Finds a corresponding structure value through reflection	
		/// </summary>
		/// <param name="aliasTable">The Alias Table to look in</param>
		/// <param name="structureName">Name of structure to search for</param>
		/// <returns>If the structure is detected in current alias table, then return the structure name, otherwise empty string</returns>
		private string GetAliasTableKeyFromStructureInfo(Hashtable aliasTable, string structureName)
		{
			IDictionaryEnumerator aliasTableEnum = aliasTable.GetEnumerator();
			while (aliasTableEnum.MoveNext())
			{
				//Structure treated as single value..
				if (aliasTableEnum.Value is SAPStructure)
				{
					if (String.Compare(aliasTableEnum.Value.GetType().Name, structureName, true) == 0)
					{
						return (string)aliasTableEnum.Key;
					}
				}
				else if (aliasTableEnum.Value is Array && ((object[])aliasTableEnum.Value).Length >= 1)
				{
					//Structure treated as part of an array of values..
					object valueToFind = ((object[])aliasTableEnum.Value)[0];
					if (valueToFind is SAPStructure && (String.Compare(valueToFind.GetType().Name, structureName, true) == 0))
					{
						return (string)aliasTableEnum.Key;
					}
				}
			} //EnumerateAliasTable

			return string.Empty;
		}

		/// <summary>
		/// Iterates thought all structure fields in a structure, but only processes those 
		/// which are a portion of Attribute Mapping Collection.
		/// 
		/// This method implements use of Implicit Attribute -> Structure Mappings for Attributes
		/// which are not defined in Inline ImportOperation Attribute Definitions
		/// </summary>
		/// <param name="attributes">Attribute Mapping Collection</param>
		/// <param name="infotype">Structure to map into CSEntry</param>
		/// <param name="infotypeDef">Structure Definition to implicitly map attribute mappings from</param>
		/// <param name="anchorValue">Anchor to write with Attribute Entries</param>
		/// <param name="importTable">Table to write values to</param>
		private void ImportMappedStructureFields(CSAttributes attributes, SAPStructure infotype, StructureDef infotypeDef, string anchorValue, ImportDBManager importTable)
		{
			//Import existing Structures based on structure mapping existing in config.
			//The reason this processing appear extremly late is so that we give precendence to user
			//mapped structures in configuration to perform any structure mappings they desire.
			foreach (FieldDef infotypeElement in infotypeDef.Fields)
			{
				// Only fields that have an attribute mapping are written; other structure fields
				// are ignored.
				string cSAttributeName = SAPMAUtils.GetCSAttributeNameFromStructure(attributes, infotypeDef.Name, infotypeElement.Name);
				if (IsStringSet(cSAttributeName))
				{
					string obj = string.Empty;
					string attribProp = string.Empty;
					SAPMAUtils.ExtractObjectDotPropertyParts(cSAttributeName, out obj, out attribProp);
					if (IsStringSet(attribProp))
					{
						string infotypeFieldVal = SAPMAUtils.GetObjectProperty(infotype, infotypeElement.Name);
						AddAVPToImportTable(importTable, anchorValue, attribProp, infotypeFieldVal);
					} //IsValidStructureMapping - Map All Structure Fields
				} //IsStringSet(CSAttributeName
			} //infotypeDef.Fields for anchorValue
		} // Valid anchor is present.. write attributes to CSEntry

		/// <summary>
		/// Takes information stored in the Import Database manager, and writes
		/// attribute value pairs on a per object basis following the file import
		/// specification for extensible management agents in FIM/Identity Manager.
		/// </summary>
		/// <param name="importTable">Table to read information from</param>
		/// <param name="objectType">Object being processed</param>
		private void WriteImportTableToFileStream(ImportDBManager importTable, string objectType, bool isFirstObjectType)
		{
			string[] orderByColumns = new string[] { "Anchor", "Attribute" };
			string[] selectColumns = new string[] { "Anchor", "Attribute", "AttributeValue" };
			// Rows are sorted by anchor and then attribute, so all values of one entry arrive
			// together and each anchor starts exactly one record.
			OleDbDataReader importTableReader = importTable.Select(_tempImportTableName, selectColumns, string.Empty, orderByColumns, false);
			if (importTableReader != null)
			{
				try
				{
					string lastKey = string.Empty;
					while (importTableReader.Read())
					{
						string key = importTableReader["Anchor"].ToString();
						// Anchors are compared without case, so anchors that differ only in case
						// are written as one entry.
						if (string.Compare(lastKey, key, true) != 0)
						{
							bool isAnchorKeySet = lastKey.Length != 0;
							// A blank line separates entries. It is left out only before the very
							// first entry of the file so the file does not start with a blank
							// line.
							if (isAnchorKeySet || !isFirstObjectType)
							{
								_importFileStream.WriteLine(string.Empty);
							}

							// Each new anchor opens a record with its object type line, followed
							// by that entry's attribute lines.
							_importFileStream.WriteLine(string.Format("{0}: {1}", "objecttype", objectType));
							lastKey = key;
						} //Make sure we are writing a new CSEntry

						string attribValPair = string.Format("{0}: {1}",
							importTableReader["Attribute"].ToString().Trim(),
							importTableReader["AttributeValue"].ToString().Trim());
							
						_importFileStream.WriteLine(attribValPair);
					} // while we can read import db..
				}
				finally
				{
					//Close out the reader
					importTableReader.Close();
				}
			} //End Update DB Cycle
		}

		#endregion //IMAExtensibleFileImport members

		#region SAPMA Private Methods
		/// <summary>
		/// Sets the fully qualified configuration file path
		/// </summary>
		/// <returns>Fully qualified configuration file path</returns>
		private string GetMAInstanceConfigurationFilePath()
		{
			string maFolderPath = MAUtils.MAFolder.Trim();

			if (IsStringSet(maFolderPath) == false)
			{
				throw new ArgumentException("maFolderPath");
			}

			// A folder path ending in a backslash would give an empty instance name, so it is
			// rejected.
			if (maFolderPath.EndsWith("\\"))
			{
				throw new System.ArgumentException("maFolderPath");
			}

			int lastSeparatorIndex = maFolderPath.LastIndexOf("\\");
			if (lastSeparatorIndex > 0)
			{
				_maInstanceName = maFolderPath.Substring(lastSeparatorIndex + 1).Trim();
				if (_maInstanceName.StartsWith("\\"))
				{
					_maInstanceName = _maInstanceName.Substring(1);
				}
			}
			else
			{
				_maInstanceName = maFolderPath;
			}

			// The configuration file is named after the last folder of the agent path. Example:
			// "...\MAData\HR" gives "HR.xml" in the extensions directory.
			return string.Concat(Utils.ExtensionsDirectory, Path.DirectorySeparatorChar, _maInstanceName, ".xml");
		}

		/// <summary>
		/// Creates an Extensible File Delimited Import File using the provided filePath.
		/// </summary>
		/// <param name="maImportFilePath">Path to create file in.</param>
		/// <returns>StreamWriter connecting to the MA Import File.</returns>
		private StreamWriter CreateMAImportFile(string maImportFilePath)
		{
			if (File.Exists(maImportFilePath) == true)
			{
				// An old file is deleted first, because Append mode would otherwise add this run
				// to the previous file's content.
				File.Delete(maImportFilePath);
			}

			StreamWriter file = new StreamWriter(
				new FileStream(maImportFilePath, FileMode.Append, FileAccess.Write, FileShare.Write),
				Encoding.Unicode);

			return file;
		}

		/// <summary>
		/// Sets the Anchor Value of the Operation being proccessed to the 
		/// Alias Table - Required to implement Password Mapping/Change/Reset Support.
		/// </summary>
		/// <param name="csentry">CSEntry being proccessed</param>
		/// <param name="aliasTable">Alias Table</param>
		private void SetAnchorValueToTable(CSEntry csentry, Hashtable aliasTable)
		{
			CSObjectType objToProccess = _configParser.ObjectTypes[csentry.ObjectType];
			string anchorKey = string.Format("{0}.anchor", objToProccess.Name);
			string anchorValue = csentry[objToProccess.Anchor].Value;
			// Add throws if the anchor alias is already present, so this must be called only once
			// per alias table.
			aliasTable.Add(anchorKey, anchorValue);
		}

		/// <summary>
		/// Writes new time to Custom Data value to track last Run time.
		/// </summary>
		/// <param name="parser">Parsed Custom Data Object</param>
		/// <param name="csObjectTypeName">MA - Object To Track</param>
		/// <param name="aliasTable">Alias Table to fetch current run time from.</param>
		private void SetLastImportDateUTC(AppSettingsParser parser, string csObjectTypeName, Hashtable aliasTable)
		{
			string dateTimeString = string.Empty;

			// When no step recorded a start time, the time after the import is saved instead.
			if (aliasTable.Contains("ma.lastrundate") == false ||
				IsStringSet(aliasTable["ma.lastrundate"].ToString()) == false)
			{
				dateTimeString = _dateTimeMgr.NowString();
			}
			else
			{
				dateTimeString = aliasTable["ma.lastrundate"].ToString();
			}

			// The checkpoint is kept per object type so that each type's delta can start from its
			// own last run.
			parser.SetStringValue("import-lastRunDate", csObjectTypeName, dateTimeString);
		}

		/// <summary>
		/// Fetches Last Run time forT heMA operation
		/// </summary>
		/// <param name="parser">Parser Object</param>
		/// <param name="objectTypeName">Extensible Object Name</param>
		/// <returns>Returns Last Runtime if MA was ran previously, otherwise empty string.</returns>
		private string GetLastImportDateUTC(AppSettingsParser parser, string objectTypeName)
		{
			string lastRundateTime = parser.GetStringValue("import-lastRunDate", objectTypeName);
			return lastRundateTime;
		}

		/// <summary>
		/// Attempts to Parse ERP Server Information set by the user
		/// </summary>
		private void RetreiveServerInfoProperties(out int codePage, out string codePageName, out string dateFormat, out string dateTimeFormat, out string timezone, out bool dayLightSaving)
		{
			//Overriden Defaults
			dateFormat = "yyyyMMdd";
			// Without a configured format both dates use "yyyyMMdd", so the date time has no time
			// part.
			dateTimeFormat = "yyyyMMdd";
			codePage = Encoding.Default.CodePage;
			codePageName = Encoding.Default.EncodingName;
			timezone = TimeZone.CurrentTimeZone.StandardName;
			dayLightSaving = false;

			Hashtable serverElements = _serverInfo.ServerInfoElements;
			//CodePage
			if (serverElements.Contains("codePage"))
			{
				ServerInfoElement codePageElement = (ServerInfoElement)_serverInfo.ServerInfoElements["codePage"];
				string codePageStr = codePageElement["value"].ToString();
				if (IsStringSet(codePageStr))
				{
					// A code page value that is not a number throws here and stops the run.
					codePage = Int32.Parse(codePageStr);
					codePageName = codePageElement["name"].ToString();
				}
			}

			//DateFormat
			if (serverElements.Contains("dateFormat"))
			{
				ServerInfoElement dateFormatElement = (ServerInfoElement)_serverInfo.ServerInfoElements["dateFormat"];
				string dateFormatString = dateFormatElement["value"].ToString();
				if (IsStringSet(dateFormatString))
				{
					dateFormat = dateFormatString;
				}
			}

			//DateTimeFormat
			if (serverElements.Contains("dateTimeFormat"))
			{
				ServerInfoElement dateTimeFormatElement = (ServerInfoElement)_serverInfo.ServerInfoElements["dateTimeFormat"];
				string dateFormatString = dateTimeFormatElement["value"].ToString();
				if (IsStringSet(dateFormatString))
				{
					dateTimeFormat = dateFormatString;
				}
			}
			
			//Timezone
			if (serverElements.Contains("timezone"))
			{
				ServerInfoElement timeZoneElement = (ServerInfoElement)_serverInfo.ServerInfoElements["timezone"];
				if (timeZoneElement.Contains("name"))
				{
					string timezoneString = timeZoneElement["name"].ToString();
					if (IsStringSet(timezoneString))
					{
						timezone = timezoneString;
					}
				}

				if (timeZoneElement.Contains("dayLightSaving"))
				{
					// Anything other than "true" or "false" makes Boolean.Parse throw.
					dayLightSaving = Boolean.Parse(timeZoneElement["dayLightSaving"].ToString());
				}
			}
		}

		/// <summary>
		/// Retreives Server Password Properties from the Configuration file
		/// </summary>
		/// <param name="passMinLgth">Password Minimum Length</param>
		/// <param name="passMaxLgth">Password Maximum Length</param>
		/// <param name="passPolicy">Password Policy - can be numeric, alpha, or alpha numeric</param>
		private void RetreiveServerPasswordProperties(out int passMinLgth, out int passMaxLgth, out string passPolicy)
		{
			passMinLgth = 0;
			passMaxLgth = 0;
			passPolicy = string.Empty;

			// Called only from BeginExport, which expects the server section to be present;
			// without it this line throws.
			Hashtable serverElements = _serverInfo.ServerInfoElements;
			if (serverElements.Contains("passwordPolicy"))
			{
				ServerInfoElement passwordElement = (ServerInfoElement)_serverInfo.ServerInfoElements["passwordPolicy"];
				if (passwordElement.Contains("minLength"))
				{
					passMinLgth = Int32.Parse(passwordElement["minLength"].ToString());
				}

				if (passwordElement.Contains("maxLength"))
				{
					passMaxLgth = Int32.Parse(passwordElement["maxLength"].ToString());
				}

				//Numeric
				if (passwordElement.Contains("isNumeric"))
				{
					string isNumeric = passwordElement["isNumeric"].ToString();
					if (string.Compare(isNumeric, "true", true) == 0)
					{
						passPolicy = "numeric";
					}
				}

				//Alpha Lower / Alpha Upper
				if (passwordElement.Contains("isAlpha"))
				{
					string isAlphaType = passwordElement["isAlpha"].ToString();
					if (string.Compare(isAlphaType, "true", true) == 0)
					{
						passPolicy = "alpha";
					}
				}

				//Alpha Numeric
				if (passwordElement.Contains("isAlphaNumeric"))
				{
					string isAlphaNumericType = passwordElement["isAlphaNumeric"].ToString();
					if (string.Compare(isAlphaNumericType, "true", true) == 0)
					{
						passPolicy = "alphanumeric";
					}
				} //Alpha Numeric
			} //Password Policy
		}

		/// <summary>
		/// Gets the server name from the connection string.
		/// Following are accepted formats
		/// /H/server_name
		/// /H/server_name/
		/// /server_name
		/// /server_name/
		/// server_name
		/// H=server_name
		/// H=server_name/
		/// </summary>
		/// <returns>server_name</returns>
		private string GetServerNameFromConnecToParam(string connectTo)
		{
			// Only text before the first blank is used, and the server is the last piece after
			// "=", "\" or "/". Example: "/H/host/" gives an empty last piece.
			string[] spaceSplit = connectTo.Split(null);
			string[] equalsAndSlashSplit = spaceSplit[0].Split("=\\/".ToCharArray());

			string serverName = string.Empty;
			if (equalsAndSlashSplit.Length > 0)
			{
				serverName = equalsAndSlashSplit[equalsAndSlashSplit.Length - 1];
			}
			
			return serverName;
		}

		/// <summary>
		/// Runs an operation, and all of the user defined steps therein.
		/// </summary>
		/// <param name="currentObj">Current Object type being proccessed</param>
		/// <param name="currentOperation">Current Opertion being proccessed</param>
		/// <param name="aliasTable">Alias Table</param>
		/// <param name="currentchangedAttributes">Changed Attributes in CSEntry</param>
		private void RunExportOperation(CSObjectType currentObj, Operation currentOperation, Hashtable aliasTable, string[] currentchangedAttributes, CSEntry currentCSentry)
		{
			foreach (object currentOperationStep in currentOperation.ExecutionSteps)
			{
				//If step is a FunctionRefence then run it through (make sure search is not paginated function)
				if (currentOperationStep is FunctionRef)
				{
					FunctionRef nextFuncRef = currentOperationStep as FunctionRef;
					FunctionDef nextFuncDef = _configParser.GetFunctionDef(nextFuncRef.Name);
					// When both conditions are set the function runs only when every IsPresent
					// attribute is present and at least one IsChanged attribute changed.
					if (IsStringSet(nextFuncRef.IsPresent) && IsStringSet(nextFuncRef.IsChanged))
					{
						if (EvalFunctionRefIsPresent(nextFuncRef.IsPresent, currentCSentry) && EvalFunctionRefIsChanged(nextFuncRef.IsChanged, currentchangedAttributes))
						{
							RunExportFunction(nextFuncDef, nextFuncRef.ParamAssignments, currentOperation.CSAttributes, aliasTable, currentchangedAttributes, currentCSentry);
						}
					} //Run Function IsPresent + IsChanged
					else if (IsStringSet(nextFuncRef.IsPresent))
					{
						if (EvalFunctionRefIsPresent(nextFuncRef.IsPresent, currentCSentry))
						{
							RunExportFunction(nextFuncDef, nextFuncRef.ParamAssignments, currentOperation.CSAttributes, aliasTable, currentchangedAttributes, currentCSentry);
						}
					} //Run Functions when CSEntry is present
					else if (IsStringSet(nextFuncRef.IsChanged))
					{
						if (EvalFunctionRefIsChanged(nextFuncRef.IsChanged, currentchangedAttributes))
						{
							RunExportFunction(nextFuncDef, nextFuncRef.ParamAssignments, currentOperation.CSAttributes, aliasTable, currentchangedAttributes, currentCSentry);
						}
					} //Run Function when Attributes are changed
					else
					{
						//Run Function Normally
						RunExportFunction(nextFuncDef, nextFuncRef.ParamAssignments, currentOperation.CSAttributes, aliasTable, currentchangedAttributes, currentCSentry);
					} //Run Function Normally
				} //if step was a function reference
				else if (currentOperationStep is string)
				{
					//Re-Evaluate time
					aliasTable["ma.currentRuntimeDate"] = _dateMgr.ToString();
					aliasTable["ma.currentRuntimeDateTime"] = _dateTimeMgr.Format(_dateTimeFormat);

					//Else it is an operation step
					string subOperation = currentOperationStep as string;
					// A sub-operation name that does not exist gives a null operation and the loop
					// throws on it.
					RunExportOperation(currentObj, currentObj.Operations[subOperation], aliasTable, currentchangedAttributes, currentCSentry);
				}
				else
				{
					throw new SAPMAException(_resourceMgr.GetString("MSG_INVALID_OPERATION"));
				}
			} //each step in operation
		}

		/// <summary>
		/// Runs an individual function in an operation
		/// </summary>
		/// <param name="bapiFunctionDef">Function Definition</param>
		/// <param name="aliasParameters">Parameters to pass to function</param>
		/// <param name="csAttributeMappings">CSAttribute Map</param>
		/// <param name="aliasTable">Alias Table containing reference to passed parameters</param>
		/// <param name="changedAttributes">Changed Attributes in CSEntry</param>
		/// <param name="csentry">Connector Entry being proccessed</param>
		private void RunExportFunction(FunctionDef bapiFunctionDef, Params aliasParameters, CSAttributes csAttributeMappings, Hashtable aliasTable, string[] changedAttributes, CSEntry csentry)
		{
			_sapBindingAgent.InitializeBapi(bapiFunctionDef, aliasTable);
			// Reference and literal parameters are set first and values from the entry second, so
			// an entry value overwrites a parameter set by both.
			SetBapiParametersFromRefParam(aliasParameters, aliasTable, csAttributeMappings, csentry);
			SetBapiParametersFromCSEntry(bapiFunctionDef, csAttributeMappings, aliasTable, changedAttributes, csentry);
			// Unlike import, this call uses the default invoke options.
			_sapBindingAgent.InvokeBapi();

			//Fetch Errors, or other Alias from BAPI Parameters as specified in Config
			ProcessBapiReturnParameters(bapiFunctionDef, aliasParameters, aliasTable);
		}

		/// <summary>
		/// Sets paramters to BAPI function based on CSEntry
		/// </summary>
		/// <param name="bapiFunctionDef">BAPI Function Definition</param>
		/// <param name="csAttributeMappings">CSAttribute Mappings</param>
		/// <param name="aliasTable">Reference to CSObject values</param>
		/// <param name="changedAttributes">List of changed FIM/Identity Manager Attributes</param>
		/// <param name="csentry">CSEntry object being processed</param>
		private void SetBapiParametersFromCSEntry(FunctionDef bapiFunctionDef, CSAttributes csAttributeMappings, Hashtable aliasTable, string[] changedAttributes, CSEntry csentry)
		{
			string subTypeValue = string.Empty;

			foreach (CSAttribute attributeMap in csAttributeMappings)
			{
				// Each mapping is judged by its own subtype.
				bool subTypeSupported = false;
				//Retrieve underlying property information
				string fimAttribute = string.Empty;
				string objectType = string.Empty;
				SAPMAUtils.ExtractObjectDotPropertyParts(attributeMap.Name, out objectType, out fimAttribute);

				//NOTE: We do not need to worry about individual structure fields in exports since we only need the structure to construct new relationships.
				//Entire structure must be sent for sub modifications such as Relationships.
				if (attributeMap.IsStructureType)
				{
					string parameterName = SAPMAUtils.GetParameterNameFromStructureInfo(bapiFunctionDef.Parameters, _configParser, attributeMap.StructureName, attributeMap.StructureFieldName);
					if (IsStringSet(parameterName))
					{
						//If the structure attribute is in the Changed Attr list - .Length attr is always included by
						//FIM/Identity Manager in changedAttributes.
						bool attributeExistsInChangedAttributes = SAPMAUtils.CheckArrayContainsValue(changedAttributes, fimAttribute);
						// Structure parameters are sent only when their attribute is in the
						// changed list, so unchanged data is not overwritten in SAP.
						if (attributeExistsInChangedAttributes)
						{
							string fimAttributeValue = string.Empty;
							if (csentry[fimAttribute].IsMultivalued && IsStringSet(attributeMap.StructureFieldName))
							{
								//Process Muli-valued attribute
								_sapBindingAgent.SetBapiParameterValue(parameterName, attributeMap.StructureFieldName, csentry[fimAttribute].Values);
							} //Multi-valued single field - no subtype
							else
							{
								//First Fetch the FIM/Identity Manageral's value..
								if (csentry[fimAttribute].IsPresent)
								{
									fimAttributeValue = csentry[fimAttribute].Value;
								} //FIM Property is present

								//Now fetch subtype of current parameter..we need to conglomerate everything for one structure into the same structure
								//instead of overwriting.
								subTypeValue = _sapBindingAgent.GetBapiParameterValue(parameterName, "SUBTYPE") as string;
								if (IsStringSet(subTypeValue))
								{
									subTypeSupported = true;
								}

								//If the bapi parameter is a simple structure value.
								//FIM/Identity Manager -> Structure Value
								//FIM/Identity Manager -> Structure Special Value
								//FIM/Identity Manager -> Struct [SUBTYPE] Value
								//FIM/Identity Manager -> Struct [SUBTYPE] -> Special Value
								if (IsStringSet(attributeMap.StructureFieldName))
								{
									//Use Subtype Logic
									if (subTypeSupported)
									{
										if (string.Compare(attributeMap.SubType, subTypeValue, true) == 0)
										{
											_sapBindingAgent.SetBapiParameterValue(parameterName, attributeMap.StructureFieldName, fimAttributeValue);
										}
									} //Structure has SubTypes
									else
									{
										_sapBindingAgent.SetBapiParameterValue(parameterName, attributeMap.StructureFieldName, fimAttributeValue);
									} //Structure has no SubTypes
								} //Structure Special Attribute
								else
								{
									//Structure Value
									bool attrValueIsSerialized = _sapBindingAgent.IsSerializedString(fimAttributeValue);

									object bapiObjectParameter = null;
									Type bapiParamterType = _sapBindingAgent.GetBapiParameterType(parameterName);
									
									try
									{
										// An empty attribute sends a new empty structure of the
										// parameter type instead of being skipped.
										if (IsStringSet(fimAttributeValue) == false)
										{
											bapiObjectParameter = _sapBindingAgent.CreateSapObject(_sapBindingAgent.GetBapiParameterTypeName(parameterName));
										}
										else
										{
											bapiObjectParameter = _sapBindingAgent.DeSerializeSapObject(fimAttributeValue, bapiParamterType);
									}
									}
									catch (Exception deserializeEx)
									{
										string errorMsg = string.Format(_resourceMgr.GetString("MSG_COULD_NOT_DESERIALIZE_OBJECT"), bapiParamterType.Name);
										throw new SAPMAException(errorMsg, deserializeEx);
									}
										

									//Use Subtype Logic
									if (subTypeSupported)
									{
										//Structure-S.C. Structure -> Structure -> Struct[STYPE] Structure Special Attribute (Z_FIM_FUNCTIONS) (temporal date not supported)
										if (string.Compare(attributeMap.SubType, subTypeValue, true) == 0)
										{
											//Structure to Serialied Structure
											_sapBindingAgent.SetBapiParameterToObject(parameterName, bapiObjectParameter);
										}
									} //Structure has SubTypes
									else
									{
										//Structure to Serialied Structure (No structures are nested... Try conversion anyway)
										_sapBindingAgent.SetBapiParameterValue(parameterName, bapiObjectParameter);
									} //Structure has no SubTypes
								} //Structure Special Attribute
							} //Single-Valued attribute
						}//changedAttributes contains the attribute which changed on FIM/Identity Manager Side.
					} //Could not determine correct parameter field.
				} //Process Relationship Objects
				else if (IsStringSet(attributeMap.AliasName))
				{
					string parameterName = attributeMap.AliasName;
					if (IsStringSet(parameterName))
					{
						if (csentry[fimAttribute].IsMultivalued)
						{						
							//Process Muli-valued attribute
							foreach (Value fimAttributeValue in csentry[fimAttribute].Values)
							{
							_sapBindingAgent.SetBapiParameterValue(parameterName, fimAttributeValue.ToString());
						}
						} //Multi-valued attribute
						else
						{
							//Single-Valued attribute
							string fimAttributeValue = string.Empty;
							if (csentry[fimAttribute].IsPresent)
						{
							fimAttributeValue = csentry[fimAttribute].Value;
							}

							subTypeValue = _sapBindingAgent.GetBapiParameterValue("SUBTYPE") as string;
							if (IsStringSet(subTypeValue))
							{
								subTypeSupported = true;
							}

							// A mapping with a subtype is sent only when it matches the function's
							// SUBTYPE; a mapping without one is sent only when the function has
							// none.
							if (subTypeSupported && (string.Compare(attributeMap.SubType, subTypeValue, true) == 0))
							{
								//Account For Subtyping
								_sapBindingAgent.SetBapiParameterValue(parameterName, fimAttributeValue);
							}
							else if (subTypeSupported == false && IsStringSet(attributeMap.SubType) == false)
							{
								_sapBindingAgent.SetBapiParameterValue(parameterName, fimAttributeValue);
							}
						} //Mult-Valued attribute
					} //Could not determine correct parameter field.
				} //If not a structure - then it could be a standalone REF param
			}// Foreach mapping to Bapi parameter
		}

		/// <summary>
		/// Sets the parameters to a BAPI function based on the reference parameters defined in the 
		/// operation step and the value it evaluates to
		/// </summary>
		/// <param name="aliasParameters">BAPI reference parameters to pass to the function</param>
		/// <param name="aliasTable">Current state of Alias as parameters are set</param>
		/// <param name="csAttributeMappings">CSAttribute Map</param>
		/// <param name="csentry">Current CSEntry</param>
		private void SetBapiParametersFromRefParam(Params aliasParameters, Hashtable aliasTable, CSAttributes csAttributeMappings, CSEntry csentry)
		{
			if (aliasParameters == null)
			{
				//Some function calls have no parameters passed in. Example BAPI_RELEASE on callfunction
				return;
			}

			//Funcion Param Iteration
			foreach (Param nextParam in aliasParameters)
			{
				string parameterStructName = string.Empty;
				string parameterFieldName = string.Empty;

				//Sub-structure parameter
				if (nextParam.Name.IndexOf(".") > 0)
				{
					SAPMAUtils.ExtractObjectDotPropertyParts(nextParam.Name, out parameterStructName, out parameterFieldName);
				}//StructName.Field parameter
				else
				{
					//Top level parameter
					parameterStructName = nextParam.Name;
					parameterFieldName = string.Empty;
				} //StructName parameter

				//We will either have a ref param, or a value param set
				if (nextParam.IsRef)
				{
					string objName = string.Empty;
					string objPropName = string.Empty;
					string objPropValue = string.Empty;
					if (nextParam.Alias.IndexOf(".") > 0)
					{
						// A dotted alias is first looked up as a whole key, because system
						// variables such as "ma.lastrundate" are stored with the dot.
						if (aliasTable.Contains(nextParam.Alias))
						{
							objPropValue = aliasTable[nextParam.Alias] as string;
						}
						else
						{
							// Reference (ref) parameter is a structure and has dot notation

							// Check to see if it is an Internal System Variable
							if (IsInternalSystemVariable(nextParam.Alias) == false)
							{
								SAPMAUtils.ExtractObjectDotPropertyParts(nextParam.Alias, out objName, out objPropName);
							}
							else
							{
								// A system variable is looked up by its full name; objPropName then
								// stays empty.
								objName = nextParam.Alias;
							}

							// A missing alias stops the call and names both the alias and the
							// parameter.
							if (aliasTable.Contains(objName) == false)
							{
								throw new ArgumentException(string.Format(_resourceMgr.GetString("MSG_ALIAS_DOES_NOT_EXIST"), nextParam.Alias, nextParam.Name));
							}

							object obj = aliasTable[objName] as SAPStructure;
							objPropValue = _sapBindingAgent.GetObjectPropertyValue(obj, objPropName);
						}
					}
					else
					{
						//Reference Parameter
						if (aliasTable.Contains(nextParam.Alias) == false)
						{
							throw new ArgumentException(string.Format(_resourceMgr.GetString("MSG_ALIAS_DOES_NOT_EXIST"), nextParam.Alias, nextParam.Name));
						}

						objPropValue = aliasTable[nextParam.Alias] as string;
					}


					if (IsStringSet(parameterFieldName))
					{
						//Dot Notation on Reference Parameter (structure. -> field)
						_sapBindingAgent.SetBapiParameterValue(parameterStructName, parameterFieldName, objPropValue);
					} //Structure.Field
					else
					{
						//Reference Parameter
						_sapBindingAgent.SetBapiParameterValue(nextParam.Name, objPropValue);
					} //Structure.Field
				} //nextParam is Ref
				else if (IsStringSet(nextParam.Value))
				{
					//Value Parameter
					if (IsStringSet(parameterFieldName))
					{
						_sapBindingAgent.SetBapiParameterValue(parameterStructName, parameterFieldName, nextParam.Value);
					} //Structure.Field
					else
					{
						//Top level parameter
						_sapBindingAgent.SetBapiParameterValue(parameterStructName, nextParam.Value);
					} //Structure
				}
				else if (nextParam.ParamProperties.Count > 0)
				{
					//We are dealing with a table which needs to be fabricated from Param Properties.
					//All Junctions are passed as paramProperties.  They do not exibit the same functionality
					//as Relationships, within any reference to a FieldValue/Literal part, so that is not supported also.
					//In Theory, all syncable properties MUST be top level structures

					SetTableParameterFromParamProperties(nextParam, csAttributeMappings, csentry, aliasTable);
				}
			} //Each Func Parameter
		}

		/// <summary>
		/// Sets a parameters of a table based on Function Parameter Properties.  Constructs
		/// an entire BAPI Table from data in configuration.
		/// </summary>
		/// <param name="fromParam">Function Parameter which needs to be mapped</param>
		/// <param name="csAttributeMappings">Configuration for creating table properties</param>
		/// <param name="csentry">CSEntry being proccessed</param>
		/// <param name="aliasTable">Alias table to check for dot notation references</param>
		private void SetTableParameterFromParamProperties(Param fromParam, CSAttributes csAttributeMappings, CSEntry csentry, Hashtable aliasTable)
		{
			//We are dealing with a table which needs to be fabricated from Param Properties.
			//All Junctions are passed as paramProperties.  They do not exibit the same functionality
			//as Relationships, within any reference to a FieldValue/Literal part, so that is not supported also.
			//In Theory, all syncable properties MUST be top level structures
			
			object objectToPopulate = null;
			string parameterStructName = string.Empty;
			string parameterFieldName = string.Empty;
			string paramPropStructName = string.Empty;

			//Bapi Table Name
			if (fromParam.Name.IndexOf(".") > 0)
			{
				SAPMAUtils.ExtractObjectDotPropertyParts(fromParam.Name, out parameterStructName, out parameterFieldName);
			}
			else
			{
				parameterStructName = fromParam.Name;
			}

			//Seed ObjectToPopulate with Param Properties
			foreach (ParamProperty paramProperty in fromParam.ParamProperties)
			{
				// A property needs a structure and a field; its value is a literal or an alias.
				if (IsStringSet(paramProperty.Structure) && IsStringSet(paramProperty.Field))
				{
					if (objectToPopulate == null)
					{
						//Create Intance
						objectToPopulate = _sapBindingAgent.CreateSapObject(paramProperty.Structure);
						paramPropStructName = paramProperty.Structure;
					} // Imstantiate
				
					//Set Values
					if (IsStringSet(paramProperty.Value))
					{
						_sapBindingAgent.SetObjectProperty(objectToPopulate, paramProperty.Field, paramProperty.Value);
					} //Is a Hardcoded String
					else if (IsStringSet(paramProperty.Alias) && paramProperty.IsRef && (aliasTable[paramProperty.Alias] is string))
					{
						string paramFieldvalue = (string)aliasTable[paramProperty.Alias];
						_sapBindingAgent.SetObjectProperty(objectToPopulate, paramProperty.Field, paramFieldvalue);
					} //Is an AliasEntry
				} //All Values are set
			} //Mapping to all application properties.

			if (objectToPopulate != null)
			{
				//Using CSEntry as a data source, set SAP Structure properties to a value; an import
				//step has no entry, so no attribute mapping applies.
				if (csentry != null)
				{
					SetStructurePropertiesFromCSEntry(ref objectToPopulate, csAttributeMappings, csentry, paramPropStructName);
				}

				//Save Structure Specified by tebleName.
				_sapBindingAgent.SetBapiParameterToObject(parameterStructName, objectToPopulate);
			} //Proccess Jucntion else do nothing..
		}

		/// <summary>
		/// Sets a Portion of a Structure by iterating over all of its fields and mapping
		/// their corresponding attribute value into it from CSEntry.
		/// </summary>
		/// <param name="targetStructure">S.C. Structure to populate fields from CSEntry</param>
		/// <param name="csAttributeMappings">CSAttribute Mapping Collection</param>
		/// <param name="csentry">CSEntry to use as data source</param>
		/// <param name="paramPropStructName">Structure to extract configuration from</param>
		private void SetStructurePropertiesFromCSEntry(ref object targetStructure, CSAttributes csAttributeMappings, CSEntry csentry, string paramPropStructName)
		{
			string cSEntryAttrName = string.Empty;

			//Map Remaining Fields from SAP->CSEntry with defined attribute mappings
			FieldDefs structFields = _configParser.GetStructureDef(paramPropStructName).Fields;
			foreach (FieldDef structField in structFields)
			{
				string cSEntryAttrVal = string.Empty;
				bool subTypeSupported = false;

				// The subtype is read again for every field, so the fields set in this loop decide
				// which mappings later fields use.
				string structSubType = _sapBindingAgent.GetObjectPropertyValue(targetStructure, "SUBTYPE");
				if (IsStringSet(structSubType))
				{
					subTypeSupported = true;
				}

				//Factor Out Subtype if included in attributes map
				if (subTypeSupported)
				{
					cSEntryAttrName = SAPMAUtils.GetCSEntryNameFromAttributeMap(csAttributeMappings, paramPropStructName, structSubType, structField.Name);
				} //Subtype was found
				else
				{
					cSEntryAttrName = SAPMAUtils.GetCSEntryNameFromAttributeMap(csAttributeMappings, paramPropStructName, null, structField.Name);
				} //Subtype not found

				if (IsStringSet(cSEntryAttrName))
				{
					//We have a structure value, set it to targetStructure
					if (csentry[cSEntryAttrName].IsPresent)
					{
						cSEntryAttrVal = csentry[cSEntryAttrName].Value;
					}

					// A mapped attribute that is not present sets the field to empty, clearing any
					// value set from properties.
					_sapBindingAgent.SetObjectProperty(targetStructure, structField.Name, cSEntryAttrVal);
				} //Structure field exists as part of mapping.
			} //Fielddef Iteration
		}
		#endregion

		#region HelperFunctions

		#region PrivateValidators
		private void ValidateConnectionParameters(string connectTo, string user, string password) 
		{
			if (!IsStringSet(connectTo))
			{
				throw new ArgumentNullException(_resourceMgr.GetString("MSG_CONNECT_TO_PARAM_DOES_NOT_EXIST"));
			}
			
			if (!IsStringSet(user))
			{
				throw new ArgumentNullException(_resourceMgr.GetString("MSG_SAP_USER_PARAM_DOES_NOT_EXIST"));
			}

			// An empty password is refused here instead of being sent to SAP.
			if (!IsStringSet(password))
			{
				//FIM/Identity Manager will save an empty string to the Cspasswords.xml, with passwords when it is cleared, 
				//however Management Agents think they are still able to retrieve them with the Decrypt() operation?
				//
				//This is a bug based on the dissonance between (The ability to clear passwords on the configuration page,
				//and MA Api mismatch (BeginConnection-No Change Password, BeginExport() - Changed password.)
				throw new ArgumentNullException(_resourceMgr.GetString("MSG_USER_PASSWORD_DOES_NOT_EXIST"));
			}
		}

		/// <summary>
		/// Validates the existence of objects defined in management agent
		/// 
		/// This method should be called on an ExtensibleManagmentAgentOperation instance
		/// as an operation is about to be proccessed.
		/// </summary>
		/// <param name="types">Types to be processed</param>
		private void ValidateObjectsExistsInConfiguration(TypeDescriptionCollection types)
		{
			foreach (TypeDescription type in types)
			{
				if (_configParser.ObjectTypes[type.Name] == null)
				{
					throw new SAPMAException(string.Format(_resourceMgr.GetString("MSG_OBJECTTYPE_NOT_SUPPORTED"), type.Name));
				}
				else
				{
					// Every requested attribute must exist in the configured schema, so a schema
					// mismatch stops the run before connecting.
					ValidateCSAttributesInSchema(type.Attributes, type.Name);
				}
			} //Each Object/Operation to process
		}

		/// <summary>
		/// Validates the exsitence of SCSchema Attributes in Configuration.
		/// </summary>
		/// <param name="attributes">Attributes to Process</param>
		/// <param name="objectTypeName">ObjectType to process</param>
		private void ValidateCSAttributesInSchema(AttributeDescriptionCollection attributes, string objectTypeName)
		{
			CSObjectType objectType = _configParser.ObjectTypes[objectTypeName];
			SchemaAttributes schemaAttributes = objectType.SchemaAttributes;

			foreach (AttributeDescription attribute in attributes)
			{
				if (!schemaAttributes.Contains(attribute.Name))
				{
					throw new SAPMAException(string.Format(_resourceMgr.GetString("MSG_ATTRIBUTE_NOT_EXISTS"), objectTypeName + "." + attribute.Name));
				}
			}
		}
		#endregion

		#region PrivateUtilities
		/// <summary>
		/// Tests a string to see if it is Empty, or NULL..
		/// </summary>
		/// <param name="text">Text String to Test</param>
		/// <returns>false if the string is empty, or NULL, true otherwise</returns>
		private static bool IsStringSet(string text)
		{
			if (text == null)
			{
				return false;
			}
			
			// Only trailing whitespace is removed, so a string made only of whitespace counts as
			// not set.
			string trimmedText = text.TrimEnd();
            if (string.Compare(trimmedText, string.Empty) == 0)
            {
                return false;
            }

			if (trimmedText.Length < 1)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// This method tests to see if a varible name is an internal system variable name.
		/// </summary>
		/// <param name="name">Name of variable</param>
		/// <returns>True if variable is internal system variable, false otherwise</returns>
		private bool IsInternalSystemVariable(string name)
		{
			bool isInternalSysVar = false;

			// Exact and case-sensitive matching.
			switch (name)
			{
				case "ma.lastrundate":
				case "ma.currentRuntimeDate":
				case "ma.currentRuntimeDateTime":
				case "ma.runtimeGeneratedPassword":
					isInternalSysVar = true;
					break;
			}

			return isInternalSysVar;
		}

		/// <summary>
		/// Evaluates IsPresent function reference to test if it can be processed.
		/// </summary>
		/// <param name="funcRefAttributes">IsPresent references</param>
		/// <returns>True if all parameters defined in IsPresent are Present, False otherwise</returns>
		private bool EvalFunctionRefIsPresent(string funcRefAttributes, CSEntry currentCSentry)
		{
			if (IsStringSet(funcRefAttributes) == false)
			{
				return false;
			}

			char[] sep1 = new char[] { ';' };
			char[] sep2 = new char[] { '.' };
			string[] isPresentCollection = funcRefAttributes.Split(sep1);
			foreach (string isPresentEntry in isPresentCollection)
			{
				string[] isPresentParts = isPresentEntry.Split(sep2);

				//if Structure.Attribut (Disabled) or Attribute (Not Disabled)
				string attr = isPresentParts[0];
				if (isPresentParts.Length > 1)
				{
					attr = isPresentParts[1];
				}

				// An empty entry, such as one from a trailing ";", tests an attribute with an
				// empty name.
				if (currentCSentry[attr].IsPresent == false)
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Evaluates IsChanged function attribute reference to test if it can be processed.
		/// </summary>
		/// <param name="attributes">IsChanged references</param>
		/// <param name="changedAttributes">Attributes which have changed in Connector Entry</param>
		/// <returns>True if any referenced attribute has changed, false otherwise</returns>
		private bool EvalFunctionRefIsChanged(string attributes, string[] changedAttributes)
		{
			if (IsStringSet(attributes) == false)
			{
				return false;
			}

			// With no changed attributes, a function guarded by IsChanged never runs.
			if (changedAttributes.Length <= 0)
			{
				return false;
			}

			char[] sep1 = new char[] { ';' };
			char[] sep2 = new char[] { '.' };
			string[] isChangedCollection = attributes.Split(sep1);
			foreach (string isChangedEntry in isChangedCollection)
			{
				string[] isChangedParts = isChangedEntry.Split(sep2);

				//if Structure.Attribut (Disabled) or Attribute (Not Disabled)
				string attr = isChangedParts[0];
				if (isChangedParts.Length > 1)
				{
					attr = isChangedParts[1];
				}

				if (IsChangedAttribute(attr, changedAttributes) == true)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Determines if an attribute is in changedAttributes.
		/// </summary>
		/// <param name="changedAttrName">Attribute to Test</param>
		/// <param name="changedAttributes">ChangedAttributes</param>
		/// <returns>True if the attribute is in changedAttributes, false otherwise</returns>
		private bool IsChangedAttribute(string changedAttrName, string[] changedAttributes)
		{
			foreach (string attrName in changedAttributes)
			{
				if (string.Compare(changedAttrName, attrName, true) == 0)
				{
					return true;
				}
			}

			return false;
		}
		#endregion

		#endregion //HelperFunctions
	}
}
