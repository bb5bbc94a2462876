using System;
using System.Collections;
using System.IO;
using System.Runtime.CompilerServices;
using Microsoft.MetadirectoryServices;
using Microsoft.MetadirectoryServices.ERP;
using Xunit;

namespace Tests
{
	/// <summary>
	/// SAPConfigurationParser over the sample agent configuration (examples/config/SAPUsers.xml).
	/// </summary>
	public class ConfigurationParserTests
	{
		private static string SamplePath([CallerFilePath] string testFile = null)
		{
			return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(testFile), "../examples/config/SAPUsers.xml"));
		}

		[Fact]
		public void SampleAnswersWhatTheAgentAsks()
		{
			SAPConfigurationParser parser = new SAPConfigurationParser(SamplePath());

			CSObjectType user = parser.ObjectTypes["user"];
			Assert.Equal("userName", user.Anchor);
			Assert.False(user.SchemaAttributes["email"].IsMultiValue);

			// full: the paginated list call, then the per-user operation, in document order.
			Operation full = user.Operations["full"];
			FunctionRef list = (FunctionRef)full.ExecutionSteps[0];
			Assert.Equal("BAPI_USER_GETLIST", list.Name);
			Assert.Equal("importUser", full.ExecutionSteps[1]);
			Assert.Equal("*", list.ParamAssignments["USERNAME"].Value);
			Assert.Equal("userList", list.ParamAssignments["USERLIST"].Alias);
			Assert.False(list.ParamAssignments["USERLIST"].IsRef);

			FunctionParamDef paginated = null;
			foreach (FunctionParamDef paramDef in parser.GetFunctionDef(list.Name).Parameters)
			{
				if (paramDef.IsPaginateSearch)
					paginated = paramDef;
			}
			Assert.Equal("USERNAME", paginated.Name);
			Assert.Equal("BAPIUSNAME", parser.GetStructureDef("BAPIUSNAMETable").Fields[0].ListOf);

			// importUser loops over the rows that the list call left in "userList".
			Operation importUser = user.Operations["importUser"];
			Param userName = ((FunctionRef)importUser.ExecutionSteps[0]).ParamAssignments["USERNAME"];
			Assert.True(userName.IsRef);
			Assert.Equal("userList.USERNAME", userName.Alias);

			MAUtils.MAFolder = "MAData\\SAPUsers";
			Hashtable aliasTable = new Hashtable();
			aliasTable["userList"] = new object[3];
			int count;
			string loopVariable;
			Assert.True(new SAPMA().GetOperationLoopInfo(importUser, aliasTable, out count, out loopVariable));
			Assert.Equal("userList", loopVariable);
			Assert.Equal(3, count);

			foreach (CSAttribute mapping in importUser.CSAttributes)
			{
				if (mapping.Name == "user.email")
				{
					Assert.True(mapping.IsStructureType);
					Assert.Equal("BAPIADDR3", mapping.StructureName);
					Assert.Equal("E_MAIL", mapping.StructureFieldName);
				}
			}

			// Export: replace runs only when a mapped attribute changed; set password reads aliases.
			Assert.Equal("firstName;lastName;email;department", ((FunctionRef)user.Operations["replace"].ExecutionSteps[0]).IsChanged);
			Assert.Equal("user.newPassword", ((FunctionRef)user.Operations["setpassword"].ExecutionSteps[0]).ParamAssignments["PASSWORD.BAPIPWD"].Alias);

			ServerInfoElement policy = (ServerInfoElement)parser.ServerInformation.ServerInfoElements["passwordPolicy"];
			Assert.Equal("6", policy["minLength"]);
			Assert.False(policy.Contains("isNumeric"));
		}

		[Fact]
		public void UnknownNamesAndMissingSectionsGiveNull()
		{
			string path = Path.GetTempFileName();
			File.WriteAllText(path, "<config><csObjectTypes><csObjectType name=\"user\" anchor=\"userName\"><operations>" +
				"<operation name=\"delete\"><functionRef name=\"BAPI_USER_DELETE\"><param name=\"USERNAME\" aliasRef=\"user.anchor\" /></functionRef></operation>" +
				"</operations></csObjectType></csObjectTypes></config>");
			try
			{
				SAPConfigurationParser parser = new SAPConfigurationParser(path);

				Assert.Null(parser.ServerInformation);
				Assert.Null(parser.ObjectTypes["group"]);
				Assert.Null(parser.ObjectTypes["user"].Operations["add"]);
				Assert.Null(parser.ObjectTypes["user"].SchemaAttributes["email"]);
				Assert.False(parser.ObjectTypes["user"].SchemaAttributes.Contains("email"));
				Assert.Null(parser.GetFunctionDef("BAPI_USER_DELETE"));
				Assert.Null(parser.GetStructureDef("BAPIRET2"));
				Assert.Empty(parser.GetAllStructureDefs());

				// An operation without mappings and a param without properties give empty lists,
				// which the agent enumerates and counts.
				Operation delete = parser.ObjectTypes["user"].Operations["delete"];
				Assert.Empty(delete.CSAttributes);
				Assert.Empty(((FunctionRef)delete.ExecutionSteps[0]).ParamAssignments["USERNAME"].ParamProperties);
			}
			finally
			{
				File.Delete(path);
			}
		}
	}
}
