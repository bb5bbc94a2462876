using System;
using System.IO;
using System.Runtime.CompilerServices;
using Microsoft.MetadirectoryServices.ERP;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Conversions to the SAP system's time zone through the registry's Time Zones keys and kernel32
	/// (stubs/registry, stubs/kernel32).
	/// </summary>
	public class NetDateTimeManagerTests
	{
		public NetDateTimeManagerTests()
		{
			// Mono reads HKEY_LOCAL_MACHINE from MONO_REGISTRY_PATH at its first registry access.
			if (Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH") == null)
				Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", RegistryPath());
		}

		private static string RegistryPath([CallerFilePath] string testFile = null)
		{
			return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(testFile), "../stubs/registry"));
		}

		[Fact]
		public void WesternEuropeIsOneHourAheadInWinterAndTwoInSummer()
		{
			NetDateTimeManager manager = new NetDateTimeManager("W. Europe Standard Time", "yyyyMMddHHmm");
			manager.AdjustForDaylightSavingsTime = true;

			Assert.Equal("202401151300", manager.Convert(new DateTime(2024, 1, 15, 12, 0, 0, DateTimeKind.Utc)).ToString(manager.DateTimeFormat));
			Assert.Equal("202407151400", manager.Convert(new DateTime(2024, 7, 15, 12, 0, 0, DateTimeKind.Utc)).ToString(manager.DateTimeFormat));
		}

		[Fact]
		public void WithoutDaylightSavingTheStandardOffsetAppliesInSummer()
		{
			NetDateTimeManager manager = new NetDateTimeManager("W. Europe Standard Time", "yyyyMMddHHmm");
			manager.AdjustForDaylightSavingsTime = false;

			Assert.Equal("202407151300", manager.Convert(new DateTime(2024, 7, 15, 12, 0, 0, DateTimeKind.Utc)).ToString(manager.DateTimeFormat));
		}

		[Fact]
		public void UnknownZoneFailsInTheConstructor()
		{
			Assert.Throws<ArgumentException>(() => new NetDateTimeManager("Mars Standard Time", "yyyyMMddHHmm"));
		}
	}
}
