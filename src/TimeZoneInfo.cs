using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace Microsoft.MetadirectoryServices.ERP
{
	/// <summary>
	/// A time zone in the layout of the Win32 TIME_ZONE_INFORMATION structure, which the native
	/// calls in NativeMethods read and fill directly.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	internal struct TimeZoneInfo
	{
		public int Bias;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
		public string StandardName;
		public SystemTime StandardDate;
		public int StandardBias;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
		public string DaylightName;
		public SystemTime DaylightDate;
		public int DaylightBias;

		private const string TimeZonesKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Time Zones";

		/// <summary>
		/// The time zone the machine is set to.
		/// </summary>
		public static TimeZoneInfo CurrentTimeZone
		{
			get
			{
				TimeZoneInfo tzi;
				NativeMethods.GetTimeZoneInformation(out tzi);
				return tzi;
			}
		}

		/// <summary>
		/// Reads a time zone from the registry's Time Zones key by key name or standard name.
		/// </summary>
		/// <param name="name">the zone's key name or standard name</param>
		public static TimeZoneInfo GetTimezoneInfo(string name)
		{
			using (RegistryKey zones = Registry.LocalMachine.OpenSubKey(TimeZonesKey))
			{
				if (zones != null)
				{
					foreach (string keyName in zones.GetSubKeyNames())
					{
						using (RegistryKey zone = zones.OpenSubKey(keyName))
						{
							string std = (string)zone.GetValue("Std");
							if (string.Compare(keyName, name, true) != 0 && string.Compare(std, name, true) != 0)
								continue;

							// TZI holds Bias, StandardBias, DaylightBias, StandardDate, DaylightDate.
							byte[] tzi = (byte[])zone.GetValue("TZI");
							TimeZoneInfo info = new TimeZoneInfo();
							info.Bias = BitConverter.ToInt32(tzi, 0);
							info.StandardBias = BitConverter.ToInt32(tzi, 4);
							info.DaylightBias = BitConverter.ToInt32(tzi, 8);
							info.StandardDate = ReadSystemTime(tzi, 12);
							info.DaylightDate = ReadSystemTime(tzi, 28);
							info.StandardName = std;
							info.DaylightName = (string)zone.GetValue("Dlt");
							return info;
						}
					}
				}
			}
			throw new ArgumentException(string.Format("Time zone '{0}' not found under HKEY_LOCAL_MACHINE\\{1}", name, TimeZonesKey), "name");
		}

		private static SystemTime ReadSystemTime(byte[] data, int offset)
		{
			SystemTime time = new SystemTime();
			time.Year = BitConverter.ToInt16(data, offset);
			time.Month = BitConverter.ToInt16(data, offset + 2);
			time.DayOfWeek = BitConverter.ToInt16(data, offset + 4);
			time.Day = BitConverter.ToInt16(data, offset + 6);
			time.Hour = BitConverter.ToInt16(data, offset + 8);
			time.Minute = BitConverter.ToInt16(data, offset + 10);
			time.Second = BitConverter.ToInt16(data, offset + 12);
			time.Millisecond = BitConverter.ToInt16(data, offset + 14);
			return time;
		}

		/// <summary>
		/// The zone's standard name.
		/// </summary>
		public string Name
		{
			get { return StandardName; }
		}

		/// <summary>
		/// Converts a UTC time to the local time of this zone.
		/// </summary>
		/// <param name="utc">the UTC time to convert</param>
		public DateTime ToLocalTime(DateTime utc)
		{
			TimeZoneInfo zone = this;
			SystemTime utcTime = SystemTime.FromDateTime(utc);
			SystemTime localTime;
			NativeMethods.SystemTimeToTzSpecificLocalTime(ref zone, ref utcTime, out localTime);
			return localTime.ToDateTime();
		}
	}
}
