using System;
using System.Collections;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using Microsoft.MetadirectoryServices;
using Microsoft.MetadirectoryServices.ERP;
using SAP.Connector;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The agent's jobs (import, export, password, connection) run through SAPMA as the
	/// synchronization engine calls them, against a copy of the stand-in system sapdev. Each test
	/// first does the configuration tool's part: the proxy assembly for the sample configuration's
	/// functions, written with SAPMAILWriter from metadata read through SAPBapiDiscoveryAgent, and
	/// the configuration itself as SAPUsers.xml beside it in the extensions directory.
	/// </summary>
	[Collection("SAP stand-in system")]
	public class AgentJobTests : IDisposable
	{
		private const string Agent = "SAPUsers";
		private const string Host = "sapdev";
		private const string User = "RFCUSER";
		private const string Password = "Secret01";

		private readonly string _dir = StandIn.CopySystem();

		public AgentJobTests()
		{
			Configure(Agent, StandIn.StubPath("../examples/config/SAPUsers.xml"));
		}

		/// <summary>
		/// The agent's proxy assembly and configuration in the extensions directory; the agent's
		/// name is the last part of its folder.
		/// </summary>
		private void Configure(string agent, string configuration)
		{
			WriteProxyAssembly(agent, configuration);
			File.Copy(configuration, Path.Combine(_dir, agent + ".xml"));
			Utils.ExtensionsDirectory = _dir;
			MAUtils.MAFolder = "MAData\\" + agent;
		}

		/// <summary>
		/// tests/Steps.xml as the agent "Steps", over a system whose BAPIADDR3 has a SUBTYPE field
		/// and a DEC field ZROOMS.
		/// </summary>
		private void ConfigureSteps()
		{
			XmlDocument system = new XmlDocument();
			system.Load(Path.Combine(_dir, Host + ".xml"));
			foreach (string[] declared in new string[][] { new string[] { "SUBTYPE", "CHAR", "4" }, new string[] { "ZROOMS", "DEC", "3" } })
			{
				XmlElement field = system.CreateElement("field");
				field.SetAttribute("name", declared[0]);
				field.SetAttribute("type", declared[1]);
				field.SetAttribute("length", declared[2]);
				system.SelectSingleNode("/system/structure[@name='BAPIADDR3']").AppendChild(field);
			}
			system.Save(Path.Combine(_dir, Host + ".xml"));
			Configure("Steps", StandIn.StubPath("../tests/Steps.xml"));
		}

		public void Dispose()
		{
			Directory.Delete(_dir, true);
		}

		private static string ConnectionString(string user, string password)
		{
			return string.Format("ASHOST={0} SYSNR=00 CLIENT=800 USER={1} PASSWD={2} LANG=E", Host, user, password);
		}

		/// <summary>
		/// The configuration tool's part: one proxy method per configured function, with the
		/// structures and tables they use, saved as &lt;agent&gt;.dll in the extensions directory.
		/// </summary>
		private void WriteProxyAssembly(string agent, string configuration)
		{
			XmlDocument document = new XmlDocument();
			document.Load(configuration);
			SAPBapiDiscoveryAgent discovery = new SAPBapiDiscoveryAgent(ConnectionString(User, Password));
			discovery.Filename = Path.Combine(_dir, agent + ".cache");
			discovery.Filter = "BAPI_USER*;Z_USER*";
			Assert.True(discovery.DownloadAndCacheMetadata());
			Hashtable structures = new Hashtable();
			ArrayList functions = new ArrayList();
			foreach (XmlElement function in document.SelectNodes("/config/functions/function"))
			{
				ERPFunctionMetadata functionInfo;
				ERPStructureMetadata[] structureInfos;
				Assert.True(discovery.GetFunctionMetadataInfo(function.GetAttribute("name"), out functionInfo, out structureInfos));
				functions.Add(functionInfo);
				foreach (ERPStructureMetadata structureInfo in structureInfos)
					structures[structureInfo.Name] = structureInfo;
			}

			SAPMAILWriter writer = new SAPMAILWriter(agent, agent + "Proxy");
			writer.AddStructures((ERPStructureMetadata[])new ArrayList(structures.Values).ToArray(typeof(ERPStructureMetadata)));
			foreach (ERPFunctionMetadata functionInfo in functions)
				writer.AddFunction(functionInfo);
			writer.Save(agent + ".dll");
			File.Move(agent + ".dll", Path.Combine(_dir, agent + ".dll"));
		}

		private XmlElement StoredUser(string name)
		{
			XmlDocument system = new XmlDocument();
			system.Load(Path.Combine(_dir, Host + ".xml"));
			return (XmlElement)system.SelectSingleNode("/system/user[@USERNAME='" + name + "']");
		}

		private static ConfigParameterCollection Parameters(string characterSet = "include [A-Z]")
		{
			ConfigParameterCollection parameters = new ConfigParameterCollection();
			parameters.Add(new ConfigParameter("characterSet", characterSet));
			parameters.Add(new ConfigParameter("iterationDepthCount", "1"));
			return parameters;
		}

		private static TypeDescriptionCollection Types()
		{
			TypeDescriptionCollection types = new TypeDescriptionCollection();
			types.Add(new TypeDescription("user"));
			return types;
		}

		private static CSEntry Entry(string userName, string firstName, string lastName, params string[] multivaluedAttributes)
		{
			CSEntry entry = new CSEntry("user", multivaluedAttributes);
			entry["userName"].Value = userName;
			entry["firstName"].Value = firstName;
			entry["lastName"].Value = lastName;
			return entry;
		}

		private string Import(bool full, ref string customData, string characterSet = "include [A-Z]")
		{
			string fileName = Path.Combine(_dir, "import.txt");
			new SAPMA().GenerateImportFile(fileName, Host, User, Password, Parameters(characterSet), full, Types(), ref customData);
			return File.ReadAllText(fileName);
		}

		[Fact]
		public void FullImportWritesOneBlockPerUserAndTheCheckpoint()
		{
			string customData = string.Empty;
			string import = Import(true, ref customData);

			// One block per user of the system, each user once although the list is read in
			// segments "A*" ... "Z*".
			Assert.Equal(5, Regex.Matches(import, "^objecttype: user$", RegexOptions.Multiline).Count);
			foreach (string user in new string[] { "RFCUSER", "ALICE", "BOB", "CAROL", "DAVE" })
				Assert.Single(Regex.Matches(import, "^userName: " + user + "$", RegexOptions.Multiline));
			XmlElement alice = StoredUser("ALICE");
			Assert.Contains("firstName: " + alice.GetAttribute("FIRSTNAME"), import);
			Assert.Contains("email: " + alice.GetAttribute("E_MAIL"), import);
			// ALICE's two activity groups are values of the multi-valued roles; the others have none.
			Assert.Equal(2, Regex.Matches(import, "^roles: ", RegexOptions.Multiline).Count);
			Assert.Contains("roles: Z_FINANCE" + Environment.NewLine + "roles: Z_REPORTS" + Environment.NewLine + "userName: ALICE", import);
			Assert.Contains("import-lastRunDate", customData);

			// The list is read only for the names the character set starts.
			import = Import(true, ref customData, "include [A-C]");
			Assert.Equal(3, Regex.Matches(import, "^objecttype: user$", RegexOptions.Multiline).Count);

			// importUser loops over the rows that the list call left in "userList".
			Hashtable aliasTable = new Hashtable();
			aliasTable["userList"] = new object[3];
			int count;
			string loopVariable;
			Operation importUser = new SAPConfigurationParser(Path.Combine(_dir, Agent + ".xml")).ObjectTypes["user"].Operations["importUser"];
			Assert.True(new SAPMA().GetOperationLoopInfo(importUser, aliasTable, out count, out loopVariable));
			Assert.Equal("userList", loopVariable);
			Assert.Equal(3, count);
		}

		[Fact]
		public void DeltaImportGetsTheUsersChangedSinceTheLastImportStarted()
		{
			string customData = string.Empty;
			Exception refused = Assert.Throws<ExtensibleExtensionException>(() => Import(false, ref customData));
			Assert.Equal("No full import has run yet. Run a full import before a delta import.", refused.Message);

			Import(true, ref customData);
			SAPMA ma = new SAPMA();
			ma.BeginExport(Host, User, Password, Parameters(), Types());
			ma.ExportEntry(ModificationType.Replace, new string[] { "lastName" }, Entry("BOB", "Bob", "Barker"));
			ma.EndExport();
			// The stand-in system records changes to the second.
			System.Threading.Thread.Sleep(1000);

			string import = Import(false, ref customData);
			Assert.Single(Regex.Matches(import, "^objecttype: user$", RegexOptions.Multiline));
			Assert.Contains("userName: BOB", import);
			Assert.Contains("lastName: Barker", import);
			Assert.DoesNotContain("objecttype", Import(false, ref customData));
		}

		[Fact]
		public void ImportStepsPassAliasFieldsAndDatesAndHonourTheImportedTypesSchema()
		{
			ConfigureSteps();
			string customData = string.Empty;
			string import = Import(true, ref customData);

			// "group" declares department single-valued; for users it is multi-valued.
			Assert.Contains("department: Finance", import);
			Assert.Contains("department: Alice", import);
			Assert.Equal("Alice", StoredUser("BOB").GetAttribute("DEPARTMENT"));
			Assert.Matches("^[0-9]{14}$", StoredUser("BOB").GetAttribute("TEL1_NUMBR"));

			// "importUser" calls one function twice, its sub-operation refers to the current row (a
			// structure, no loop), a property builds ADDRESS, and ZROOMS is a decimal.
			import = Import(false, ref customData);
			Assert.Equal(5, Regex.Matches(import, "^objecttype: user$", RegexOptions.Multiline).Count);
			Assert.Equal(5, Regex.Matches(import, "^department: 0$", RegexOptions.Multiline).Count);
			foreach (string user in new string[] { "RFCUSER", "ALICE", "BOB", "CAROL", "DAVE" })
			{
				Assert.Equal(user, StoredUser(user).GetAttribute("TEL1_NUMBR"));
				Assert.Equal("Audit", StoredUser(user).GetAttribute("DEPARTMENT"));
			}
		}

		[Fact]
		public void ExportAndPasswordStepsUseSubtypesAliasPropertiesAndSubOperations()
		{
			ConfigureSteps();
			SAPMA ma = new SAPMA();
			ma.BeginExport(Host, User, Password, Parameters(), Types());
			// Two values of the multi-valued roles give two rows; department is left single-valued
			// here, so that "add" maps it by its subtype.
			CSEntry erin = Entry("ERIN", "Erin", "Evans", "roles");
			erin["department"].Value = "Sales";
			erin["roles"].Values.Add("Z_SALES");
			erin["roles"].Values.Add("Z_HR");
			ma.ExportEntry(ModificationType.Add, new string[] { "department", "userName", "roles" }, erin);
			Assert.Equal("Sales", StoredUser("ERIN").GetAttribute("DEPARTMENT"));
			Assert.Equal("<actgroup AGR_NAME=\"Z_SALES\" /><actgroup AGR_NAME=\"Z_HR\" />", StoredUser("ERIN").InnerXml);

			ma.ExportEntry(ModificationType.Replace, new string[0], Entry("BOB", "Bob", "Baker"));
			Assert.Equal("Audit", StoredUser("BOB").GetAttribute("DEPARTMENT"));
			Assert.Equal("BOB", StoredUser("BOB").GetAttribute("TEL1_NUMBR"));
			ma.EndExport();

			ma = new SAPMA();
			ma.BeginConnectionToServer(Host, User, Password);
			ma.SetPassword(Entry("ALICE", "Alice", "Archer"), "Changed2");
			ma.EndConnectionToServer();
			Assert.Equal("Changed2", StoredUser("ALICE").GetAttribute("PASSWORD"));
			Assert.Equal(DateTime.UtcNow.ToString("yyyyMMdd"), StoredUser("ALICE").GetAttribute("TEL1_NUMBR"));
		}

		[Fact]
		public void ExportAddsReplacesAndDeletesUsers()
		{
			SAPMA ma = new SAPMA();
			ma.BeginExport(Host, User, Password, Parameters(), Types());

			string[] all = new string[] { "userName", "firstName", "lastName" };
			ma.ExportEntry(ModificationType.Add, all, Entry("EVE", "Eve", "Evans"));
			Assert.Equal("Evans", StoredUser("EVE").GetAttribute("LASTNAME"));

			// SAP refuses a second user of that name: that entry fails, the run goes on.
			Exception refused = Assert.Throws<EntryExportException>(() => ma.ExportEntry(ModificationType.Add, all, Entry("ALICE", "Alice", "Again")));
			Assert.Contains("User ALICE already exists", refused.Message);

			// The change function runs only when one of its isChanged attributes changed.
			ma.ExportEntry(ModificationType.Replace, new string[] { "userName" }, Entry("EVE", "Eve", "Other"));
			Assert.Equal("Evans", StoredUser("EVE").GetAttribute("LASTNAME"));
			ma.ExportEntry(ModificationType.Replace, new string[] { "lastName" }, Entry("EVE", "Eve", "Evers"));
			Assert.Equal("Evers", StoredUser("EVE").GetAttribute("LASTNAME"));

			ma.ExportEntry(ModificationType.Delete, new string[0], Entry("EVE", "Eve", "Evers"));
			Assert.Null(StoredUser("EVE"));
			ma.EndExport();
		}

		[Fact]
		public void SetPasswordChangesTheLogonPassword()
		{
			SAPMA ma = new SAPMA();
			ma.BeginConnectionToServer(Host, User, Password);
			string newPassword = "Changed1";
			ma.SetPassword(Entry("ALICE", "Alice", "Archer"), newPassword);
			ma.EndConnectionToServer();

			Connection.GetConnection(ConnectionString("ALICE", newPassword)).Open();
			Assert.Throws<NotSupportedException>(() => ma.ChangePassword(Entry("ALICE", "Alice", "Archer"), newPassword, "Other123"));
			Assert.Throws<NotSupportedException>(() => ma.RequireChangePasswordOnNextLogin(Entry("ALICE", "Alice", "Archer"), true));
		}

		[Fact]
		public void ConnectionNeedsTheRightPassword()
		{
			Assert.Throws<ServerDownException>(() => new SAPMA().BeginConnectionToServer(Host, User, "Wrong999"));
		}
	}
}
