using System.Collections.Generic;

namespace Quasavel.CodeReader.Core
{
	/// <summary>
	/// Stores a set of parameters to customize the barcode reading process
	/// </summary>
	public class BarcodeReadingParameter
	{
		/// <summary>
		/// Defines groups of barcode parameter sets as
		/// defined in the ImageLibConfig.db. The next three properties shall only contain
		/// control sequences. The Barcode reader shall prepare and send them after
		/// SetBarcodeGroups has send ActiveGroups and CodeMasks.
		/// </summary>
		/// <remarks>
		/// This shall set the value of the "Activated" control sequence.
		/// E.g. to completely ignore the group in the barcode recognition process
		/// or "highlight" this group to reduce false readings in other barcode parameter sets.
		/// </remarks>
		public ICollection<string> ActiveGroups { get; set; }
		/// <summary>
		/// Masks that barcodes must conform to in order not to be 
		/// rejected during decoding.
		/// There are 2 defined values for CodeMasks:
		/// ".*" (any code length) and "^.*" (any code content).
		/// </summary>
		/// <remarks>
		/// A backslash is the escape character in code masks.
		/// </remarks>
		public List<string> CodeMasks { get; set; }
		/// <summary>
		/// Barcode parameters, see the "Imaging Library User's Guide" for a full list of commands.
		/// </summary>
		public ICollection<string> Parameter { get; set; }

		/// <summary>
		/// Initializes a new instance of the BarcodeReadingParameter class.
		/// </summary>
		public BarcodeReadingParameter()
		{
			// Start with empty lists, not null, so AddGroup and AddCodeMask can append without a
			// null check.
			ActiveGroups = new List<string>();
			CodeMasks = new List<string>();
			Parameter = new List<string>();
		}

		/// <summary>
		/// Adds one control line in the form "[groupName].Activated=yes" or "=no"; calling it twice
		/// for the same group adds two lines.
		/// </summary>
		public void AddGroup(string groupName, bool isActive)
		{
			ActiveGroups.Add($"[{groupName}].Activated={(isActive ? "yes" : "no")}");
		}

		/// <summary>
		/// When calling this add one or several codemasks from an edit field. Masks get constructed with the group name and
		/// are added to the list of masks.
		/// </summary>
		/// <param name="groupName"></param>
		/// <param name="codeMask"></param>
		public void AddCodeMask(string groupName, string codeMask)
		{
			if (!string.IsNullOrEmpty(codeMask))
			{
				// Every non-empty line of a multi-line edit field becomes its own mask; a CR/LF
				// pair does not produce an empty mask. Null or empty input adds nothing.
				var lines = codeMask.Split(new[] {'\r', '\n'}, System.StringSplitOptions.RemoveEmptyEntries);
				foreach (var line in lines)
				{
					// The mask text is used as entered, so a line "^.*" for group "Code128"
					// becomes "[Code128].Barcode.Mask=^.*".
					CodeMasks.Add($"[{groupName}].Barcode.Mask={line}");
				}
			}
		}
	}
}
