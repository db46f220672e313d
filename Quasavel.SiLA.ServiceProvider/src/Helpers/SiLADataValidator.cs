namespace Quasavel.SiLA.ServiceProvider.Helpers
{
    using System;

    /// <summary>
    /// Helper class containing utility validator methods SiLA 2 specific parameter and messages.
    /// </summary>
    public static class SiLADataValidator
    {
        /// <summary>
        /// Validates the duration according to ISO 8601.
        /// </summary>
        /// <param name="strDuration">The string duration</param>
        /// <returns>
        /// <c>true</c> if duration is correct; otherwise, <c>false</c>.
        /// </returns>
        public static bool DurationValidate(string strDuration)
        {
            bool retValue = false;
            try
            {
                // Null or empty input returns false here before XmlConvert is called.
                if (!strDuration.SiLAParameterValidate())
                {
                    return false;
                }

                //// Duration validation of <max> parameter

                // Based on ISO 8601 duration format e.g. 'PT1M30S'
                var maxTimeSpan = System.Xml.XmlConvert.ToTimeSpan(strDuration);
                // Only strictly positive durations pass; 'PT0S' and negative values such as
                // '-PT5S' return false. For example 'PT1M30S' gives 90 seconds and passes.
                if (maxTimeSpan.TotalSeconds > 0)
                {
                    retValue = true;
                }
            }
            catch (Exception ex)
            {
                // Malformed duration strings throw in XmlConvert; the error is logged and false is
                // returned instead of passing the exception on.
                SiLAServiceProviderLogger.LogError(ex);
            }

            return retValue;
        }

        /// <summary>
        /// Validates the SiLA-Standard parameter.
        /// </summary>
        /// <param name="strToCheck">The string parameter to check.</param>
        /// <returns><c>true</c> if <paramref name="strToCheck"/> is not <c>null</c> and not empty; otherwise, <c>false</c>.</returns>
        public static bool SiLAParameterValidate(this string strToCheck)
        {
            // Whitespace-only strings count as valid, since only null and empty are rejected.
            return !string.IsNullOrEmpty(strToCheck);
        }
    }
}
