/*
 * Static lookup tables translate barcode types between the BarcodeType enum, localized view names
 * from the Strings resources, older stored names containing spaces, and the easy code type
 * strings. The public methods are read-only lookups over these tables, and the IsBarcodeUnsecure
 * overloads only test whether a key is present.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Quasavel.CodeReader.Core.Properties;

namespace Quasavel.CodeReader.Core
{
	public static class BarcodeTypes
	{
		/// <summary>
		/// Only the older spellings that differ from their easy code names are listed, so
		/// MapToEasyCode(string) can pass every other name through unchanged.
		/// </summary>
		private static readonly Dictionary<string, string> MapOldViewNameToEasyCodeType = new Dictionary<string, string>
		{
			{ "RSS / RSS-14", "RSS/RSS14" },
			{ "EAN 8", "EAN8" },
			{ "EAN 13", "EAN13" },
			{ "2/5 Industrial /Interleaved", "25Industrial/25Interleaved" }
		};

		/// <summary>
		/// Each enum value needs an entry here, because MapToEasyCode(BarcodeType) returns null for
		/// any value that is missing.
		/// </summary>
		private static readonly Dictionary<BarcodeType, string> MapToEasyCodeType = new Dictionary<BarcodeType, string>
		{
			{ BarcodeType.Code39, "Code39" },
			{ BarcodeType.Code93, "Code93" },
			{ BarcodeType.Code128, "Code128" },
			{ BarcodeType.RssRss14, "RSS/RSS14" },
			{ BarcodeType.Ean13, "EAN13" },
			{ BarcodeType.UpcA, "UPC-A" },
			{ BarcodeType.UpcE, "UPC-E" },
			{ BarcodeType.Industrial25Interleaved25, "25Industrial/25Interleaved" },
			{ BarcodeType.PharmaCode, "PharmaCode" },
			{ BarcodeType.Codabar, "Codabar" },
			{ BarcodeType.Msi, "MSI" }
		};

		private static Dictionary<string, BarcodeType> MapOldNameToBarcode = new Dictionary<string, BarcodeType>
		{
			{ "Code39", BarcodeType.Code39 },
			{ "Code93", BarcodeType.Code93 },
			{ "Code128", BarcodeType.Code128 },
			{ "RSS / RSS-14", BarcodeType.RssRss14 },
			{ "EAN 13", BarcodeType.Ean13 },
			{ "UPC-A", BarcodeType.UpcA },
			{ "UPC-E", BarcodeType.UpcE },
			{ "2/5 Industrial /Interleaved", BarcodeType.Industrial25Interleaved25 },
			{ "PharmaCode", BarcodeType.PharmaCode },
			{ "Codabar", BarcodeType.Codabar },
			{ "MSI", BarcodeType.Msi }
		};

		/// <summary>
		/// The keys are resource strings, so each localized name must be distinct: a duplicate
		/// makes Add throw while the static fields are initialized.
		/// </summary>
		private static readonly Dictionary<string, BarcodeType> MapViewNameToBarcode = new Dictionary<string, BarcodeType>
		{
			{ Strings.Barcode_Code39, BarcodeType.Code39 },
			{ Strings.Barcode_Code93, BarcodeType.Code93 },
			{ Strings.Barcode_Code128, BarcodeType.Code128 },
			{ Strings.Barcode_RssRss14, BarcodeType.RssRss14 },
			{ Strings.Barcode_Ean13, BarcodeType.Ean13 },
			{ Strings.Barcode_UpcA, BarcodeType.UpcA },
			{ Strings.Barcode_UpcE, BarcodeType.UpcE },
			{ Strings.Barcode_Industrial25Interleave25, BarcodeType.Industrial25Interleaved25 },
			{ Strings.Barcode_PharmaCode, BarcodeType.PharmaCode },
			{ Strings.Barcode_Codabar, BarcodeType.Codabar },
			{ Strings.Barcode_Msi, BarcodeType.Msi }
		};

		/// <summary>
		/// Only the keys matter, since lookups use ContainsKey and the stored 0 values are never
		/// read. Code93 and Code128 are absent, so they count as not unsecure.
		/// </summary>
		private static readonly Dictionary<string, int> UnsecureBarcodes = new Dictionary<string, int>
		{
			{ "Code39", 0 },
			{ "RSS / RSS-14", 0 },
			{ "EAN 8", 0 },
			{ "EAN 13", 0 },
			{ "UPC-A", 0 },
			{ "UPC-E", 0 },
			{ "2/5 Industrial /Interleaved", 0 },
			{ "PharmaCode", 0 },
			{ "Codabar", 0 },
			{ "MSI", 0 },
		};

		/// <summary>
		/// These are the enum counterparts of the older names above. The EAN 8 entry has no
		/// counterpart here because the enum table lists no EAN 8 value.
		/// </summary>
		private static readonly Dictionary<BarcodeType, int> UnsecureBarcodeTypes = new Dictionary<BarcodeType, int>
		{
			{ BarcodeType.Code39, 0 },
			{ BarcodeType.RssRss14, 0 },
			{ BarcodeType.Ean13, 0 },
			{ BarcodeType.UpcA, 0 },
			{ BarcodeType.UpcE, 0 },
			{ BarcodeType.Industrial25Interleaved25, 0 },
			{ BarcodeType.PharmaCode, 0 },
			{ BarcodeType.Codabar, 0 },
			{ BarcodeType.Msi, 0 },
		};

		public static List<string> GetBarcodeViewNames()
		{
			// A new list is returned, so callers can change it without touching the map.
			var result = MapViewNameToBarcode.Keys.ToList();
			return result;
		}

		public static string GetBarcodeViewName(BarcodeType barcodeType)
		{
			switch (barcodeType)
			{
				case BarcodeType.Code39: return Strings.Barcode_Code39;
				case BarcodeType.Code93: return Strings.Barcode_Code93;
				case BarcodeType.Code128: return Strings.Barcode_Code128;
				case BarcodeType.RssRss14: return Strings.Barcode_RssRss14;
				case BarcodeType.Ean13: return Strings.Barcode_Ean13;
				case BarcodeType.UpcA: return Strings.Barcode_UpcA;
				case BarcodeType.UpcE: return Strings.Barcode_UpcE;
				case BarcodeType.Industrial25Interleaved25: return Strings.Barcode_Industrial25Interleave25;
				case BarcodeType.PharmaCode: return Strings.Barcode_PharmaCode;
				case BarcodeType.Codabar: return Strings.Barcode_Codabar;
				case BarcodeType.Msi: return Strings.Barcode_Msi;
				// For an enum value with no case, Trace.Assert reports the failure and the enum's
				// ToString() is returned instead. For example, (BarcodeType)99 yields "99".
				default:
					Trace.Assert(false, $"Unknown enum BarcodeType '{barcodeType}'");
					return barcodeType.ToString();
			}
		}

		/// <summary>
		/// Maps a barcode type name to a easycode name.
		/// In the current implementation the parameter is a BarcodeType.ToString()
		/// string. The result is the easy code name as a string.
		/// </summary>
		/// <param name="barcodeTypeName">Name eg. from BarcodeType.ToString()</param>
		/// <returns>Easy code type string</returns>
		/// <remarks>
		/// Only used rarely. When changing the implementation prior stored on
		/// disk barcode names have to be considered. (BarcodeParameterView etc.
		/// </remarks>
		public static string MapToEasyCode(string barcodeTypeName)
		{
			// "EAN 13" becomes "EAN13", while "Code39" is not a key and comes back as "Code39". A
			// null name makes TryGetValue throw ArgumentNullException.
			if (!MapOldViewNameToEasyCodeType.TryGetValue(barcodeTypeName, out var result))
			{
				return barcodeTypeName;
			}

			return result;
		}

		/// <summary>
		/// Mapping of the barcode type to the easy code name
		/// </summary>
		/// <param name="barcodeTypeName">Specifies the barcode type</param>
		/// <returns>Easy code type string or null when unknown enum value was given</returns>
		public static string MapToEasyCode(BarcodeType barcodeTypeName)
		{
			// A cast integer that no entry covers gives null rather than an exception.
			if (!MapToEasyCodeType.TryGetValue(barcodeTypeName, out var result))
			{
				return null;
			}

			return result;
		}

		public static bool IsBarcodeUnsecure(string barcodeViewName)
		{
			// The match is exact and case-sensitive against the literal older names such as "EAN
			// 13", not against the localized view names.
			return UnsecureBarcodes.ContainsKey(barcodeViewName);
		}

		public static bool IsBarcodeUnsecure(BarcodeType barcode)
		{
			return UnsecureBarcodeTypes.ContainsKey(barcode);
		}
	}
}
