namespace Quasavel.CodeReader.Core.Communication
{
	/// <summary>
	/// Various utilities to parse Quasavel SmartString. Smart strings have a comfortable name-value structure.
	/// Comparable to a .ini file format.
	/// </summary>
	internal static class HamSmartStringUtils
	{
		internal static string FindParameterValue(string hamSmartString, string parameterName)
		{
			// The name must stand alone, between white space or the string's ends, so "Mode" does
			// not match "ScanMode".
			var parameterMatch = System.Text.RegularExpressions.Regex.Match(hamSmartString,
				@"(?<!\S)" + System.Text.RegularExpressions.Regex.Escape(parameterName) + @"(?!\S)");
			if (!parameterMatch.Success)
				return null;

			var iPosValueBegin = parameterMatch.Index + parameterName.Length;

			// after parameter name we have to find white space(s)
			for (; iPosValueBegin < hamSmartString.Length; iPosValueBegin++)
			{
				var c = hamSmartString[iPosValueBegin];
				if (c != ' ' && c != '\t')
					break;
			}
			// no value
			if (iPosValueBegin == hamSmartString.Length)
				return null;

			var iPosValueEnd = 0;
			// parameter value is "value" style
			if (hamSmartString[iPosValueBegin] == '"')
			{
				iPosValueBegin++;
				if (iPosValueBegin == hamSmartString.Length)
					return null;

				for (iPosValueEnd = iPosValueBegin; iPosValueEnd < hamSmartString.Length; iPosValueEnd++)
				{
					var c = hamSmartString[iPosValueEnd];
					if (c == '"')
						break;
				}
				// no end marker ("), malformed
				if (iPosValueEnd == hamSmartString.Length)
					return null;
			}
			else // parameter value is simply word
			{
				// An unquoted value ends at whitespace or at the end of the string, so 'Name abc'
				// gives "abc".
				for (iPosValueEnd = iPosValueBegin; iPosValueEnd < hamSmartString.Length; iPosValueEnd++)
				{
					var c = hamSmartString[iPosValueEnd];
					if (c == ' ' || c == '\t' || c == '\r' || c == '\n')
						break;
				}
			}

			var result = hamSmartString.Substring(iPosValueBegin, iPosValueEnd - iPosValueBegin);
			return result;
		}
	}
}
