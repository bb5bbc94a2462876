using System;
namespace Microsoft.MetadirectoryServices.ERP
{
	/// <summary>
	/// Return value of the Win32 GetTimeZoneInformation call: which of the zone's biases is in
	/// effect now.
	/// </summary>
	internal enum TimeZoneID : uint
	{
		Unknown = 0,
		Standard = 1,
		Daylight = 2,
		Invalid = 0xFFFFFFFF
	}
}
