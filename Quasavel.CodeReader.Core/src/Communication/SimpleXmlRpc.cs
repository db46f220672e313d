/*
 * Reads the listener's port and text encoding from the application's appSettings and falls back to
 * built-in defaults. Each GetSettings overload looks up one key and returns the default when the
 * key is absent. The int overload also falls back, after logging an error, when the value does not
 * parse as an integer.
 */
using System.Configuration;
using System.Text;
using NLog;

namespace Quasavel.CodeReader.Core.Communication
{
    public class SimpleXmlRpc
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        public static readonly int DefaultPort = 12345;
        public static readonly string DefaultEncoding = "ISO-8859-1";

        public static Encoding GetSimpleXmlRpcEncodingFromConfiguration()
        {
            // The name goes to Encoding.GetEncoding as read, so an unknown encoding name in the
            // configuration throws here instead of falling back to the default.
            string simpleXmlRpcEncoding = GetSettings(DefaultEncoding, "SimpleXmlRpcListener.Encoding");

            Encoding encoding = Encoding.GetEncoding(simpleXmlRpcEncoding);

            return encoding;
        }

        public static int GetSimpleXmlRpcPortFromSettings()
        {
            return GetSettings(DefaultPort, "SimpleXmlRpcListener.Port");
        }

        private static string GetSettings(string defaultValue, string appSettingsKey)
        {
            var readValue = ConfigurationManager.AppSettings[appSettingsKey];

            // Only an absent key falls back; a key that is present but empty is returned as the
            // empty string.
            if (readValue == null)
            {
                return defaultValue;
            }

            return readValue;
        }

        private static int GetSettings(int defaultValue, string appSettingsKey)
        {
            var readValue = ConfigurationManager.AppSettings[appSettingsKey];

            if (readValue == null)
            {
                return defaultValue;
            }

            int value;

            // For example, a configured value of "12a" fails to parse, is logged, and the port
            // becomes 12345.
            if (!int.TryParse(readValue, out value))
            {
                Log.Error("Failed to interpret AppSettings value: '{0}' from key:'{1}'", readValue, appSettingsKey);
                return defaultValue;
            }

            return value;
        }
    }
}
