using System;
using System.Xml;

namespace Quasavel.SiLA.Common
{
    /// <summary>
    /// Wraps a TimeSpan and converts it to and from the ISO 8601 duration text used in
    /// SiLAReturnValue.duration.
    /// </summary>
    public sealed class Duration
    {
        private TimeSpan duration;

        public TimeSpan DurationTime
        {
            get { return duration; }
        }

        /// <summary>
        /// Creates a Duration type object based on a TimeSpan object. The TimeSpan count should be given in ten-millionth seconds! (ticks)
        /// </summary>
        /// <param name="duration"></param>
        public Duration(TimeSpan duration)
        {
            this.duration = duration;
        }

        /// <summary>
        /// Creates a Duration type object based on the number of seconds.
        /// </summary>
        /// <param name="durationSeconds">The number of seconds.</param>
        /// <returns></returns>
        public static Duration FromSeconds(double durationSeconds)
        {
            return new Duration(durationSeconds);
        }

        /// <summary>
        /// Creates a Duration type object by parsing an ISO 8601 datetime string.
        /// </summary>
        /// <param name="durationISO8601">ISO 8601 conform duration string.</param>
        /// <returns></returns>
        public static Duration FromISO8601(string durationISO8601)
        {
            return new Duration(durationISO8601);
        }

        private Duration(double durationSeconds)
        {
            // TimeSpan.FromSeconds rounds to whole milliseconds, so 1.0004 seconds becomes 1.000.
            duration = TimeSpan.FromSeconds(durationSeconds);
        }

        private Duration(string duration)
        {
            // Throws FormatException for text that is not an xs:duration, such as "5 minutes".
            this.duration = XmlConvert.ToTimeSpan(duration);
        }

        public string GetISO8601Duration()
        {
            // Example: 300 seconds gives "PT5M".
            return XmlConvert.ToString(duration);
        }
    }
}
