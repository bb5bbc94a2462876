/*
 * Checks NetDateTimeManager, which converts UTC times into a named time zone whose rules come from
 * the registry, with daylight saving applied or not. It also checks how SystemTime behaves as a
 * hash key. The constructor calls StandIn.UseRegistry before every fact.
 */
using System;
using System.Collections;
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
			StandIn.UseRegistry();
		}

		[Fact]
		public void WesternEuropeIsOneHourAheadInWinterAndTwoInSummer()
		{
			NetDateTimeManager manager = new NetDateTimeManager("W. Europe Standard Time", "yyyyMMddHHmm");
			// With daylight saving on, 12:00 UTC becomes 13:00 in January and 14:00 in July.
			manager.AdjustForDaylightSavingsTime = true;

			Assert.Equal("202401151300", manager.Convert(new DateTime(2024, 1, 15, 12, 0, 0, DateTimeKind.Utc)).ToString(manager.DateTimeFormat));
			Assert.Equal("202407151400", manager.Convert(new DateTime(2024, 7, 15, 12, 0, 0, DateTimeKind.Utc)).ToString(manager.DateTimeFormat));
		}

		[Fact]
		public void WithoutDaylightSavingTheStandardOffsetAppliesInSummer()
		{
			NetDateTimeManager manager = new NetDateTimeManager("W. Europe Standard Time", "yyyyMMddHHmm");
			manager.AdjustForDaylightSavingsTime = false;

			// With the flag off, July also gets only the standard one-hour offset, giving 13:00
			// instead of 14:00.
			Assert.Equal("202407151300", manager.Convert(new DateTime(2024, 7, 15, 12, 0, 0, DateTimeKind.Utc)).ToString(manager.DateTimeFormat));
		}

		[Fact]
		public void TimesEqualButForMillisecondsFindTheSameKey()
		{
			SystemTime time = SystemTime.FromDateTime(new DateTime(2024, 1, 15, 12, 0, 0, 100));
			Hashtable times = new Hashtable();
			times[time] = "noon";
			// Only the milliseconds change, from 100 to 900, and the lookup still finds the entry,
			// so SystemTime's hashing and equality ignore milliseconds.
			time.Millisecond = 900;
			Assert.Equal("noon", times[time]);
		}

		[Fact]
		public void UnknownZoneFailsInTheConstructor()
		{
			// An unknown zone name already throws ArgumentException in the constructor, before
			// Convert is ever called.
			Assert.Throws<ArgumentException>(() => new NetDateTimeManager("Mars Standard Time", "yyyyMMddHHmm"));
		}
	}
}
