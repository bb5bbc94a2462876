/*
 * Drives SAPBapiDiscoveryAgent, its metadata cache and SAPMAILWriter against the sapdev system
 * data. Each test instance gets its own copy of that data in _dir, and Dispose deletes the folder.
 * Agents download into a cache file inside _dir, and the tests then search and read metadata back,
 * online or from a loaded file. Proxy assemblies written from downloaded metadata are loaded and
 * called in a separate application domain through ProxyCaller; the test then checks their outputs,
 * or the saved system data file. The xUnit Collection attribute keeps these tests from running in
 * parallel with others in the same collection.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using Microsoft.MetadirectoryServices.ERP;
using SAP.Connector;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The configuration tool's jobs through SAPBapiDiscoveryAgent and SAPMAILWriter, against
	/// a copy of the stand-in system sapdev. Each agent keeps its cache in this test's folder.
	/// </summary>
	[Collection("SAP stand-in system")]
	public class ConfigToolJobTests : IDisposable
	{
		/// <summary>
		/// ASHOST names the data file that StandInSystem.Logon looks for (sapdev.xml), and USER and
		/// PASSWD must match a user element in it.
		/// </summary>
		private const string ConnectionString = "ASHOST=sapdev SYSNR=00 CLIENT=800 USER=RFCUSER PASSWD=Secret01 LANG=E";
		/// <summary>
		/// Kept in ordinal order, the order Sorted returns, so arrays compare directly. For
		/// example, GETLIST precedes GET_DETAIL because 'L' sorts before '_'.
		/// </summary>
		private static readonly string[] UserFunctions = { "BAPI_USER_ACTGROUPS_ASSIGN", "BAPI_USER_CHANGE", "BAPI_USER_CREATE1", "BAPI_USER_DELETE", "BAPI_USER_GETLIST", "BAPI_USER_GET_DETAIL" };

		/// <summary>
		/// xUnit builds a new instance per test, so every test starts from an unchanged copy of the
		/// system data.
		/// </summary>
		private readonly string _dir = StandIn.CopySystem();

		public void Dispose()
		{
			// The recursive delete also removes the cache files and the written proxy assemblies.
			// It only succeeds because CallWrittenProxy unloads the domain that held each
			// assembly.
			Directory.Delete(_dir, true);
		}

		/// <summary>
		/// Lets an agent open connections on demand from the fixed test connection string instead
		/// of being given one.
		/// </summary>
		private class ServerConnection : IERPServerConnection
		{
			public object GetConnection()
			{
				return Connection.GetConnection(ConnectionString);
			}
		}

		/// <summary>
		/// The cache file is moved into _dir, away from the default BapiCache_&lt;system&gt;.mdb
		/// name, so Dispose removes it with the rest.
		/// </summary>
		private SAPBapiDiscoveryAgent OnlineAgent()
		{
			SAPBapiDiscoveryAgent agent = new SAPBapiDiscoveryAgent(new ServerConnection());
			agent.Filename = Path.Combine(_dir, "cache.mdb");
			return agent;
		}

		/// <summary>
		/// Asserts the download here, so a failed download fails at this point rather than in a
		/// later lookup.
		/// </summary>
		private SAPBapiDiscoveryAgent Downloaded()
		{
			SAPBapiDiscoveryAgent agent = OnlineAgent();
			Assert.True(agent.DownloadAndCacheMetadata());
			return agent;
		}

		/// <summary>
		/// Sorts in place and returns the same array, with ordinal order so the result does not
		/// depend on culture.
		/// </summary>
		private static string[] Sorted(string[] names)
		{
			Array.Sort(names, StringComparer.Ordinal);
			return names;
		}

		[Fact]
		public void DownloadCachesTheUserFunctionsAndReportsProgress()
		{
			SAPBapiDiscoveryAgent agent = OnlineAgent();
			agent.Filter = "BAPI_USER*";
			ArrayList events = new ArrayList();
			agent.OnBeginMetadataCaching += delegate(object sender, int count) { events.Add("begin " + count); };
			agent.OnMetadataCachingProgress += delegate(object sender, float percentage, ref bool cancelled) { events.Add("progress " + percentage.ToString("0")); };
			agent.OnEndMetadataCaching += delegate(object sender, EventArgs e) { events.Add("end"); };

			Assert.True(agent.DownloadAndCacheMetadata());

			// The begin event fires twice, first with 0 and then with the 6 functions that
			// BAPI_USER* matches. After that, each function adds one sixth, so 1/6 = 16.7 shows as
			// 17, 2/6 as 33, and so on up to 100.
			Assert.Equal(new object[] { "begin 0", "begin 6", "progress 17", "progress 33", "progress 50", "progress 67", "progress 83", "progress 100", "end" }, events.ToArray());
			SAPMetadataCacheManager cache = new SAPMetadataCacheManager(agent.Filename);
			// Table parameters add a "Table" structure beside their row structure (BAPIAGRTable,
			// BAPIRET2Table, BAPIUSNAMETable). BAPIADDR3 and BAPIPWD are only passed as plain
			// structures, so they get no table variant.
			Assert.Equal(new string[] { "BAPIADDR3", "BAPIAGR", "BAPIAGRTable", "BAPIPWD", "BAPIRET2", "BAPIRET2Table", "BAPIUSNAME", "BAPIUSNAMETable" }, Sorted(cache.GetStructureListByName("BAPI*")));
			Assert.Equal("DEV", cache.GetSettings("SYSTEMID"));
			Assert.Equal("46C", cache.GetSettings("SYSTEMRELEASE"));
		}

		[Fact]
		public void AgentGivenItsConnectionStringLaterDownloadsAndReadsTheCacheBack()
		{
			SAPBapiDiscoveryAgent agent = new SAPBapiDiscoveryAgent();
			agent.ConnectionString = "USER=RFCUSER PASSWD=Secret01 CLIENT=800 SYSNR=00 LANG=E ASHOST=sapdev";
			// The keys come in a different order from ConnectionString above, so the file name is
			// taken from the ASHOST value, upper-cased from sapdev to SAPDEV, not from a position.
			Assert.EndsWith("BapiCache_SAPDEV.mdb", agent.Filename);
			agent.Filename = Path.Combine(_dir, "cache.mdb");
			Assert.True(agent.DownloadAndCacheMetadata());

			// The positions are those that RFC_GET_FUNCTION_INTERFACE numbers per declared
			// parameter; exception rows get no POSITION.
			Assert.Equal(new int[] { 1, 2, 3, 4, 5 }, agent.GetFunctionMetadataInfo("BAPI_USER_GETLIST").Parameters.ConvertAll(p => p.Position).ToArray());
			// A table parameter whose structure is not in the cache.
			ERPFunctionMetadata function = new ERPFunctionMetadata();
			function.Name = "Z_ROWS_GET";
			ERPFunctionParameterMetadata parameter = new ERPFunctionParameterMetadata();
			parameter.Name = "ROWS";
			parameter.Type = ERPMetadataStructureType.Table;
			parameter.Structure = "ZROW";
			function.Parameters.Add(parameter);
			agent.AddFunctionDef(function, true);
			// A missing structure gives an empty list, not an error.
			Assert.Empty(agent.GetStructureDefs("Z_ROWS_GET"));

			// A load-balanced logon through the message server, its keys in lower case: the cache is named after R3NAME.
			SAPBapiDiscoveryAgent messageServer = new SAPBapiDiscoveryAgent("mshost=sapdev r3name=DEV group=PUBLIC client=800 user=RFCUSER passwd=Secret01 lang=E");
			Assert.EndsWith("BapiCache_DEV.mdb", messageServer.Filename);
			messageServer.Filename = Path.Combine(_dir, "messageserver.mdb");
			Assert.True(messageServer.DownloadAndCacheMetadata());
		}

		[Fact]
		public void CancellingInTheProgressEventStopsTheDownload()
		{
			SAPBapiDiscoveryAgent agent = OnlineAgent();
			bool ended = false;
			// Cancels at the first progress report.
			agent.OnMetadataCachingProgress += delegate(object sender, float percentage, ref bool cancelled) { cancelled = true; };
			agent.OnEndMetadataCaching += delegate(object sender, EventArgs e) { ended = true; };

			// The download reports failure, yet the end event still fires, and the cache is left
			// empty rather than half filled.
			Assert.False(agent.DownloadAndCacheMetadata());
			Assert.True(ended);
			Assert.True(agent.IsEmpty);
		}

		[Fact]
		public void SearchFindsTheFunctionsByNameAndByStructure()
		{
			SAPBapiDiscoveryAgent agent = Downloaded();

			Assert.Equal(UserFunctions, Sorted(agent.SearchFunctionsByName("BAPI_USER*")));
			// '?' stands for exactly one character here, so only GET_DETAIL matches.
			Assert.Equal(new string[] { "BAPI_USER_GET_DETAIL" }, agent.SearchFunctionsByName("BAPI_USER_GE?_DETAIL"));
			// These are the functions with a parameter of structure BAPIADDR3.
			Assert.Equal(new string[] { "BAPI_USER_CHANGE", "BAPI_USER_CREATE1", "BAPI_USER_GET_DETAIL" }, Sorted(agent.SearchFunctionsByStructureName("BAPIADDR3")));
		}

		[Fact]
		public void MetadataAndDefinitionsAreWhatTheSystemDeclares()
		{
			SAPBapiDiscoveryAgent agent = Downloaded();

			ERPFunctionMetadata function;
			ERPStructureMetadata[] structures;
			Assert.True(agent.GetFunctionMetadataInfo("BAPI_USER_GETLIST", out function, out structures));
			ArrayList parameters = new ArrayList();
			foreach (ERPFunctionParameterMetadata parameter in function.Parameters)
				parameters.Add(string.Format("{0} {1} {2} {3}", parameter.Name, parameter.Direction, parameter.Optional, parameter.Type == ERPMetadataStructureType.Table ? parameter.Structure : parameter.Length.ToString()));
			// Each entry is name, direction, optional flag, then the structure for a table or the
			// length otherwise. MAX_ROWS shows 4 because INT has a fixed length of 4 in the system
			// data types. ROWS, an E parameter, is the only one not optional. The T parameters
			// come out as InputOutput.
			Assert.Equal(new object[] { "MAX_ROWS Input True 4", "USERNAME Input True 12", "ROWS Output False 4", "USERLIST InputOutput True BAPIUSNAMETable", "RETURN InputOutput True BAPIRET2Table" }, parameters.ToArray());
			// Compared as values: Table and table are one value with two names.
			Assert.Equal(new ERPMetadataStructureType[] { ERPMetadataStructureType.Integer, ERPMetadataStructureType.String, ERPMetadataStructureType.Integer, ERPMetadataStructureType.Table, ERPMetadataStructureType.Table }, function.Parameters.ConvertAll(p => p.Type).ToArray());
			// Each table type comes right before its row structure, in parameter order.
			Assert.Equal(new string[] { "BAPIUSNAMETable", "BAPIUSNAME", "BAPIRET2Table", "BAPIRET2" }, Array.ConvertAll(structures, s => s.Name));
			Assert.Equal(ERPMetadataStructureType.Table, structures[0].ERPType);
			// In the metadata form, a table type's one field is named after its row structure. The
			// definition form below names it "item" and carries the row type in ListOf instead.
			Assert.Equal("BAPIUSNAME", structures[0].Fields[0].Name);

			// Index 1 is the second declared parameter. An E parameter with a structure gives
			// Output and Structure, where a T parameter gives Table.
			ERPFunctionParameterMetadata address = agent.GetFunctionMetadataInfo("BAPI_USER_GET_DETAIL").Parameters[1];
			Assert.Equal("ADDRESS Output BAPIADDR3", string.Format("{0} {1} {2}", address.Name, address.Direction, address.Structure));
			Assert.Equal(ERPMetadataStructureType.Structure, address.Type);
			ERPStructureMetadata addr3 = agent.GetStructureMetadataInfo("BAPIADDR3");
			Assert.Equal(new string[] { "FIRSTNAME", "LASTNAME", "FULLNAME", "DEPARTMENT", "E_MAIL", "TEL1_NUMBR" }, addr3.Fields.ConvertAll(f => f.Name).ToArray());
			// The fifth field, E_MAIL, keeps the character length declared in the system data.
			Assert.Equal(241, addr3.Fields[4].Length);

			FunctionDef functionDef = agent.GetFunctionDef("BAPI_USER_GETLIST");
			Assert.Equal("BAPI_USER_GETLIST", functionDef.Name);
			ArrayList paramDefs = new ArrayList();
			foreach (FunctionParamDef paramDef in functionDef.Parameters)
				paramDefs.Add(paramDef.Name + (paramDef.IsStructure ? " " + paramDef.StructureName : ""));
			// The definition keeps the metadata's parameter order; only the table parameters are
			// structures, named by their table types.
			Assert.Equal(new object[] { "MAX_ROWS", "USERNAME", "ROWS", "USERLIST BAPIUSNAMETable", "RETURN BAPIRET2Table" }, paramDefs.ToArray());
			StructureDef table = agent.GetStructureDef("BAPIUSNAMETable");
			Assert.Equal("item BAPIUSNAME", table.Fields[0].Name + " " + table.Fields[0].ListOf);
			ArrayList structureDefs = new ArrayList();
			foreach (StructureDef structureDef in agent.GetStructureDefs("BAPI_USER_GET_DETAIL"))
				structureDefs.Add(structureDef.Name + " " + structureDef.Fields.Count);
			// The table types have one field (item). BAPIRET2's four fields are the TYPE, ID,
			// NUMBER and MESSAGE that StandInSystem fills in its messages. BAPIPWD is absent
			// because BAPI_USER_GET_DETAIL does not use it.
			Assert.Equal(new object[] { "BAPIADDR3 6", "BAPIAGRTable 1", "BAPIAGR 1", "BAPIRET2Table 1", "BAPIRET2 4" }, structureDefs.ToArray());
		}

		[Fact]
		public void OfflineAgentWorksOnALoadedCacheFile()
		{
			string file = Path.Combine(_dir, "offline.mdb");
			File.Copy(Downloaded().Filename, file);
			SAPBapiDiscoveryAgent agent = new SAPBapiDiscoveryAgent();
			// This agent has no connection, so every answer below comes from the copied file.
			agent.LoadCacheFile(file);

			Assert.Equal(3, agent.SearchFunctionsByStructureName("BAPIADDR3").Length);
			Assert.False(agent.IsEmpty);
			Assert.True(agent.IsSchemaValid);

			ERPStructureMetadata structure = new ERPStructureMetadata();
			structure.Name = "ZADDR";
			structure.ERPType = ERPMetadataStructureType.Structure;
			// CITY leaves ERPType at its default. The Length2 of 80 asserted below shows it is
			// handled as a character field.
			ERPFieldMetadata field = new ERPFieldMetadata();
			field.Name = "CITY";
			field.Length = 40;
			structure.Fields.Add(field);
			field = new ERPFieldMetadata();
			field.Name = "FLOOR";
			field.ERPType = ERPMetadataStructureType.Integer;
			field.Length = 4;
			structure.Fields.Add(field);
			agent.AddStructureDef(structure, true);
			ERPFunctionMetadata function = new ERPFunctionMetadata();
			function.Name = "Z_ADDR_GET";
			ERPFunctionParameterMetadata parameter = new ERPFunctionParameterMetadata();
			parameter.Name = "ADDRESS";
			parameter.Type = ERPMetadataStructureType.Structure;
			parameter.Direction = ERPMetadataDirection.Output;
			parameter.Structure = "ZADDR";
			function.Parameters.Add(parameter);
			agent.AddFunctionDef(function, true);
			// A second add of the same name meets the primary key and is skipped.
			agent.AddFunctionDef(function, true);
			// Settings are free key-value pairs that GetSettings reads back.
			agent.AddSettings("ZNOTE", "offline");

			Assert.Equal(new string[] { "Z_ADDR_GET" }, agent.SearchFunctionsByStructureName("ZADDR"));
			// Assert.Single also proves the second AddFunctionDef added no parameter.
			Assert.Equal(ERPMetadataDirection.Output, Assert.Single(agent.GetFunctionMetadataInfo("Z_ADDR_GET").Parameters).Direction);
			// Character lengths double for the second layout; integers keep theirs.
			Assert.Equal(new int[] { 80, 4 }, agent.GetStructureMetadataInfo("ZADDR").Fields.ConvertAll(f => f.Length2).ToArray());
			Assert.Equal("offline", agent.GetSettings("ZNOTE"));

			// Truncating empties the cache but keeps its schema, so the file stays usable and a
			// search for "*" finds nothing.
			agent.TruncateCacheFile();
			Assert.True(agent.IsEmpty);
			Assert.True(agent.IsSchemaValid);
			Assert.Empty(agent.SearchFunctionsByName("*"));
		}

		[Fact]
		public void VersionQueryAnswersFromTheSupportedPatterns()
		{
			SAPBapiDiscoveryAgent agent = new SAPBapiDiscoveryAgent();

			Assert.True(agent.IsVersionSupported("46C"));
			Assert.False(agent.IsVersionSupported("31I"));
			// The entries are matched as patterns with character classes: 46C fits 46[B-D], while
			// 31I fits neither pattern.
			Assert.Equal(new string[] { "46[B-D]", "6[1-4]0" }, agent.SupportedVersions);
		}

		/// <summary>
		/// Loads the written proxy assembly in its own application domain and calls the user list.
		/// </summary>
		private class ProxyCaller : MarshalByRefObject
		{
			/// <summary>
			/// Set by Proxy and read by New, so Proxy must run first on each call path.
			/// </summary>
			private Assembly _proxyAssembly;

			/// <summary>Loads the written assembly and creates its proxy class with the test's connection string.</summary>
			private SAPClient Proxy(string assemblyFile, string className)
			{
				_proxyAssembly = Assembly.LoadFrom(assemblyFile);
				return (SAPClient)New(className, ConnectionString);
			}

			/// <summary>A new instance of a type of the written assembly.</summary>
			private object New(string typeName, params object[] arguments)
			{
				// Types are looked up in the ERP namespace. If a name is unknown, GetType gives
				// null and CreateInstance throws.
				return Activator.CreateInstance(_proxyAssembly.GetType("Microsoft.MetadirectoryServices.ERP." + typeName), arguments);
			}

			public string[] ListUsers(string assemblyFile)
			{
				SAPClient proxy = Proxy(assemblyFile, "UserProxy");
				// The arguments follow parameter order: MAX_ROWS, USERNAME, ROWS, USERLIST,
				// RETURN. MAX_ROWS 0 and a blank USERNAME make the server return every user.
				// Invoke copies by-reference results back into this array, which is how
				// arguments[2] and arguments[3] are read afterwards.
				object[] arguments = { 0, "", 0, New("BAPIUSNAMETable"), New("BAPIRET2Table") };
				proxy.GetType().GetMethod("BAPI_USER_GETLIST").Invoke(proxy, arguments);

				ArrayList users = new ArrayList();
				foreach (object row in (SAPTable)arguments[3])
					users.Add(row.GetType().GetProperty("USERNAME").GetValue(row, null));
				users.Add("ROWS " + arguments[2]);
				return (string[])users.ToArray(typeof(string));
			}

			/// <summary>Calls ValueProxy's user list with MAX_ROWS 2; gives back ROWS, RAW_VALUE and the user names.</summary>
			public object[] ListValues(string assemblyFile)
			{
				SAPClient proxy = Proxy(assemblyFile, "ValueProxy");
				// The order and types follow the data written by that test: DEC MAX_ROWS as a
				// decimal, FLOAT ROWS as a double, RAW_VALUE, then the table.
				object[] arguments = { 2m, 0.0, null, New("BAPIUSNAMETable") };
				proxy.GetType().GetMethod("BAPI_USER_GETLIST").Invoke(proxy, arguments);
				// After Invoke, index 1 holds ROWS and index 2 holds RAW_VALUE.
				ArrayList values = new ArrayList(new object[] { arguments[1], arguments[2] });
				foreach (object row in (SAPTable)arguments[3])
					values.Add(row.GetType().GetProperty("USERNAME").GetValue(row, null));
				return values.ToArray();
			}

			/// <summary>Calls RefProxy's user list with MAX_ROWS 2 by reference; gives back ROWS.</summary>
			public object ListByReference(string assemblyFile)
			{
				SAPClient proxy = Proxy(assemblyFile, "RefProxy");
				// MAX_ROWS is an int here because the downloaded parameter is INT. Made
				// InputOutput, it passes by reference.
				object[] arguments = { 2, "", 0, New("BAPIUSNAMETable"), New("BAPIRET2Table") };
				proxy.GetType().GetMethod("BAPI_USER_GETLIST").Invoke(proxy, arguments);
				return arguments[2];
			}

			/// <summary>Calls TableProxy's activity group assignment for BOB with the one group Z_TEST.</summary>
			public object AssignGroup(string assemblyFile)
			{
				SAPClient proxy = Proxy(assemblyFile, "TableProxy");
				SAPTable groups = (SAPTable)New("BAPIAGRTable");
				// A row is created from the table's element type, BAPIAGR, so it has the AGR_NAME
				// property.
				object group = Activator.CreateInstance(groups.GetElementType());
				group.GetType().GetProperty("AGR_NAME").SetValue(group, "Z_TEST", null);
				((IList)groups).Add(group);
				object[] arguments = { "BOB", groups, New("BAPIRET2Table") };
				proxy.GetType().GetMethod("BAPI_USER_ACTGROUPS_ASSIGN").Invoke(proxy, arguments);
				// The effect is checked in the saved data file, not through a return value.
				return null;
			}
		}

		/// <summary>
		/// Writes the proxy assembly name.dll for a downloaded function (the user list unless named,
		/// changed as given) and hands a caller in its own application domain the file to call.
		/// </summary>
		private object CallWrittenProxy(string name, Func<ProxyCaller, string, object> call, string functionName = "BAPI_USER_GETLIST", Action<ERPFunctionMetadata> change = null)
		{
			ERPFunctionMetadata function;
			ERPStructureMetadata[] structures;
			// Metadata comes from a fresh download; change edits it, for example a direction,
			// before anything is written.
			Downloaded().GetFunctionMetadataInfo(functionName, out function, out structures);
			if (change != null)
				change(function);
			SAPMAILWriter writer = new SAPMAILWriter(name, name);
			writer.AddStructures(structures);
			writer.AddFunction(function);
			// Save writes into the current folder, and the file is moved into _dir so Dispose
			// deletes it. The name is also the proxy class name that ProxyCaller looks up.
			writer.Save(name + ".dll");
			string proxyFile = Path.Combine(_dir, name + ".dll");
			File.Move(name + ".dll", proxyFile);

			// A .NET Framework assembly can only be unloaded with its domain. Loading it in a
			// domain that is unloaded in the finally block frees the file, whatever the call does.
			AppDomain domain = AppDomain.CreateDomain("proxy", null, AppDomain.CurrentDomain.SetupInformation);
			try
			{
				return call((ProxyCaller)domain.CreateInstanceAndUnwrap(typeof(ProxyCaller).Assembly.FullName, typeof(ProxyCaller).FullName), proxyFile);
			}
			finally
			{
				AppDomain.Unload(domain);
			}
		}

		[Fact]
		public void WrittenProxyAssemblyCallsTheUserList()
		{
			// All five users of the copied data come back in the ordinal order StandInSystem
			// returns them in, and ROWS counts them.
			Assert.Equal(new string[] { "ALICE", "BOB", "CAROL", "DAVE", "RFCUSER", "ROWS 5" }, (string[])CallWrittenProxy("UserProxy", (caller, file) => caller.ListUsers(file)));
		}

		[Fact]
		public void WrittenProxyCarriesPackedFloatAndRawParameters()
		{
			// This test's own system data replaces the copy of the sample: a user list with a packed (DEC) import and FLOAT and RAW exports.
			File.WriteAllText(Path.Combine(_dir, "sapdev.xml"), "<system><info RFCSAPRL='46C' />"
				+ "<structure name='BAPIUSNAME'><field name='USERNAME' type='CHAR' length='12' /></structure>"
				+ "<function name='BAPI_USER_GETLIST'><param name='MAX_ROWS' class='I' type='DEC' length='3' ref='ZUSMISC-MAXROWS' />"
				+ "<param name='ROWS' class='E' type='FLOAT' ref='ZUSMISC-ROWS' /><param name='RAW_VALUE' class='E' type='RAW' length='2' ref='ZUSMISC-RAW' />"
				+ "<param name='USERLIST' class='T' structure='BAPIUSNAME' /></function>"
				+ "<user USERNAME='RFCUSER' PASSWORD='Secret01' /><user USERNAME='ALICE' /><user USERNAME='BOB' /></system>");
			// The server cut the list to MAX_ROWS (2); RAW_VALUE, which it does not set, comes back as its declared length of zero bytes.
			Assert.Equal(new object[] { 2.0, new byte[2], "ALICE", "BOB" }, (object[])CallWrittenProxy("ValueProxy", (caller, file) => caller.ListValues(file)));
		}

		[Fact]
		public void WrittenProxyReadsInoutScalarsAndInputTablesThroughTheirReferences()
		{
			// MAX_ROWS, an integer, made INOUT: the server cuts the list to its value, 2.
			Assert.Equal(2, CallWrittenProxy("RefProxy", (caller, file) => caller.ListByReference(file), "BAPI_USER_GETLIST", function => function.Parameters[0].Direction = ERPMetadataDirection.InputOutput));
			// ACTIVITYGROUPS made an IN table: the server assigns its row.
			CallWrittenProxy("TableProxy", (caller, file) => caller.AssignGroup(file), "BAPI_USER_ACTGROUPS_ASSIGN", function => function.Parameters[1].Direction = ERPMetadataDirection.Input);
			// BAPI_USER_ACTGROUPS_ASSIGN replaced BOB's groups and saved the file, which
			// XmlDocument writes with double quotes and " />".
			Assert.Contains("<actgroup AGR_NAME=\"Z_TEST\" />", File.ReadAllText(Path.Combine(_dir, "sapdev.xml")));
		}
	}
}
