using System.Text.RegularExpressions;

using Microsoft.MetadirectoryServices.ERP;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The rules the import rests on: the checkpoint kept in the engine's custom data, the
	/// character set that paginated searches are built from, and the generated passwords of added
	/// users.
	/// </summary>
	public class RuleTests
	{
		[Fact]
		public void CheckpointSurvivesTheRoundTripAndIsReplacedNotDuplicated()
		{
			AppSettingsParser saved = new AppSettingsParser(string.Empty);
			saved.SetStringValue("import-lastRunDate", "user", "20260101");
			saved.SetStringValue("import-lastRunDate", "user", "20260102");

			AppSettingsParser loaded = new AppSettingsParser(saved.Xml);
			Assert.Equal("20260102", loaded.GetStringValue("import-lastRunDate", "user"));
			Assert.Single(loaded.GetStringValues("import-lastRunDate"));
			Assert.Equal(string.Empty, loaded.GetStringValue("import-lastRunDate", "group"));
		}

		[Fact]
		public void CharacterSetDropsBlanksAndHonoursInclusionAndExclusion()
		{
			char[] printable = CodePageCharacterSetUtils.RemoveNonPrintableAndWhiteSpaceFromCharacterSet(CodePageCharacterSetUtils.GetValidCharacters(1252));
			Assert.DoesNotContain(' ', printable);
			Assert.DoesNotContain('\t', printable);
			Assert.Contains('A', printable);

			char[] included = CodePageCharacterSetUtils.RefineCharacterSet(printable, new Regex("[A-Z]"), false);
			Assert.Equal("ABCDEFGHIJKLMNOPQRSTUVWXYZ", new string(included));

			char[] excluded = CodePageCharacterSetUtils.RefineCharacterSet(printable, new Regex("[A-Z]"), true);
			Assert.Equal(printable.Length - 26, excluded.Length);
			Assert.DoesNotContain('Q', excluded);
		}

		[Fact]
		public void GeneratedPasswordFollowsThePolicy()
		{
			char[] printable = CodePageCharacterSetUtils.RemoveNonPrintableAndWhiteSpaceFromCharacterSet(CodePageCharacterSetUtils.GetValidCharacters(1252));
			string password = new PasswordGenerator(6, 8, printable, "alphanumeric").GeneratePassword();

			Assert.Matches("^[A-Za-z]{4}[0-9]{4}$", password);
			Assert.Matches("^[0-9]{8}$", new PasswordGenerator(6, 8, printable, "numeric").GeneratePassword());
			// About one numeric draw in a hundred starts with three equal digits, which the rule forbids.
			PasswordGenerator numeric = new PasswordGenerator(3, 3, printable, "numeric");
			for (int i = 0; i < 2000; i++)
				Assert.DoesNotMatch("^(.)\\1\\1", numeric.GeneratePassword());
			Assert.Throws<System.ArgumentOutOfRangeException>(() => new PasswordGenerator(6, 8, "AB".ToCharArray(), "alpha"));
		}
	}
}
