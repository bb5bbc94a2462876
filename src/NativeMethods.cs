/*
 * Exposes kernel32 clock reads and conversions between UTC and a given zone's local time;
 * SystemTime's Now and UtcNow call the clock reads.
 */
using System;
using System.Runtime.InteropServices;

namespace Microsoft.MetadirectoryServices.ERP
{
    /// <summary>
    /// Kernel32 time functions. Marshalling depends on TimeZoneInfo and SystemTime matching the
    /// native layouts field for field.
    /// </summary>
    internal class NativeMethods
    {

        [DllImport("kernel32.dll", ExactSpelling = true)]
        public static extern TimeZoneID GetTimeZoneInformation(out TimeZoneInfo tzi);


        /// <summary>
        /// Turns a UTC time into the local time of the zone passed in; the native call returns
        /// false when it fails.
        /// </summary>
        [DllImport("kernel32.dll", ExactSpelling = true)]
        public static extern bool SystemTimeToTzSpecificLocalTime(ref TimeZoneInfo tzOfInterest, ref SystemTime Utc, out SystemTime timeOfInterest);


        /// <summary>
        /// The reverse of the conversion above, from a zone's local time back to UTC.
        /// </summary>
        [DllImport("kernel32.dll", ExactSpelling = true)]
        public static extern bool TzSpecificLocalTimeToSystemTime(ref TimeZoneInfo sourceTimeZone, ref SystemTime sourceTimeLocal, out SystemTime Utc);

        [DllImport("kernel32.dll", ExactSpelling = true)]
        public static extern void GetLocalTime(out SystemTime localTime);

        [DllImport("kernel32.dll", ExactSpelling = true)]
        public static extern void GetSystemTime(out SystemTime systemTime);

        /// <summary>
        /// A private constructor keeps this static-only holder from being created.
        /// </summary>
        private NativeMethods()
        {
        }
    }
}
