using System;
using Quasavel.SiLA.Common;

namespace Quasavel.SiLA.ServiceProvider
{
    /// <summary>
    /// The duration a callback's command reports in its synchronous answer.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class DefaultDurationAttribute : Attribute
    {
        public Duration Duration { get; private set; }

        public DefaultDurationAttribute(double durationSeconds)
        {
            Duration = Duration.FromSeconds(durationSeconds);
        }
    }
}
