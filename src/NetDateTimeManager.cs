using System;
using Microsoft.Win32;
using System.Security.Permissions;

namespace Microsoft.MetadirectoryServices.ERP
{
	/// <summary>
	/// Converts date and time values to the timezone of the target system.
	/// </summary>
	internal sealed class NetDateTimeManager 
	{
		private string _dateTimeFormat;
		private TimeZoneInfo _targetTimeZone;
		private bool _adjustDaylightSavingsTime;

		/// <summary>
		/// constructor
		/// </summary>
		public NetDateTimeManager()
		{
			// The default constructor targets the local zone, so Convert returns the input time
			// unchanged.
			_targetTimeZone = TimeZoneInfo.CurrentTimeZone;
			// With no format given, NowString returns the date only, for example "20240131" style
			// digits.
			_dateTimeFormat = "yyyyMMdd";
		}
		
		/// <summary>
		/// constructor
		/// </summary>
		/// <param name="timeZoneName">string that identifies the timezone for the target environment to the SAP system</param>
		/// <param name="dateTimeFormat">format to return with date can be specified using C# date/time format rules</param>
        [EnvironmentPermissionAttribute(SecurityAction.LinkDemand, Unrestricted=true)] 
		public NetDateTimeManager(string timeZoneName, string dateTimeFormat)
		{
			if (!SAPMAUtils.IsStringSet(timeZoneName))
				throw new ArgumentNullException("timeZoneName", string.Format("Unexpected null parameter '{0}' in function call", timeZoneName));

			if (!SAPMAUtils.IsStringSet(dateTimeFormat))
				throw new ArgumentNullException("dateTimeFormat", string.Format("Unexpected null parameter '{0}' in function call", dateTimeFormat));
 
			// The name must be a zone known to TimeZoneInfo.GetTimezoneInfo; the permission demand
			// on this constructor covers that lookup.
			_targetTimeZone = TimeZoneInfo.GetTimezoneInfo(timeZoneName);
			_dateTimeFormat = dateTimeFormat;
		}

		/// <summary>
		/// timezone accesor methods
		/// </summary>
		public string RemoteTimeZoneName
		{
			get { return _targetTimeZone.Name; }

            [EnvironmentPermissionAttribute(SecurityAction.LinkDemand, Unrestricted=true)] 
			set { _targetTimeZone = TimeZoneInfo.GetTimezoneInfo(value); }
		}

		/// <summary>
		/// format accesssor methods
		/// </summary>
		public string DateTimeFormat
		{
			get { return _dateTimeFormat; }

			set { _dateTimeFormat = value; }
		}

		/// <summary>
		/// accesssor to see if daylight savings time is calculated when converting
		/// a DateTime
		/// </summary>
		public bool AdjustForDaylightSavingsTime
		{
			get { return _adjustDaylightSavingsTime; }

			set { _adjustDaylightSavingsTime = value; }
		}

		/// <summary>
		/// Converts a local System.DateTime to the target timezone
		/// </summary>
		/// <param name="localDateTime">System.DateTime to convert</param>
		/// <returns>System.DateTime converted to the target timezone</returns>
		public DateTime Convert(DateTime localDateTime)
		{
			// Going through UTC lets the target zone apply its own offset; a DateTime of
			// Unspecified kind is treated as local by ToUniversalTime.
			DateTime inputDateTimeUTC = localDateTime.ToUniversalTime();
			// Without the AdjustForDaylightSavingsTime flag the zone has no daylight rule, so its
			// standard offset alone applies.
			TimeZoneInfo zone = _targetTimeZone;
			if (_adjustDaylightSavingsTime == false)
			{
				zone.DaylightDate = new SystemTime();
			}
			return zone.ToLocalTime(inputDateTimeUTC);
		}

		/// <summary>
		/// get the current time in the target timezone
		/// </summary>
		public DateTime Now
		{
			get { return Convert(DateTime.Now); }
		}

		/// <summary>
		/// get the current time in the target timezone as a string using the configured format
		/// </summary>
		/// <returns>string representation of target time</returns>
		public override string ToString()
		{
			return NowString();
		}

		/// <summary>
		/// get the current time in the target timezone as a string using the configured format
		/// </summary>
		/// <returns>string representation of target time</returns>
		public string NowString()
		{
			return Convert(DateTime.Now).ToString(_dateTimeFormat);
		}

		/// <summary>
		/// get the current time in the target timezone as a string using the specified format
		/// </summary>
		/// <param name="format">the format to return</param>
		/// <returns>string representation of target time</returns>
		public string Format(string format)
		{
			return Convert(DateTime.Now).ToString(format);
		}
	}
}
