/*
 * Precompiled patterns for picking fields out of printer response text. Fields are separated by
 * tabs and begin with a two-letter code followed by a value.
 */
using System.Text.RegularExpressions;

namespace zaltelin.Fiscalization.PosnetOnline.Helpers
{
	public sealed class Consts
	{
		/// <summary>
		/// Matches ERR, a tab, a question mark and one or two digits. ErrorCommandPattern instead
		/// takes two to four digits after a tab and a question mark.
		/// </summary>
		public static Regex ErrorFramePattern = new Regex("ERR\\t\\?\\d{1,2}", RegexOptions.Compiled);

		public static Regex ErrorCommandPattern = new Regex("\\t\\?\\d{2,4}", RegexOptions.Compiled);

		public static Regex LastReceiptNumberPattern = new Regex("\\thn\\d+", RegexOptions.Compiled);

		public static Regex LastFiscalizedReceiptNumberPattern = new Regex("\\tbt\\d+", RegexOptions.Compiled);

		/// <summary>
		/// Uses literal tab characters rather than the \t escape, which matches the same thing. The
		/// value runs up to the next tab.
		/// </summary>
		public static Regex IdentificationNumber = new Regex("\tnu[^\t]*", RegexOptions.Compiled);

		public static Regex MechanismStatus = new Regex("\\tpr\\d+", RegexOptions.Compiled);

		/// <summary>
		/// Matches a letter from a to g, one to three digits, a comma and two decimals, for example
		/// "va23,00".
		/// </summary>
		public static Regex VatRatePattern = new Regex("v[a-g]\\d{1,3}\\,\\d{2}", RegexOptions.Compiled);

		public static Regex DiscountTypeGetPattern = new Regex("discounttypeget\tdt[NT]", RegexOptions.Compiled);

		public static Regex FiscalizationStatusPattern = new Regex("\\tfe[NT]", RegexOptions.Compiled);

		public static Regex MainStatusDeviceState = new Regex("\\tds\\d+", RegexOptions.Compiled);

		public static Regex MainStatusCharger = new Regex("\\tcp[NT]", RegexOptions.Compiled);

		public static Regex MainStatusCommandQueue = new Regex("\\tqe[NT]", RegexOptions.Compiled);

		public static Regex MainStatusPaperRunningOut = new Regex("\\tpe[NT]", RegexOptions.Compiled);

		public static Regex MainStatusCommunicationState = new Regex("\\ttl\\d+", RegexOptions.Compiled);
	}
}
