/*
 * Presents one SAP metadata discovery, version-query, search and cache-management surface by
 * forwarding every call to a single schema discovery adapter chosen on first use. Each public
 * member runs InitializeDiscoveryAdapters. That method builds the adapter array and picks the
 * active adapter, by SAP release when a connection string is set or by index 0 when it is empty.
 * It also hooks the adapter's caching events, which are re-raised with the agent as sender.
 * Selection happens once, so changing ConnectionString or SAPReleaseVersion after the first call
 * does not pick a different adapter.
 */
using System;
using System.Security.Permissions;
using System.Runtime.CompilerServices;

using SAP.Connector;


namespace Microsoft.MetadirectoryServices.ERP
{
    /// <summary>
    /// Summary description for SAPBapiDiscoveryAgent.
    /// </summary>
    public sealed class SAPBapiDiscoveryAgent : IERPServerMetadataDiscovery, IERPServerVersionQuery, IERPMetadataCacheMgr, IERPMetadataSearch
    {
        /// <summary>
        /// Release threshold compared with the value ConfigToolUtils.HextToInt returns: at or above
        /// it, a release no adapter claims still falls back to adapter 0. 0x0460 is 1120 decimal.
        /// </summary>
        const int VER460 = 0x0460;
        
        /// <summary>
        /// Candidate adapters, null until InitializeDiscoveryAdapters runs;
        /// RegisterSchemaDiscoveryAdapters fills it with exactly one entry.
        /// </summary>
        object[]        _schemaDiscoveryAdapters;
        /// <summary>
        /// Target of every delegated call. Members cast it to ISAPMAVersionQuery,
        /// IERPMetadataCacheMgr, ISAPBapiSearch and ISAPBapiDiscovery, so the adapter must
        /// implement all four.
        /// </summary>
        object          _activeSchemaDiscoveryAdapter;
        /// <summary>
        /// Empty means offline mode (see IsWorkOfflineMode); any other value makes initialization
        /// open a connection and look up the release.
        /// </summary>
        string          _connectionString = string.Empty;
        /// <summary>
        /// When non-empty at first initialization, used instead of asking the server for its
        /// release.
        /// </summary>
        string          _SAPReleaseVersion = string.Empty;
				/// <summary>
				/// Either created from the connection string by OpenConnection or taken from the
				/// IERPServerConnection passed to the constructor.
				/// </summary>
				SAP.Connector.Connection _activeSapConnection;
        /// <summary>
        /// Set only after an adapter is chosen successfully, so a failed initialization is retried
        /// in full on the next call.
        /// </summary>
        bool            _adaptersInitializedFlag;
        /// <summary>
        /// Supplies the argument-error text used by GetFunctionDef(string), GetStructureDef and
        /// GetStructureDefs.
        /// </summary>
        SharedResourceManager	_sharedResources = SharedResourceManager.GetInstance();

        /// <summary>
        /// Starts offline; assigning ConnectionString before the first member call switches
        /// initialization to online mode.
        /// </summary>
        public SAPBapiDiscoveryAgent()
        {
            _connectionString = string.Empty;
        }

        /// <summary>
        /// Rejects an empty string, then opens the SAP connection at once, so connection failures
        /// surface from the constructor rather than from the first member call.
        /// </summary>
        public SAPBapiDiscoveryAgent(string connectionString)
        {
            if (!ConfigToolUtils.IsStringSet(connectionString))
                throw new ArgumentException(string.Format("Argument '{0}' is empty or not set", nameof(connectionString)));

            _connectionString = connectionString;
            OpenConnection();
        }

				/// <summary>
				/// Adopts the wrapper's connection and copies its connection string, so the agent
				/// is online when that string is non-empty. The connection is not opened here;
				/// online initialization opens it through OpenConnection.
				/// </summary>
				public SAPBapiDiscoveryAgent(IERPServerConnection connection) {
					if (connection == null)
						throw new ArgumentException(string.Format("Argument '{0}' is empty or not set", "connection"));
					_activeSapConnection = (SAP.Connector.Connection)connection.GetConnection();
					_connectionString = _activeSapConnection.ConnectionString;
				}

        /// <summary>
        /// Reuses a held connection and creates one from the connection string only when none
        /// exists. Either way it ends open, and calling it again on an open connection does
        /// nothing.
        /// </summary>
        void OpenConnection()
        {
            if (_activeSapConnection == null)
            {
                _activeSapConnection = SAP.Connector.Connection.GetConnection(_connectionString);
            }
			      
            if (!_activeSapConnection.IsOpen)
            {
                _activeSapConnection.Open();
            }
        }

        #region initialization message handling
        /// <summary>
        /// Picks the first adapter whose IsVersionSupported accepts the release. If none does, a
        /// release whose HextToInt value is at least VER460 falls back to adapter 0; a lower one
        /// returns false before any event is hooked. Example: a value of 0x0470 is not below
        /// 0x0460, so adapter 0 becomes active.
        /// </summary>
        bool LoadSchemaDiscoveryAdapter(string SAPReleaseNumber)
        {
            foreach (object adapter in _schemaDiscoveryAdapters)
            {
                var versionQuery = (ISAPMAVersionQuery)adapter;

                if (versionQuery.IsVersionSupported(SAPReleaseNumber))
                {
                    _activeSchemaDiscoveryAdapter = adapter;
                    break;
                }
            }

            if (_activeSchemaDiscoveryAdapter == null)
            {
                if (ConfigToolUtils.HextToInt(SAPReleaseNumber) >= VER460)
                {
                    _activeSchemaDiscoveryAdapter = _schemaDiscoveryAdapters[0];
                }
                else
                {
                    return false;
                }
            }

            // These subscriptions let caching events reach the agent's own subscribers.
            // Initialization runs once after success, so the handlers are not added twice.
            var cacheMgr = (IERPMetadataCacheMgr)_activeSchemaDiscoveryAdapter;
            cacheMgr.OnBeginMetadataCaching += BeginMetadataCachingEventHandler;
			cacheMgr.OnMetadataCachingProgress += MetadataCachingProgressEventHandler;
            cacheMgr.OnEndMetadataCaching += EndMetadataCachingEventHandler;
            return true;

        }

        /// <summary>
        /// Selects an adapter by position with no version check and hooks the same handlers;
        /// offline mode uses it because no release can be queried. An index outside the array
        /// throws IndexOutOfRangeException.
        /// </summary>
        private bool LoadSchemaDiscoveryAdapter(int index)
        {
            _activeSchemaDiscoveryAdapter = _schemaDiscoveryAdapters[index];

            IERPMetadataCacheMgr cacheMgr = (IERPMetadataCacheMgr)_activeSchemaDiscoveryAdapter;
            cacheMgr.OnBeginMetadataCaching		+=	BeginMetadataCachingEventHandler;
            cacheMgr.OnMetadataCachingProgress	+=	MetadataCachingProgressEventHandler;
            cacheMgr.OnEndMetadataCaching			+=	EndMetadataCachingEventHandler;
            return true;
        }
		
        /// <summary>
        /// Lazy setup called at the top of every public member and skipped once it has succeeded.
        /// An unsupported online release throws SAPMAGeneratorException and leaves the flag false.
        /// </summary>
        void InitializeDiscoveryAdapters()
        {
            if (_adaptersInitializedFlag == true)
            {
                return;
            }

            // Adapters must exist before the release lookup below, because
            // LoadSchemaDiscoveryAdapter walks this array. Online, the agent's connection is opened
            // (and created from the connection string if none is held) first, so the adapter gets it.
            if (IsWorkOfflineMode() == false)
                OpenConnection();
            RegisterSchemaDiscoveryAdapters(_activeSapConnection);

            if (IsWorkOfflineMode() == false)
            {
                string SAPReleaseNumber;

                // An explicitly set release overrides the server query, which avoids opening the
                // extra connection QuerySAPVersionNumber uses.
                if (ConfigToolUtils.IsStringSet(_SAPReleaseVersion))
                {
                    SAPReleaseNumber = _SAPReleaseVersion;
                }
                else
                {
                    SAPReleaseNumber = QuerySAPVersionNumber();
                }

                if (LoadSchemaDiscoveryAdapter(SAPReleaseNumber) == false)
                {
					throw new SAPMAGeneratorException("Version of SAP not supported by this discovery engine");
                }
            }
            else
            {
                // Default to SAP version 4.6
                if (LoadSchemaDiscoveryAdapter(0) == false)
                {
					throw new SAPMAGeneratorException("Version of SAP not supported by this discovery engine");
                }
            }

            _adaptersInitializedFlag = true;
        }

        /// <summary>
        /// Rebuilds the array on each call with a single SchemaDiscoveryAdapter46. When no
        /// connection is held, the adapter is built with its parameterless constructor.
        /// </summary>
        void RegisterSchemaDiscoveryAdapters(SAP.Connector.Connection connection)
        {
            _schemaDiscoveryAdapters = new object[1];

            if (connection != null)
            {
                _schemaDiscoveryAdapters[0] = new SchemaDiscoveryAdapter46(connection);
            }
            else
            {
                _schemaDiscoveryAdapters[0] = new SchemaDiscoveryAdapter46();
            }
        }
        #endregion initialization message handling

        #region IERPServerMetadataDiscovery, merged with IERPServerVersionQuery

        /// <summary>
        /// The lookups in this region that take a name check it before InitializeDiscoveryAdapters.
        /// An empty name therefore throws ArgumentException without opening a connection or
        /// querying the release.
        /// </summary>
        [EnvironmentPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        public string[] SearchFunctionsByName(string bapiName)
        {
            if (!ConfigToolUtils.IsStringSet(bapiName))
                throw new ArgumentException(string.Format("Argument '{0}' is empty or not set", nameof(bapiName)));

            InitializeDiscoveryAdapters();

            ISAPBapiSearch search = _activeSchemaDiscoveryAdapter as ISAPBapiSearch;
            return search.SearchBapiByName(bapiName);
        }

        [EnvironmentPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        public string[] SearchFunctionsByStructureName(string structureName)
        {
            if (!ConfigToolUtils.IsStringSet(structureName))
                throw new ArgumentException(string.Format("Argument '{0}' is empty or not set", nameof(structureName)));

            InitializeDiscoveryAdapters();

            ISAPBapiSearch search = (ISAPBapiSearch)_activeSchemaDiscoveryAdapter;
            return search.SearchBapiByStructureName(structureName);
        }

        /// <summary>
        /// Reports the active adapter's search limit; reading it triggers initialization, which
        /// online opens the connection.
        /// </summary>
        public int MaximumRowCount
        {
            get
            {
                InitializeDiscoveryAdapters();

                ISAPBapiSearch search = _activeSchemaDiscoveryAdapter as ISAPBapiSearch;
                return search.MaximumRowCount;
            }
        }

        /// <summary>
        /// Returns the adapter's boolean unchanged; both out values come straight from the adapter.
        /// </summary>
        [EnvironmentPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        public bool GetFunctionMetadataInfo(string bapiName, out ERPFunctionMetadata funcInfo, out ERPStructureMetadata[] fieldsInfo)
        {
            if (!ConfigToolUtils.IsStringSet(bapiName))
                throw new ArgumentException(string.Format("Argument '{0}' is empty or not set", "BapiName"));

            InitializeDiscoveryAdapters();

            ISAPBapiDiscovery discovery = (ISAPBapiDiscovery)_activeSchemaDiscoveryAdapter;
            return discovery.GetBapiMetadataInfo(bapiName, out funcInfo, out fieldsInfo);
        }

        [EnvironmentPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        public ERPFunctionMetadata GetFunctionMetadataInfo(string functionName)
        {
            if (!ConfigToolUtils.IsStringSet(functionName))
                throw new ArgumentException(string.Format("Argument '{0}' is empty or not set", "functionName"));

            InitializeDiscoveryAdapters();

            ISAPBapiDiscovery discovery = (ISAPBapiDiscovery)_activeSchemaDiscoveryAdapter;
            return discovery.GetBapiMetadataInfo(functionName);
        }

        [EnvironmentPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        public ERPStructureMetadata GetStructureMetadataInfo(string structureName)
        {
            if (!ConfigToolUtils.IsStringSet(structureName))
                throw new ArgumentException(string.Format("Argument '{0}' is empty or not set", nameof(structureName)));

            InitializeDiscoveryAdapters();

            ISAPBapiDiscovery discovery = (ISAPBapiDiscovery)_activeSchemaDiscoveryAdapter;
            return discovery.GetStructureMetadataInfo(structureName);
        }

        /// <summary>
        /// Converts the adapter's metadata into a FunctionDef plus one StructureDef per returned
        /// structure, in the adapter's order. Because the outs are preset, missing function
        /// metadata gives the caller false, a null FunctionDef and an empty StructureDefs. Success
        /// is judged only by functionMetadata being non-null, not by the adapter's boolean result.
        /// </summary>
        [EnvironmentPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        public bool GetFunctionDef(string functionName, out FunctionDef functionDef, out StructureDefs structuresList)
        {
            if (!ConfigToolUtils.IsStringSet(functionName))
                throw new ArgumentException(string.Format("Argument '{0}' is empty or not set", nameof(functionName)));

            InitializeDiscoveryAdapters();
            functionDef = null;
            structuresList = new StructureDefs();

            ISAPBapiDiscovery discovery = (ISAPBapiDiscovery)_activeSchemaDiscoveryAdapter;

            ERPFunctionMetadata functionMetadata;
            ERPStructureMetadata[] structureMetadatas;
            discovery.GetBapiMetadataInfo(functionName, out functionMetadata, out structureMetadatas);

            if (functionMetadata == null)
                return false;

            functionDef = ERPMetadataConversion.FunctionMetadataToFunctionDef(functionMetadata);
            StructureDef structureDef;
            
            foreach (ERPStructureMetadata structureMetadata in structureMetadatas)
            {
                structureDef = ERPMetadataConversion.StructureMetaDataToStructureDef(structureMetadata);
                structuresList.Add(structureDef);
            }

            return true;
        }

        /// <summary>
        /// Returns null rather than throwing when the adapter has no metadata for the name.
        /// </summary>
        [EnvironmentPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        public FunctionDef GetFunctionDef(string functionName)
        {
            if (!ConfigToolUtils.IsStringSet(functionName))
                throw new ArgumentException(string.Format(_sharedResources.GetString("MSG_ARGUMENT_PARAMETER_NOT_SET"), "functionName"));

            InitializeDiscoveryAdapters();

            ISAPBapiDiscovery discovery = (ISAPBapiDiscovery)_activeSchemaDiscoveryAdapter;

            ERPFunctionMetadata functionMetadata = discovery.GetBapiMetadataInfo(functionName);
            if (functionMetadata != null)
            {
                return ERPMetadataConversion.FunctionMetadataToFunctionDef(functionMetadata);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Same null-on-missing rule as GetFunctionDef(string), applied to a single structure.
        /// </summary>
        [EnvironmentPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        public StructureDef GetStructureDef(string structureName)
        {

            if (!ConfigToolUtils.IsStringSet(structureName))
                throw new ArgumentException(string.Format(_sharedResources.GetString("MSG_ARGUMENT_PARAMETER_NOT_SET"), "structureName"));

            InitializeDiscoveryAdapters();

            ISAPBapiDiscovery discovery = (ISAPBapiDiscovery)_activeSchemaDiscoveryAdapter;

            ERPStructureMetadata structureMetadata = discovery.GetStructureMetadataInfo(structureName);
            if (structureMetadata != null)
            {
                return ERPMetadataConversion.StructureMetaDataToStructureDef(structureMetadata);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Reuses GetFunctionDef and keeps only the structure list, so an unknown function yields
        /// an empty StructureDefs, not null.
        /// </summary>
        [EnvironmentPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        public StructureDefs GetStructureDefs(string functionName)
        {

            if (!ConfigToolUtils.IsStringSet(functionName))
                throw new ArgumentException(string.Format(_sharedResources.GetString("MSG_ARGUMENT_PARAMETER_NOT_SET"), "functionName"));

            FunctionDef functionDef;
            StructureDefs structureDefs;
            GetFunctionDef(functionName, out functionDef, out structureDefs);

            return structureDefs;
        }

        public string Filter
        {
            get
            {
                InitializeDiscoveryAdapters();
                ISAPBapiDiscovery discovery = (ISAPBapiDiscovery)_activeSchemaDiscoveryAdapter;
                // A direct cast of a null reference gives null instead of throwing, so this check
                // lets the getter return an empty filter when no adapter is set.
                if (discovery == null)
                    return string.Empty;
                return discovery.Filter;
            }
            set
            {
                InitializeDiscoveryAdapters();
                ISAPBapiDiscovery discovery = (ISAPBapiDiscovery)_activeSchemaDiscoveryAdapter;
                if (discovery != null)
                {
                    discovery.Filter = value;
                }
            }
        }

        /// <summary>
        /// Reads the adapter's default with no null guard, unlike Filter.
        /// </summary>
        public string DefaultFilter
        {
            get
            {
                InitializeDiscoveryAdapters();
                ISAPBapiDiscovery discovery = (ISAPBapiDiscovery)_activeSchemaDiscoveryAdapter;
                return discovery.DefaultFilter;
            }
        }

        /// <summary>
        /// Answers from the active adapter only, not from every registered adapter. Initialization
        /// may itself throw first if the connected server's release is unsupported.
        /// </summary>
        public bool IsVersionSupported(string SAPReleaseNumber)
        {
            InitializeDiscoveryAdapters();

            ISAPMAVersionQuery sapVersionQuery = (ISAPMAVersionQuery)_activeSchemaDiscoveryAdapter;
            return sapVersionQuery.IsVersionSupported(SAPReleaseNumber);
        }

        public string[] SupportedVersions
        {
            get
            {
                InitializeDiscoveryAdapters();

                ISAPMAVersionQuery sapVersionQuery = (ISAPMAVersionQuery)_activeSchemaDiscoveryAdapter;
                return sapVersionQuery.SupportedVersions;
            }
        }
        #endregion IERPMetadataDiscovery, merged with IERPServerVersionQuery



        #region IERPMetadataCacheMgr
        /// <summary>
        /// Re-raised copies of the active adapter's caching events, with this agent as sender.
        /// </summary>
        public event ConfigToolConstants.CacheBeginEventHandler OnBeginMetadataCaching;
        public event ConfigToolConstants.CacheProgressEventHandler  OnMetadataCachingProgress;
        public event EventHandler  OnEndMetadataCaching;

        /// <summary>
        /// Like every cache member in this region, it initializes and then forwards to the active
        /// adapter; the agent holds no cache state itself.
        /// </summary>
        [EnvironmentPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        public void LoadCacheFile(string filename)
        {
            InitializeDiscoveryAdapters();

            IERPMetadataCacheMgr cacheMgr = (IERPMetadataCacheMgr)_activeSchemaDiscoveryAdapter;
            cacheMgr.LoadCacheFile(filename);
        }

        [EnvironmentPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        public void SaveCacheFile()
        {
            InitializeDiscoveryAdapters();

            IERPMetadataCacheMgr cacheMgr = (IERPMetadataCacheMgr)_activeSchemaDiscoveryAdapter;
            cacheMgr.SaveCacheFile();
        }

        [EnvironmentPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        public void AddFunctionDef(ERPFunctionMetadata function, bool addIfNotExists)
        {
            InitializeDiscoveryAdapters();

            IERPMetadataCacheMgr cacheMgr = (IERPMetadataCacheMgr)_activeSchemaDiscoveryAdapter;
            cacheMgr.AddFunctionDef(function, addIfNotExists);
        }

        [EnvironmentPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        public void AddStructureDef(ERPStructureMetadata structure, bool addIfNotExists)
        {
            InitializeDiscoveryAdapters();

            IERPMetadataCacheMgr cacheMgr = (IERPMetadataCacheMgr)_activeSchemaDiscoveryAdapter;
            cacheMgr.AddStructureDef(structure, addIfNotExists);
        }

        [EnvironmentPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        public void AddSettings(string name, string value)
        {
            InitializeDiscoveryAdapters();

            IERPMetadataCacheMgr cacheMgr = (IERPMetadataCacheMgr)_activeSchemaDiscoveryAdapter;
            cacheMgr.AddSettings(name, value);
        }

        [EnvironmentPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        public string GetSettings(string name)
        {
            InitializeDiscoveryAdapters();

            IERPMetadataCacheMgr cacheMgr = (IERPMetadataCacheMgr)_activeSchemaDiscoveryAdapter;
            return cacheMgr.GetSettings(name);
        }

        public bool IsEmpty
        {
            [EnvironmentPermission(SecurityAction.LinkDemand, Unrestricted = true)]
            get
            {
                InitializeDiscoveryAdapters();
                IERPMetadataCacheMgr schemaInfoMgr = _activeSchemaDiscoveryAdapter as IERPMetadataCacheMgr;
                return schemaInfoMgr.IsEmpty;
            }
        }

        public bool IsSchemaValid
        {
            [EnvironmentPermission(SecurityAction.LinkDemand, Unrestricted = true)]
            get
            {
                InitializeDiscoveryAdapters();
                IERPMetadataCacheMgr schemaInfoMgr = _activeSchemaDiscoveryAdapter as IERPMetadataCacheMgr;
                return schemaInfoMgr.IsSchemaValid;
            }
        }

        public string ApplicationName
        {
            get
            {
                InitializeDiscoveryAdapters();

                ISAPBapiDiscovery discovery = _activeSchemaDiscoveryAdapter as ISAPBapiDiscovery;
                return discovery.ApplicationName;
            }
            set
            {
                InitializeDiscoveryAdapters();

                ISAPBapiDiscovery discovery = (ISAPBapiDiscovery)_activeSchemaDiscoveryAdapter;
                discovery.ApplicationName = value;
            }
        }

        public string Filename
        {
            [EnvironmentPermission(SecurityAction.LinkDemand, Unrestricted = true)]
            get
            {
                InitializeDiscoveryAdapters();

                IERPMetadataCacheMgr cacheMgr = (IERPMetadataCacheMgr)_activeSchemaDiscoveryAdapter;
                return cacheMgr.Filename;
            }

            [EnvironmentPermission(SecurityAction.LinkDemand, Unrestricted = true)]
            set
            {
                InitializeDiscoveryAdapters();

                IERPMetadataCacheMgr cacheMgr = (IERPMetadataCacheMgr)_activeSchemaDiscoveryAdapter;
                cacheMgr.Filename = value;
            }
        }
        /// <summary>
        /// Any caching events the adapter raises reach the agent's subscribers through the handlers
        /// attached in LoadSchemaDiscoveryAdapter.
        /// </summary>
        [EnvironmentPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        public bool DownloadAndCacheMetadata()
        {
            InitializeDiscoveryAdapters();

            IERPMetadataCacheMgr cacheMgr = (IERPMetadataCacheMgr)_activeSchemaDiscoveryAdapter;
			return cacheMgr.DownloadAndCacheMetadata();
        }

        [EnvironmentPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        public void TruncateCacheFile()
        {
            InitializeDiscoveryAdapters();

            IERPMetadataCacheMgr cacheMgr = (IERPMetadataCacheMgr)_activeSchemaDiscoveryAdapter;
            cacheMgr.TruncateCacheFile();
        }
        #endregion

        #region event handlers
        /// <summary>
        /// The ?. guard skips raising when nothing has subscribed.
        /// </summary>
        void BeginMetadataCachingEventHandler(object sender, int count)
        {
            OnBeginMetadataCaching?.Invoke(this, count);
        }

        /// <summary>
        /// cancelled is passed by ref through both hops, so a subscriber that sets it to true hands
        /// that value back to the adapter that raised the event.
        /// </summary>
        void MetadataCachingProgressEventHandler(object sender, float percentage, ref bool cancelled)
        {
            OnMetadataCachingProgress?.Invoke(this, percentage, ref cancelled);
        }

        void EndMetadataCachingEventHandler(object sender, System.EventArgs e)
        {
            OnEndMetadataCaching?.Invoke(this, e);

        }
        #endregion


        #region Properties
        /// <summary>
        /// Offline exactly when the connection string equals the empty string; the default
        /// constructor leaves it that way.
        /// </summary>
        bool IsWorkOfflineMode()
        {
            return string.Compare(_connectionString, string.Empty) == 0;
        }

        /// <summary>
        /// The setter rejects empty values, so this property can't switch the agent back to
        /// offline. Setting it after initialization changes neither the chosen adapter nor the held
        /// connection.
        /// </summary>
        public string ConnectionString
        {
            get
            {
                return _connectionString;
            }
            set
            {
                if (!ConfigToolUtils.IsStringSet(value))
                    throw new ArgumentException(string.Format("Argument '{0}' is empty or not set", "connectionString"));
                _connectionString = value;
            }
        }

        /// <summary>
        /// Stored without validation and read only at first initialization, where a non-empty value
        /// replaces the server query.
        /// </summary>
        public string SAPReleaseVersion
        {
            get
            {
                return _SAPReleaseVersion;
            }
            set
            {
                _SAPReleaseVersion = value;
            }
        }

        #endregion

        #region private methods
        /// <summary>
        /// Opens a separate SAPConnection from the connection string rather than using the held
        /// connection, then reads the trimmed SystemRelease. The finally block closes it even when
        /// reading fails; a failure in Open propagates before the try.
        /// </summary>
        string QuerySAPVersionNumber()
        {
            string SAPReleaseVersion = string.Empty;
            SAPConnection sapConnection = new SAPConnection(_connectionString);
            sapConnection.Open();
            try
            {
                SAPReleaseVersion = sapConnection.SystemRelease.Trim();
            }
            finally
            {
                sapConnection.Close();
            }
            
            return SAPReleaseVersion;
        }

        #endregion


    }
}
