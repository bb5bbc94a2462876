/*
 * Downloads SAP function-interface metadata over RFC, keeps it in an SAPMetadataCacheManager, and
 * serves later lookups and searches from that cache alone. DownloadAndCacheMetadata empties the
 * cache, records server settings, lists function names that match the semicolon-separated filter,
 * extracts each interface and its structures, then commits everything and saves.
 * GetBapiMetadataInfo, the search methods and the settings accessors only read from or write to
 * the cache manager and never contact SAP. The cache file name comes from a host token in the
 * connection string, or from registry offline-mode settings for the parameterless constructor.
 * _activeSapConnection is opened lazily by OpenConnection and reused by every extraction call.
 */
namespace Microsoft.MetadirectoryServices.ERP
{
	using System;
	using System.Collections;
	using System.Data;
	using System.IO;
	using System.Text;
	using System.Text.RegularExpressions;

	using SAP.Connector;
	using Microsoft.Win32;

	/// <summary>
	/// Raised when a value the adapter needs is missing, such as a host token in the connection
	/// string or a connection returned as null.
	/// </summary>
	[Serializable]
	public class SAPMAGeneratorException : Exception 
	{
		public SAPMAGeneratorException() : base() {}
		public SAPMAGeneratorException(string message) : base(message) {}
		public SAPMAGeneratorException(string message, Exception innerException) : base(message, innerException) {}
		/// <summary>
		/// Serialization constructor, required so this [Serializable] exception can be rebuilt
		/// after crossing a serialization boundary.
		/// </summary>
		protected SAPMAGeneratorException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base (info, context) {}
	}

	/// <summary>
	/// Implements the discovery, search, cache and version-query interfaces over one cache manager,
	/// which Dispose releases.
	/// </summary>
	public sealed class SchemaDiscoveryAdapter46 : ISAPBapiDiscovery, ISAPMAVersionQuery, IERPMetadataCacheMgr, ISAPBapiSearch, IDisposable
	{
		/// <summary>
		/// Single-character ABAP type codes, compared against the first character of an Exid field
		/// in GetTypeFromAbapExid.
		/// </summary>
		const char EXID_TYPE_CHAR = 'C';
		const char EXID_TYPE_INT = 'I';
		const char EXID_TYPE_NUM = 'N';
		const char EXID_TYPE_BCD = 'P';
		const char EXID_TYPE_DATE = 'D';
		const char EXID_TYPE_TIME = 'T';
		const char EXID_TYPE_FLOAT = 'F';
		const char EXID_TYPE_BYTE = 'X';
		const char EXID_TYPE_STRING = 'g';
		const char EXID_TYPE_XSTRING = 'y';
		const char EXID_TYPE_INT2 = 's';
		const char EXID_TYPE_INT1 = 'b';
		const char EXID_TYPE_STRUCTU = 'u';
		const char EXID_TYPE_STRUCTV = 'v';
		const char EXID_TYPE_TABLE = 'h';
		const char EXID_TYPE_EXCEPTION = 'E';

		/// <summary>
		/// Compared with the Paramclass of interface rows: "T" rows get an extra table wrapper
		/// structure, and "X" rows are never fetched as structures.
		/// </summary>
		const string CLASS_TYPE_TABLE = "T";
		/// <summary>
		/// Each entry between semicolons is sent as its own function-search pattern, so this
		/// default makes six separate searches.
		/// </summary>
		const string DEFAULT_BAPI_SEARCH_FILTER = "BAPI_USER*;BAPI_EMPL*;BAPI_PERS*;BAPI_HR*;Z*;Y*";

		const string REGKEY_APPLICATION_ROOT		= @"SOFTWARE\Microsoft\ERP Management Agent";

		const string THIS_ADAPTER_CLASSNAME = "SchemaDiscoveryAdapter46";

		const string BAPI_CACHEFILE_PREFIX = "BapiCache_";
		const string BAPI_SEARCH_FILTER_DELIMS = ";";
		const string CLASS_TYPE_EXCEPTION = "X";

		/// <summary>
		/// Pushed into the cache manager by every constructor and reported unchanged by
		/// MaximumRowCount.
		/// </summary>
		const int	MAX_ROWCOUNT = 1000;

		string m_applicationName = "ERP Management Agent Configuration Tool";

		/// <summary>
		/// Shared by ExtractBapiMetadataInfo and ExtractStructureMetadataInfo through
		/// OpenConnection; once set, it is reused for every later extraction.
		/// </summary>
		Connection _activeSapConnection = null;
		string _connectionString = string.Empty;

		/// <summary>
		/// Regular expressions, not literal releases; IsMatch is unanchored, so a pattern matches
		/// anywhere inside the release string, for example "46C" matches "46[B-D]".
		/// </summary>
		readonly string[] SUPPORTED_VERSIONS = new string[] 
			{ 
				"46[B-D]",
				"6[1-4]0",
			};

		string _filter = DEFAULT_BAPI_SEARCH_FILTER;
		SAPMetadataCacheManager _metadataCacheManager = null;
		/// <summary>
		/// Supplies the localized message text used in thrown exceptions.
		/// </summary>
		SharedResourceManager _sharedResources = SharedResourceManager.GetInstance();

		[System.Security.Permissions.EnvironmentPermissionAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Unrestricted=true)]
		public SchemaDiscoveryAdapter46()
		{
			_connectionString = string.Empty;
			string settingsFilename = GetOfflineModeCacheFilename();
			if (ConfigToolUtils.IsStringSet(settingsFilename))
			{
				_metadataCacheManager = new SAPMetadataCacheManager(settingsFilename);
			}
			else
			{
				_metadataCacheManager = new SAPMetadataCacheManager();
			}
			_metadataCacheManager.MaximumRowCount = MAX_ROWCOUNT;
		}

		[System.Security.Permissions.EnvironmentPermissionAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Unrestricted=true)]
		public SchemaDiscoveryAdapter46(string connectionString)
		{
			// Fails early, because GenerateCacheFileName below needs a host token taken from this
			// string.
			if (!ConfigToolUtils.IsStringSet(connectionString))
				throw new ArgumentException(string.Format("Argument '{0}' is empty or not set", "connectionString"));

			_connectionString = connectionString;
			_metadataCacheManager = new SAPMetadataCacheManager(GenerateCacheFileName());
			_metadataCacheManager.MaximumRowCount = MAX_ROWCOUNT;
		}

		[System.Security.Permissions.EnvironmentPermissionAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Unrestricted=true)]
		public SchemaDiscoveryAdapter46(Connection connection)
		{
			if (connection == null)
				throw new ArgumentException(string.Format("Argument '{0}' is empty or not set", "connection"));

			// Storing the caller's connection means OpenConnection will use it instead of fetching
			// one from the connection string.
			_activeSapConnection = connection;
			_connectionString = connection.ConnectionString;
			_metadataCacheManager = new SAPMetadataCacheManager(GenerateCacheFileName());
			_metadataCacheManager.MaximumRowCount = MAX_ROWCOUNT;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Releases only the cache manager and sets it to null; any later call that uses the
		/// manager then fails with a null reference.
		/// </summary>
		void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (_metadataCacheManager != null)
				{
					_metadataCacheManager.Dispose();
					_metadataCacheManager = null;
				}
			}
		}

		/// <summary>
		/// Fetches a connection from the stored string on first use, then opens it only if it is
		/// not already open, so repeated calls are cheap.
		/// </summary>
		private void OpenConnection()
		{
			if (_activeSapConnection == null)
			{
				_activeSapConnection = SAP.Connector.Connection.GetConnection(_connectionString);
			}	

			if (_activeSapConnection == null)
			{
				throw new SAPMAGeneratorException(string.Format(_sharedResources.GetString("MSG_UNEXPECTED_NULL_CONDITION"), "_activeSapConnection"));
			}

			if (!_activeSapConnection.IsOpen)
			{
				_activeSapConnection.Open();
			}
		}

		private void CloseConnection()
		{
			if (_activeSapConnection != null)
			{
				_activeSapConnection = null;
			}
		}

		#region ISAPBapiDiscovery Members

		public string ConnectionString
		{
			get { return _connectionString; }

			// Only the stored string changes: an already opened _activeSapConnection and the cache
			// manager's file name stay as they were.
			set
			{
				if (!ConfigToolUtils.IsStringSet(value))
					throw new ArgumentException(string.Format("Argument '{0}' is empty or not set", "connectionString"));

				_connectionString = value;
			}
		}
	
		/// <summary>
		/// Split in GetBapiSearchSpecList is called on this value, so it must not be null when a
		/// download runs.
		/// </summary>
		public string Filter
		{
			get { return _filter; }
			set { _filter = value; }
		}

		public string DefaultFilter
		{
			get { return DEFAULT_BAPI_SEARCH_FILTER; }
		}


		#endregion

		#region ISAPBapiSearch Members

		[System.Security.Permissions.EnvironmentPermissionAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Unrestricted=true)]
		public string[] SearchBapiByName(string bapiName)
		{
			string[] bapiList = new string[0];

			if (ConfigToolUtils.IsStringSet(bapiName))
				bapiList = _metadataCacheManager.SearchBapiByName(bapiName);

			return bapiList;
		}

		[System.Security.Permissions.EnvironmentPermissionAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Unrestricted=true)]
		public string[] SearchBapiByStructureName(string structureName)
		{
			string[] bapiList = new string[0];

			if (ConfigToolUtils.IsStringSet(structureName))
				bapiList = _metadataCacheManager.SearchBapiByStructureName(structureName);

			return bapiList;
		}

		public int MaximumRowCount
		{
			get
			{
				return MAX_ROWCOUNT;
			}
		}
		#endregion

		#region ISchemaDiscovery Members

		[System.Security.Permissions.EnvironmentPermissionAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Unrestricted=true)]
		public ERPFunctionMetadata GetBapiMetadataInfo(string bapiName)
		{
			if (!ConfigToolUtils.IsStringSet(bapiName))
				throw new ArgumentNullException(string.Format("Argument '{0}' is empty or not set", "bapiName"));

			ERPFunctionMetadata metaFunc;
			ERPStructureMetadata[] metaStructureList;
			if (GetBapiMetadataInfo(bapiName, out metaFunc, out metaStructureList))
				return metaFunc;
			else
				return null;
		}

		[System.Security.Permissions.EnvironmentPermissionAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Unrestricted=true)]
		public bool GetBapiMetadataInfo(string bapiName, out ERPFunctionMetadata functionInfo, out ERPStructureMetadata[] structuresInfo)
		{
			if (!ConfigToolUtils.IsStringSet(bapiName))
				throw new ArgumentNullException(string.Format("Argument '{0}' is empty or not set", "bapiName"));

			functionInfo = null;
			structuresInfo = new ERPStructureMetadata[0];
			functionInfo = _metadataCacheManager.GetFunction(bapiName);
			
			if (functionInfo == null)
				return false;

			// Get the structure information for this bapi commit the structures to cache
			ArrayList metaList = new ArrayList();
			ERPStructureMetadata structureInfo = null;
			foreach (ERPFunctionParameterMetadata parameterItem in functionInfo.Parameters)
			{
				if (parameterItem.Type == ERPMetadataStructureType.Table)
				{
					// Add table structure information
					structureInfo = GetStructureMetadataInfo(parameterItem.Structure);
					// Add structure information only when exists
					if (structureInfo != null)
						metaList.Add(structureInfo);

					// Get the structure for the table rows
					string rowStructureName = parameterItem.Structure.Substring(0, parameterItem.Structure.Length - "Table".Length);
					structureInfo = GetStructureMetadataInfo(rowStructureName);
					// Add structure information only when exists
					if (structureInfo != null)
						metaList.Add(structureInfo);
				}
				else if (parameterItem.Type == ERPMetadataStructureType.Structure)
				{
					structureInfo = GetStructureMetadataInfo(parameterItem.Structure);
					// Add structure information only when exists
					if (structureInfo != null)
						metaList.Add(structureInfo);
				}
			}
			
			// Keeps the empty array set above when nothing was found, so callers never receive
			// null.
			if (metaList.Count > 0)
			{
				structuresInfo = new ERPStructureMetadata[metaList.Count];
				metaList.CopyTo(structuresInfo, 0);
			}
			
			return true;
		}

		[System.Security.Permissions.EnvironmentPermissionAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Unrestricted=true)]
		public ERPStructureMetadata GetStructureMetadataInfo(string structureName)
		{
			// Cache lookup only; callers treat a null result as "not cached".
			return _metadataCacheManager.GetStructure(structureName);
		}

		#endregion

		#region IERPMetadataCacheMgr Members

		[System.Security.Permissions.EnvironmentPermissionAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Unrestricted=true)]
		public void LoadCacheFile(string cacheFilename)
		{
			// An empty name falls back to the name derived from the connection string, which
			// throws if no host token is present.
			if (!ConfigToolUtils.IsStringSet(cacheFilename))
				cacheFilename = GenerateCacheFileName();

			_metadataCacheManager.Load(cacheFilename);
		}

		[System.Security.Permissions.EnvironmentPermissionAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Unrestricted=true)]
		public void SaveCacheFile()
		{
			_metadataCacheManager.Save();
		}

		[System.Security.Permissions.EnvironmentPermissionAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Unrestricted=true)]
		public void AddFunctionDef(ERPFunctionMetadata functionMeta, bool addIfNotExists)
		{
			_metadataCacheManager.AddFunction(functionMeta, addIfNotExists);
		}

		[System.Security.Permissions.EnvironmentPermissionAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Unrestricted=true)]
		public void AddStructureDef(ERPStructureMetadata structureMeta, bool addIfNotExists)
		{
			_metadataCacheManager.AddStructure(structureMeta, addIfNotExists);
		}

		[System.Security.Permissions.EnvironmentPermissionAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Unrestricted=true)]
		public void AddSettings(string name, string value)
		{
			_metadataCacheManager.AddSettings(name, value);
		}

		[System.Security.Permissions.EnvironmentPermissionAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Unrestricted=true)]
		public string GetSettings(string name)
		{
			return _metadataCacheManager.GetSettings(name);
		}

		#endregion

		#region IMetadataDownload Members

		/// <summary>
		/// During a download, the begin event fires twice (first with 0, then with the function
		/// count), progress fires after each successful function with a ref cancel flag, and end
		/// always fires from the finally block.
		/// </summary>
		public event ConfigToolConstants.CacheBeginEventHandler OnBeginMetadataCaching;
		public event ConfigToolConstants.CacheProgressEventHandler OnMetadataCachingProgress;
		public event EventHandler OnEndMetadataCaching;

		#endregion

		#region IMAConfigDiscovery Members

		public string Name
		{
			get
			{
				// Type.Name carries no namespace, so the split returns the class name itself,
				// which GetSupportedVersionsFromRegistry uses as a registry subkey.
				string[] fullClassName = this.GetType().Name.Split(".".ToCharArray());
				
				return fullClassName[fullClassName.Length-1];
			}
		}

		/// <summary>
		/// Forms the last segment of the registry path read for offline-mode settings.
		/// </summary>
		public string ApplicationName
		{
			get {return m_applicationName;}
			set {m_applicationName = value;}
		}

		public bool IsEmpty
		{
			[System.Security.Permissions.EnvironmentPermissionAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Unrestricted=true)]
			get {return _metadataCacheManager.IsEmpty;}
		}

		public bool IsSchemaValid
		{
			[System.Security.Permissions.EnvironmentPermissionAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Unrestricted=true)]
			get {return _metadataCacheManager.IsSchemaValid;}
		}

		public string Filename
		{
			[System.Security.Permissions.EnvironmentPermissionAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Unrestricted=true)]
			get {return _metadataCacheManager.Filename;}
			[System.Security.Permissions.EnvironmentPermissionAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Unrestricted=true)]
			set {_metadataCacheManager.Filename = value;}
		}

		[System.Security.Permissions.EnvironmentPermissionAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Unrestricted=true)]
		public void TruncateCacheFile()
		{
			_metadataCacheManager.TruncateCacheFile();
		}

		[System.Security.Permissions.EnvironmentPermissionAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Unrestricted=true)]
		public bool DownloadAndCacheMetadata()
		{
			string cacheFilename = GenerateCacheFileName();

			bool userCanceled = false;
			int totalFuncDef = 0;
			int totalFuncFailed = 0;

			// Raised before any SAP call, so listeners see a start even if the server settings or
			// the function listing then fail.
			if (OnBeginMetadataCaching != null)
				OnBeginMetadataCaching(this, 0);

			try
			{
				ArrayList functionList = new ArrayList();
				ArrayList structureList = new ArrayList();

				// Truncate cache file content
				_metadataCacheManager.TruncateCacheFile();
			
				// Uses its own connection; an exception here propagates and only the end event is
				// raised.
				SaveSAPServerSettings();

				// Retrieve bapi list from SAP
				//
				string[] bapiList = GetBapiNamesFromSAP();
			
				int bapiCount = 0;
				
				if (bapiList.Length > 0)
				{
					if (OnBeginMetadataCaching != null)
						OnBeginMetadataCaching(this, bapiList.Length);

					foreach (string bapiName in bapiList)
					{
						// Get structures and functions definition from SAP
						ERPFunctionMetadata metaFunc;
						ERPStructureMetadata[] metaStructureList;

						// A failed function is counted and skipped without a progress event, but
						// the failures still count in the progress numerator.
						bool bGetMetadataFromSAP = ExtractBapiMetadataInfo(bapiName, out metaFunc, out metaStructureList);
						if (!bGetMetadataFromSAP)
						{
							// count failed BAPI definition
							totalFuncFailed++;
							continue;
						}
						else
						{
							// Add item to array for committing to cache file later
							//
							functionList.Add(metaFunc);
							foreach(ERPStructureMetadata structureItem in metaStructureList)
							{
								structureList.Add(structureItem);
							}
				
							totalFuncDef ++;
							bapiCount = totalFuncDef + totalFuncFailed;
							// UI notification that function and structures definition are downloaded from SAP and cached
							// Test if user has canceled the download operation
							if (OnMetadataCachingProgress != null)
							{
								// Counts processed functions, both failed and successful. Example:
								// 200 functions with 47 done and 3 failed gives 50 / 200 * 100 =
								// 25.
								float pctCompleted = (float)bapiCount / (float)bapiList.Length * 100;
								OnMetadataCachingProgress(this, pctCompleted, ref userCanceled);
								if (userCanceled)
								{
									// Returns before anything is added or saved, so the truncated
									// cache is not written; the finally block still raises the end
									// event.
									return false;
								}
							}
						}
					}
				
					// Save newly created metadata information to BapiCache
					// for future off-line processing
					//
					foreach (ERPFunctionMetadata funcDef in functionList)
					{
						_metadataCacheManager.AddFunction(funcDef, true);
					}
				
					foreach (ERPStructureMetadata structureDef in structureList)
					{
						_metadataCacheManager.AddStructure(structureDef, true);
					}
				}

				// Save metadata cache to file
				_metadataCacheManager.Save();
				
				// Runs after Save, so successful definitions stay persisted even when this throws.
				// Example: of 200 functions, 10 failures (>= 10.0) throw, while 9 failures return
				// false; of 20 functions, a single failure (>= 1.0) already throws.
				if (totalFuncFailed >= bapiList.Length * 0.05 && bapiList.Length > 0)
				{
					string msg = _sharedResources.GetString("MSG_DISCOVERY_COMPLETED_WITH_ERROR");
					throw new DiscoveryNotCompleteException(msg);
				}
			}
			finally
			{
				if (OnEndMetadataCaching != null)
				{
					OnEndMetadataCaching(this, EventArgs.Empty);
				}
			}

			// after all, everything goes well
			return (totalFuncFailed == 0) ? true : false;
		}

		/// <summary>
		/// Records the server identity and codepage details as name/value settings, so they can be
		/// queried later from the cache. Close runs in the finally block even if Open or a property
		/// read throws.
		/// </summary>
		private void SaveSAPServerSettings()
		{
			 SAPConnection sapconn = new SAPConnection(_connectionString);
			 if (sapconn != null)
			 {
				 try
				 {
					 // Save these information in to the cache for queries
					 sapconn.Open();
					 
					 _metadataCacheManager.AddSettings("APPLICATIONSERVER", sapconn.ApplicationServer);
					 _metadataCacheManager.AddSettings("SYSTEMID", sapconn.SystemID);
					 _metadataCacheManager.AddSettings("SYSTEMRELEASE", sapconn.SystemRelease);
					 _metadataCacheManager.AddSettings("KERNELRELEASE", sapconn.KernelRelease);
					 _metadataCacheManager.AddSettings("OWNCODEPAGE", sapconn.OwnCodepage);
					 _metadataCacheManager.AddSettings("CODEPAGEENCODING", (sapconn.CodepageEncoding.CodePage).ToString());
					 _metadataCacheManager.AddSettings("CODEPAGEENCODING_NAME", sapconn.CodepageEncoding.EncodingName);
					 _metadataCacheManager.AddSettings("PARTNERCODEPAGE", sapconn.PartnerCodepage);
				 }
				 finally
				 {
					 sapconn.Close();
				 }
			 }
		}

		/// <summary>
		/// Picks the first token starting with ASHOST, else with R3NAME (both compared uppercased),
		/// else any token ending in uppercase "HOST" as written. It then keeps the trailing run of
		/// characters that IsCharValidFileName accepts. For example, if '=' is rejected,
		/// "ashost=sap01" becomes "ASHOST=SAP01" and yields BapiCache_SAP01 in the assembly's
		/// directory.
		/// </summary>
		private string GenerateCacheFileName()
		{
			string fileNameSuffix = string.Empty;
			string hostName = string.Empty;

			// Parse connection string to determine appropriate CONNECTION string cachefile name
			string parsedConnectionString = PrepareConnectionStringForParsing(_connectionString);
			string[] parseStringArray = parsedConnectionString.Split(" ,;".ToCharArray());
			
			foreach(string parseString in parseStringArray)
			{
				if (parseString.ToUpper().StartsWith("ASHOST"))
				{
					hostName = parseString.ToUpper();
					break;
				}
			}
			
			if (!ConfigToolUtils.IsStringSet(hostName))
			{
				foreach(string parseString in parseStringArray)
				{
					if (parseString.ToUpper().StartsWith("R3NAME"))
					{
						hostName = parseString.ToUpper();
						break;
					}
				}
			}
			
			if (!ConfigToolUtils.IsStringSet(hostName))
			{
				foreach(string parseString in parseStringArray)
				{
					if (parseString.EndsWith("HOST"))
					{
						hostName = parseString.ToUpper();
						break;
					}
				}
			}

			// Reached for an empty connection string or one with no host-like token.
			if (!ConfigToolUtils.IsStringSet(hostName))
			{
				throw new SAPMAGeneratorException(string.Format(_sharedResources.GetString("MSG_UNEXPECTED_NULL_CONDITION"), "hostName"));
			}
			
			// Get the valid filename from hostName and append path
			//
			for (int i = hostName.Length-1; i >= 0; i--)
			{
				// Scans from the end and stops at the first rejected character, so only the value
				// after the last separator survives, in uppercase.
				if (ConfigToolUtils.IsCharValidFileName(hostName[i]))
				{
					fileNameSuffix = hostName[i] + fileNameSuffix;
				}
				else
				{
					break;
				}
			}
			
			// Get the current executing directory
			string executingDir = Path.GetDirectoryName(this.GetType().Assembly.Location);

			return executingDir + Path.DirectorySeparatorChar + BAPI_CACHEFILE_PREFIX + fileNameSuffix;
		}

		/// <summary>
		/// Returns empty unless EnableOfflineMode converts to true, which makes the constructor
		/// fall back to the parameterless cache manager.
		/// </summary>
		private string GetOfflineModeCacheFilename()
		{
			if (IsOfflineModeEnabled())
			{
				return this.GetApplicationSettingValue("OfflineCacheFilename");
			}
			else
			{
				return string.Empty;
			}
		}

		private bool IsOfflineModeEnabled()
		{
			string offlineModeEnabled = this.GetApplicationSettingValue("EnableOfflineMode");
			return ConfigToolUtils.ConvertStringToBoolean(offlineModeEnabled);
		}

		/// <summary>
		/// Reads from HKEY_CURRENT_USER under the application path. A missing key or value gives an
		/// empty string; a non-string value makes the cast throw InvalidCastException.
		/// </summary>
		private string GetApplicationSettingValue(string settingName)
		{
			string settingValue = string.Empty;
			string regPath = GetApplicationSettingsRegPath();
			
			RegistryKey settingsKey = Registry.CurrentUser.OpenSubKey(regPath);
			if (settingsKey != null)
			{
				try
				{
					settingValue = (string)settingsKey.GetValue(settingName);
				}
				finally
				{
					settingsKey.Close();
				}
			}

			if (settingValue != null)
			{
				return settingValue;
			}
			else
			{
				return string.Empty;
			}
		}

		private string GetApplicationSettingsRegPath()
		{
			// Path.Combine inserts a backslash, giving the root key followed by ApplicationName as
			// a subkey path.
			return Path.Combine(REGKEY_APPLICATION_ROOT, ApplicationName);
		}

		#endregion 

		#region Private Helper Functions

		[System.Security.Permissions.EnvironmentPermissionAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Unrestricted=true)]
		private bool ExtractBapiMetadataInfo(string bapiName, out ERPFunctionMetadata functionInfo, out ERPStructureMetadata[] structuresInfo)
		{
			OpenConnection();

			// Get Interface definition
			SchemaDiscoveryProxy46 proxy = new SchemaDiscoveryProxy46();
			proxy.Connection = _activeSapConnection;

			functionInfo = new ERPFunctionMetadata();
			structuresInfo = new ERPStructureMetadata[0];
			functionInfo.Name = bapiName;

			RFC_FUNINTTable functionDef = new RFC_FUNINTTable(); // class auto generated by sapnco tool
			
			try
			{
				proxy.Rfc_Get_Function_Interface(bapiName, null, null, ref functionDef);
			}
			catch (Exception)
			{
				return false;
			}

			// Instantiation of structures information
			ArrayList structureMetaList = new ArrayList();

			// Inspect the interface for structure names and
			// metadata information. 
			//
			try
			{
				for (int paramIndex = 0; paramIndex < functionDef.Count; paramIndex++)
				{
					RFC_FUNINT item = functionDef[paramIndex];
					string metaType = item.Exid;
					string rfcClassType = item.Paramclass;
					
					// Get all structures used in this function
					if (!ConfigToolUtils.IsStringSet(item.Fieldname.Trim()) && 
						!rfcClassType.Equals(CLASS_TYPE_EXCEPTION))
					{
						// Get structure definition
						ERPStructureMetadata metaStructure = ExtractStructureMetadataInfo(item.Tabname);
						structureMetaList.Add(metaStructure);
						
						
						// Create metadata information in model. Some structures can be table structure
						// for example: BAPI_USER_GETLIST
						//
						if (rfcClassType.Equals(CLASS_TYPE_TABLE))
						{
							// Need to create one for the parent table structures
							ERPStructureMetadata metaStructureTable = CreateTableForStructure(item.Tabname);
							structureMetaList.Add(metaStructureTable);
						}
					}
					
					// Create function metadataparameter
					//
					ERPFunctionParameterMetadata funcMetaParameter = new ERPFunctionParameterMetadata();

					// "I" rows become inputs, "E" rows outputs and "T" rows input/output tables.
					// Every other class, including "X", is recorded as an exception carrying the
					// row's text.
					switch(rfcClassType)
					{
						case "I" :
							funcMetaParameter.Name = item.Parameter;
							funcMetaParameter.Decimals = item.Decimals;
							funcMetaParameter.Position = item.Position;
							funcMetaParameter.Direction = ERPMetadataDirection.Input;
							funcMetaParameter.Length = item.Intlength;
							funcMetaParameter.Optional = IsParameterOptional(item);
							funcMetaParameter.Type = GetTypeFromAbapExid(metaType[0]);
							funcMetaParameter.Structure = item.Tabname;
							functionInfo.Parameters.Add(funcMetaParameter);
							break;
						case "E" :
							funcMetaParameter.Name = item.Parameter;
							funcMetaParameter.Decimals = item.Decimals;
							funcMetaParameter.Position = item.Position;
							funcMetaParameter.Direction = ERPMetadataDirection.Output;
							funcMetaParameter.Length = item.Intlength;
							funcMetaParameter.Optional = IsParameterOptional(item);
							funcMetaParameter.Type = GetTypeFromAbapExid(metaType[0]);
							funcMetaParameter.Structure = item.Tabname;
							functionInfo.Parameters.Add(funcMetaParameter);
							break;
						case "T" : 
							funcMetaParameter.Name = item.Parameter;
							funcMetaParameter.Decimals = item.Decimals;
							funcMetaParameter.Position = item.Position;
							funcMetaParameter.Direction = ERPMetadataDirection.InputOutput;
							funcMetaParameter.Length = item.Intlength;
							funcMetaParameter.Optional = IsParameterOptional(item);
							funcMetaParameter.Type = ERPMetadataStructureType.Table;
							funcMetaParameter.Structure = item.Tabname;
							functionInfo.Parameters.Add(funcMetaParameter);
							break;
						default :
							SAPBapiException sapBapiException = new SAPBapiException(item.Paramtext);
							functionInfo.Exceptions.Add(sapBapiException);
							break;
					}
				}

				// Copied only after every row succeeded, so a failure part-way leaves the output
				// at the empty array set earlier.
				structuresInfo = new ERPStructureMetadata[structureMetaList.Count];
				for (int i = 0; i < structureMetaList.Count; i++)
					structuresInfo[i] = (ERPStructureMetadata) structureMetaList[i];
			}
			catch (Exception)
			{
				return false;
			}
			
			// no error occurs
			return true;
		}
	
		/// <summary>
		/// Throws on an empty name, and lets proxy exceptions propagate, so
		/// ExtractBapiMetadataInfo's catch turns them into a false result. Length2 and Offset2 are
		/// always zero because only the single offset and length from the server are recorded.
		/// </summary>
		private ERPStructureMetadata ExtractStructureMetadataInfo(string structureName)
		{
			if (!ConfigToolUtils.IsStringSet(structureName))
				throw new ArgumentException(string.Format("Argument '{0}' is empty or not set", "structureName"));

			OpenConnection();

			SchemaDiscoveryProxy46 proxy = new SchemaDiscoveryProxy46();
			proxy.Connection = _activeSapConnection;

			int totalLength = 0;
			RFC_FIELDSTable fieldsDef = new RFC_FIELDSTable();
			proxy.Rfc_Get_Structure_Definition(structureName, out totalLength, ref fieldsDef);

			// Populate field information
			ERPStructureMetadata structureInfo = new ERPStructureMetadata();
			structureInfo.ERPType = ERPMetadataStructureType.Structure;
			structureInfo.Name = structureName;
			structureInfo.Length = totalLength;
			
			for (int fieldIndex = 0; fieldIndex < fieldsDef.Count; fieldIndex++)
			{
				ERPFieldMetadata fieldInfo = new ERPFieldMetadata();
				fieldInfo.Name = fieldsDef[fieldIndex].Fieldname;
				fieldInfo.Decimals = fieldsDef[fieldIndex].Decimals;
				fieldInfo.Length = fieldsDef[fieldIndex].Intlength;
				fieldInfo.Length2 = 0;
				fieldInfo.Offset = fieldsDef[fieldIndex].Offset;
				fieldInfo.Offset2 = 0;
				fieldInfo.ERPType = GetTypeFromAbapExid(fieldsDef[fieldIndex].Exid[0]);
				structureInfo.Fields.Add(fieldInfo);
			}

			return structureInfo;
		}
		
		/// <summary>
		/// Uses a connection obtained directly from the connection string rather than
		/// _activeSapConnection. A search spec the server rejects with RfcAbapException is skipped;
		/// any other exception propagates. Names matched by more than one spec are listed once per
		/// match, because no duplicates are removed.
		/// </summary>
		private string[] GetBapiNamesFromSAP()
		{
			ArrayList funcList = new ArrayList();

			// Search the remote for Function Names (from RFC_FUNCTION_SEARCH)
			//
			RFCFUNCTable functionsDef; // class auto generated by sapnco tool
			SchemaDiscoveryProxy46 proxy = new SchemaDiscoveryProxy46();
			proxy.Connection = SAP.Connector.Connection.GetConnection(_connectionString);

			string[] bapiSearchList = GetBapiSearchSpecList();
			
			foreach (string bapiSearchSpec in bapiSearchList)
			{
				if (ConfigToolUtils.IsStringSet(bapiSearchSpec))
				{
					functionsDef = new RFCFUNCTable();
					try
					{
						proxy.Rfc_Function_Search(bapiSearchSpec, null, null, ref functionsDef);
					}
					catch (RfcAbapException)
					{
						// Custom BAPI search filter does not exists at target R3.
						continue;
					}
					for (int functionIndex = 0; functionIndex < functionsDef.Count; functionIndex++)
					{
						string funcName = functionsDef[functionIndex].Funcname;
						
						if (ConfigToolUtils.IsStringSet(funcName))
							funcList.Add(funcName);
					}
				}
			}

			string[] bapiNameList = new string[funcList.Count];
			funcList.CopyTo(bapiNameList, 0);
			return bapiNameList;
		}
		
		private string[] GetBapiSearchSpecList()
		{
			// Entries are trimmed but kept when empty, as with "A;;B" or a trailing ';'; the
			// caller skips the empty ones.
			string[] bapiSearchList = _filter.Split(BAPI_SEARCH_FILTER_DELIMS.ToCharArray());
			for (int i = 0; i < bapiSearchList.Length; i++)
			{
				bapiSearchList[i] = bapiSearchList[i].Trim();
			}
			
			return bapiSearchList;
		}

		/// <summary>
		/// Builds the wrapper for a table parameter: "BAPIRET2" becomes a Table named
		/// "BAPIRET2Table" with one Table-typed field named "BAPIRET2".
		/// </summary>
		private static ERPStructureMetadata CreateTableForStructure(string structureName)
		{
			ERPStructureMetadata structure = new ERPStructureMetadata();
			structure.Name = structureName + "Table";
			structure.ERPType = ERPMetadataStructureType.Table;
			
			ERPFieldMetadata fieldInTable = new ERPFieldMetadata();
			fieldInTable.Name = structureName;
			fieldInTable.ERPType = ERPMetadataStructureType.Table;
			structure.Fields.Add(fieldInTable);

			return structure;
		}

		/// <summary>
		/// Maps only the first character of the code; both integer codes give Integer, and the
		/// exception code and any unlisted code fall through to String.
		/// </summary>
		private ERPMetadataStructureType GetTypeFromAbapExid(char exid)
		{
			switch (exid)
			{
				case EXID_TYPE_CHAR:
					return ERPMetadataStructureType.String;

				case EXID_TYPE_INT:
				case EXID_TYPE_INT1:
					return ERPMetadataStructureType.Integer;

				case EXID_TYPE_NUM:
					return ERPMetadataStructureType.Numeric;
				
				case EXID_TYPE_BCD:
					return ERPMetadataStructureType.BCD;

				case EXID_TYPE_DATE:
					return ERPMetadataStructureType.Date;

				case EXID_TYPE_TIME:
					return ERPMetadataStructureType.Time;

				case EXID_TYPE_FLOAT:
					return ERPMetadataStructureType.Float;

				case EXID_TYPE_BYTE:
					return ERPMetadataStructureType.ByteArray;

				case EXID_TYPE_INT2:
					return ERPMetadataStructureType.Integer;
				
				case EXID_TYPE_STRUCTU:
				case EXID_TYPE_STRUCTV:
					return ERPMetadataStructureType.Structure;
				
				case EXID_TYPE_STRING:
				case EXID_TYPE_XSTRING:
					return ERPMetadataStructureType.XString;
				
				case EXID_TYPE_TABLE:
					return ERPMetadataStructureType.Table;

				default:
					return ERPMetadataStructureType.String;
			}
		}
			
		#endregion

		#region ISAPMAVersionQuery Members

		/// <summary>
		/// Tries the built-in patterns first, then the registry ones, and stops at the first match;
		/// "46C" matches at once, while "620" needs a registry pattern. A null release makes
		/// IsMatch throw, and an invalid registry pattern makes the Regex constructor throw.
		/// </summary>
		public bool IsVersionSupported(string ReleaseNumber)
		{
			foreach(string supportedVersion in SUPPORTED_VERSIONS)
			{
				Regex regex = new Regex(supportedVersion, RegexOptions.IgnoreCase);
				
				if (regex.IsMatch(ReleaseNumber))
					return true;
			}


			string [] supportedVersions = GetSupportedVersionsFromRegistry();
			foreach(string supportedVersion in supportedVersions)
			{
				Regex regex = new Regex(supportedVersion, RegexOptions.IgnoreCase);
				
				if (regex.IsMatch(ReleaseNumber))
					return true;
			}
		

			return false;
		}

		public SAPVersionInfo[] GetSupportedVersions()
		{
			// Holds one entry per built-in pattern only; registry patterns are not included, and
			// ReleaseNumber receives the pattern text rather than a concrete release.
			SAPVersionInfo[] versions = new SAPVersionInfo[SUPPORTED_VERSIONS.Length];
			for (int i = 0; i < SUPPORTED_VERSIONS.Length; i++)
			{
				versions[i].ReleaseNumber = SUPPORTED_VERSIONS[i];
			}

			return versions;
		}

		public string[] SupportedVersions
		{
			get { return SUPPORTED_VERSIONS; }
		}
		#endregion

		#region Helper Functions

		private static bool IsParameterOptional(RFC_FUNINT parameterInfo)
		{
			// Any non-blank Optional0 text marks the parameter optional.
			if (ConfigToolUtils.IsStringSet(parameterInfo.Optional0.Trim()))
				return true;
			else
				return false;
		}

		/// <summary>
		/// Repeats each Replace until no match remains, so "A  = B" becomes "A =B" and then "A=B".
		/// Trim comes first, so a leading space never hides a match at index 0.
		/// </summary>
		private string PrepareConnectionStringForParsing(string parseString)
		{
			parseString = parseString.Trim();
			
			// Remove the spaces around "=" signs
			while(parseString.IndexOf(" =") > 0)
				parseString = parseString.Replace(" =", "=");
			while(parseString.IndexOf("= ") > 0)
				parseString = parseString.Replace("= ", "=");

			return parseString;
		}

		#endregion


		private string[] GetSupportedVersionsFromRegistry()
		{
			// Reads under the class name from Name, not under ApplicationName, so these patterns
			// live in a different key from the offline settings.
			RegistryKey settingsKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\ERP Management Agent\" + Name);
			if (settingsKey != null)
			{
				try
				{
					string supportedVersions = (string)settingsKey.GetValue("Supported SAP Versions");
					if (ConfigToolUtils.IsStringSet(supportedVersions))
					{
						// delimiters
						return supportedVersions.Split(",;".ToCharArray());
					}
				}
				finally
				{
					settingsKey.Close();
				}
			}

			return new string[0];
		}
	}
}
