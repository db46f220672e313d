using System;
using System.Collections.Generic;
using System.Text;

namespace Quasavel.CodeReader.Core.Communication
{
	/// <summary>
	/// Represents a string consisting of barcode masks, where the masks are separated by a semicolon and escaped using backslashes. 
	/// </summary>
	/// <remarks>
	/// The regular programming interfaces to Imaging Library due not allow to set a mask for all barcodes or all barcode types. 
	/// Doing so requires to set several groups and their respective masks. To reduce the interface requirements towards the 
	/// Barcode Recognition Library all masks can be set using this special ham-smart string.
	/// Example: "[Code128].Barcode.Mask=^.*;[Code128].Barcode.Mask=.*[0-9]{7};". The semicolons are used to separated individual 
	/// Masks. Within a mask a backslash escapes a following backslash or semicolon. 
	/// </remarks>
	public static class BarcodeMasksString
	{
		public static void Parse(
			string barcodeMasksString, out List<string> groups, out List<string> masks)
		{
			groups = new List<string>();
			masks = new List<string>();

			// Null or whitespace-only input gives two empty lists instead of an error.
			if (string.IsNullOrWhiteSpace(barcodeMasksString))
				return;

			var iPosThis = 0;
			while (true)
			{
				iPosThis = Whitespaces(barcodeMasksString, iPosThis);
				// no parameter left
				if (iPosThis >= barcodeMasksString.Length)
					break;

				// remember start of parameter
				var iPosParameterStart = iPosThis;
				// The group name runs up to the first '='. It is not unescaped, so it cannot
				// itself contain '='.
				iPosThis = barcodeMasksString.IndexOf('=', iPosThis);
				// last parameter has to start with =
				if (iPosThis == -1)
					throw new FormatException("Group name was not terminated with '=' character.");

				var sGroupName = barcodeMasksString.Substring(iPosParameterStart, iPosThis - iPosParameterStart).TrimEnd();

				iPosThis++;
				var buildupMask = new StringBuilder();
				for (; iPosThis < barcodeMasksString.Length; iPosThis++)
				{
					var cThis = barcodeMasksString[iPosThis];
					// A backslash may only escape '\' or ';'. A trailing lone backslash ends the
					// loop and is then reported as an unterminated mask.
					if (cThis == '\\')
					{
						iPosThis++;
						if (iPosThis >= barcodeMasksString.Length)
							break;
						cThis = barcodeMasksString[iPosThis];
						if (cThis != '\\' && cThis != ';')
							throw new FormatException("Escaping of any character other than '\\' or ';' is not allowed.");
					}
					else if (cThis == ';')
						break;

					buildupMask.Append(cThis);
				}

				// Every mask, including the last one, must end with ';'. For example
				// "[A].Barcode.Mask=x" without a final ';' throws.
				if (iPosThis >= barcodeMasksString.Length)
					throw new FormatException("Barcodemask was mising or not terminated with ';'.");

				var sMask = buildupMask.ToString();
				groups.Add(sGroupName);
				masks.Add(sMask);
				// Skips the ';' so the next pass starts after it.
				iPosThis++;
			}
		}

		/// <summary>
		/// Returns the index of the first character that is not a space, tab, CR or LF; it returns
		/// str.Length if there is none.
		/// </summary>
		private static int Whitespaces(string str, int iPosBegin)
		{
			var i = iPosBegin;
			for (; i < str.Length; i++)
			{
				var c = str[i];
				if (!(c == ' ' || c == '\t' || c == '\r' || c == '\n'))
					break;
			}
			return i;
		}
	}
}
