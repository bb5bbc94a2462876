using System;
namespace Microsoft.MetadirectoryServices.ERP
{
    /// <summary>
    /// Eight shorts in the order of the Win32 SYSTEMTIME structure, which the native calls fill
    /// directly.
    /// </summary>
    public struct SystemTime
    {
        public short Year;
        public short Month;
        public short DayOfWeek;
        public short Day;
        public short Hour;
        public short Minute;
        public short Second;
        public short Millisecond;

        /// <summary>
        /// Converts object to <see cref="DateTime"/>
        /// </summary>
        public DateTime ToDateTime()
        {
            return ToDateTime(this);
        }


        /// <summary>
        /// Retrieves the UTC value of the system clock.
        /// </summary>
        public static SystemTime UtcNow
        {
            get
            {
                SystemTime time;
                NativeMethods.GetSystemTime(out time);
                return time;
            }
        }

        /// <summary>
        /// Retrieves the local value of the system clock.
        /// </summary>
        public static SystemTime Now
        {
            get
            {
                SystemTime time;
                NativeMethods.GetLocalTime(out time);
                return time;
            }
        }

        /// <summary>
        /// Converts <see cref="SystemTime"/> to <see cref="DateTime"/>
        /// </summary>
        /// <param name="time">Converts object to this object</param>
        public static DateTime ToDateTime(SystemTime time)
        {
            // Throws ArgumentOutOfRangeException for an all-zero or otherwise invalid value. The
            // result is unspecified kind, so local or UTC meaning depends on the source.
            return new DateTime(time.Year, time.Month, time.Day,
                                time.Hour, time.Minute, time.Second,time.Millisecond);
        }

        /// <summary>
        /// Converts a <see cref="DateTime"/> to <see cref="SystemTime"/>
        /// </summary>
        /// <param name="time">Converted object</param>
        public static SystemTime FromDateTime(DateTime time)
        {
            SystemTime systemTime = new SystemTime();
            systemTime.Day = (short)time.Day;
            systemTime.DayOfWeek = (short )time.DayOfWeek;
            systemTime.Hour = (short )time.Hour;
            systemTime.Millisecond = (short )time.Millisecond;
            systemTime.Minute = (short)time.Minute;
            systemTime.Month = (short )time.Month;
            systemTime.Second = (short )time.Second;
            // Years fit in a short, since DateTime allows only 1 to 9999.
            systemTime.Year = (short )time.Year;
            return systemTime;
        }


        #region Object Overloads
        public override bool Equals(object obj)
        {
            if (obj is SystemTime)
                return Equals((SystemTime)obj);
            else
                return false;
        }

        public bool Equals(SystemTime time)
        {
            // Milliseconds are ignored, so times differing only below one second are equal.
            if (this.Day == time.Day && this.Year == time.Year &&
                this.Month == time.Month && this.DayOfWeek == time.DayOfWeek &&
                this.Hour == time.Hour && this.Minute == time.Minute &&
                this.Second == time.Second)
                return true;
            else
                return false;
        }

        public static bool operator ==(SystemTime time1, SystemTime time2)
        {
            return time1.Equals(time2);

        }


        public static bool operator !=(SystemTime time1, SystemTime time2)
        {
            return !time1.Equals(time2);
        }


        /// <summary>
        /// Hashes the fields compared in Equals, so times equal but for milliseconds hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return ((((Year * 13 + Month) * 32 + Day) * 24 + Hour) * 60 + Minute) * 60 + Second;
        }
        #endregion
    }
}
