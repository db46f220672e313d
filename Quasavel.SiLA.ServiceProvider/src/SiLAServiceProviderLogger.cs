namespace Quasavel.SiLA.ServiceProvider
{
    using Quasavel.SiLA.Common.Utils;
    using NLog;

    /// <summary>
    /// Helper class for logging from SiLA service provider.
    /// </summary>
    /// <remarks>If neccessary the logger can be overwritten with a different NLog logger: <see cref="Logger"/> </remarks>
    public static class SiLAServiceProviderLogger
    {
        /// <summary>
        /// The default logger
        /// </summary>
        private static ILogger defaultLogger;

        /// <summary>
        /// Gets or sets the current <see cref="ILogger"/>.
        /// </summary>
        /// <value>The logger.</value>
        public static ILogger Logger
        {
            // Write-only from outside: callers can replace the logger but not read it back;
            // ResetLogger restores the NLog default.
            private get;
            set;
        }

        /// <summary>
        /// Initializes static members of the <see cref="SiLAServiceProviderLogger"/> class.
        /// </summary>
        static SiLAServiceProviderLogger()
        {
            // The default logger is fetched once, so ResetLogger always returns to the same
            // instance.
            defaultLogger = LogManager.GetCurrentClassLogger();
            ResetLogger();
        }

        /// <summary>
        /// Resets the logger to the default logger.
        /// </summary>
        /// <remarks>Only needed if some another logger was set by using <see cref="Logger"/> </remarks>
        public static void ResetLogger()
        {
            Logger = defaultLogger;
        }

        /// <summary>
        /// Writes log as level "Debug".
        /// </summary>
        /// <param name="logMessage">The log message to write</param>
        public static void LogDebug(object logMessage)
        {
            // Every log call goes through the current Logger; setting Logger to null makes all of
            // these calls throw.
            Logger.Debug(logMessage);
        }

        /// <summary>
        /// Writes log as level "Info".
        /// </summary>
        /// <param name="logMessage">The log message to write</param>
        public static void LogInfo(object logMessage)
        {
            Logger.Info(logMessage);
        }

        /// <summary>
        /// Writes log as level "Warn".
        /// </summary>
        /// <param name="logMessage">The log message to write</param>
        public static void LogWarn(object logMessage)
        {
            Logger.Warn(logMessage);
        }

        /// <summary>
        /// Writes log as level "Error".
        /// </summary>
        /// <param name="logMessage">The log message to write</param>
        public static void LogError(object logMessage)
        {
            Logger.Error(logMessage);
        }
    }
}
