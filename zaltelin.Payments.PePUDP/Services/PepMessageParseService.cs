/*
 * Turns one terminal reply frame, received as raw bytes, into a PepTerminalData object. Create
 * decodes the bytes as ASCII, compares the frame's last byte with an XOR checksum, and splits the
 * text on the 0x1C separator into a header, a status field and a body. It reads the job and
 * operation numbers from the header's last four digits. The body is cut into tag-length-value
 * fields by BodySplit and passed to one handler chosen by operation type; most handlers create
 * their own sub-object and ignore tags they do not know. The additional-data operation walks the
 * raw body with the tag table instead, and any exception during parsing yields an object marked
 * only as invalid.
 */
using zaltelin.Payments.PePUDP.Enums;
using zaltelin.PoC.PePPOS.Models;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace zaltelin.Payments.PePUDP.Services
{
	public class PepMessageParseService
	{
		/// <summary>
		/// Tag table used only by AdditionalData, keyed by tag text. Every key has two or four
		/// characters, and the first constructor argument equals that character count in each
		/// entry. Each entry's lambda stores the converted value on the AdditionalData object.
		/// </summary>
		private Dictionary<string, Utils.ProcessDataHelper> dictionary = new Dictionary<string, Utils.ProcessDataHelper>();
		/// <summary>
		/// Shared by Create, which decodes and re-encodes the frame, and by AsciiToString, which
		/// decodes hex-pair bytes.
		/// </summary>
		private ASCIIEncoding encoding = new ASCIIEncoding();

		public PepMessageParseService()
		{
			initialize();
		}

		private void initialize()
		{
			// All keys here are distinct, so Add never throws. No two-character key is the start
			// of a four-character key, so AdditionalData's shortest-first lookup cannot take a
			// short tag from inside a longer one.
			dictionary.Add("DF08", new Utils.ProcessDataHelper(4, false, Utils.DataType.String, (x, y) => { x.Tid = (string)y; }));
			dictionary.Add("9A", new Utils.ProcessDataHelper(2, false, Utils.DataType.DateTime, (x, y) => { x.TransactionDate = (DateTime)y; }));
			dictionary.Add("9C", new Utils.ProcessDataHelper(2, false, Utils.DataType.IntConvert, (x, y) => { x.TransactionType = (int)y; }));
			dictionary.Add("95", new Utils.ProcessDataHelper(2, false, Utils.DataType.IntConvert, (x, y) => { x.TransactionVerificationResult = (int)y; }));
			dictionary.Add("9F37", new Utils.ProcessDataHelper(4, false, Utils.DataType.Long, (x, y) => { x.UnpredictableNumber = (long)y; }));
			dictionary.Add("9F34", new Utils.ProcessDataHelper(4, false, Utils.DataType.String, (x, y) => { x.CardholderVerificationMethod = (string)y; }));
			dictionary.Add("9F1A", new Utils.ProcessDataHelper(4, false, Utils.DataType.Int, (x, y) => { x.TerminalCountryCode = (Country)y; }));
			dictionary.Add("5F2A", new Utils.ProcessDataHelper(4, false, Utils.DataType.Int, (x, y) => { x.TransactionCurrencyCode = (Currency)y; }));
			dictionary.Add("82", new Utils.ProcessDataHelper(2, false, Utils.DataType.IntConvert, (x, y) => { x.ApplicationInterchangeProfile = (int)y; }));
			dictionary.Add("9F36", new Utils.ProcessDataHelper(4, false, Utils.DataType.IntConvert, (x, y) => { x.ApplicationTransactionCounter = (int)y; }));
			dictionary.Add("9F02", new Utils.ProcessDataHelper(4, false, Utils.DataType.Decimal, (x, y) => { x.AmountAuthorized = (decimal)y; }));
			dictionary.Add("9F03", new Utils.ProcessDataHelper(4, false, Utils.DataType.Decimal, (x, y) => { x.AmountOther = (decimal)y; }));
			dictionary.Add("9F27", new Utils.ProcessDataHelper(4, false, Utils.DataType.String, (x, y) => { x.CryptogramInformationData = (string)y; }));
			dictionary.Add("9F26", new Utils.ProcessDataHelper(4, false, Utils.DataType.String, (x, y) => { x.ApplicationCryptogram = (string)y; }));
			dictionary.Add("9F10", new Utils.ProcessDataHelper(4, false, Utils.DataType.String, (x, y) => { x.IssuerApplicationData = (string)y; }));
			dictionary.Add("9F0D", new Utils.ProcessDataHelper(4, false, Utils.DataType.String, (x, y) => { x.IssuerActionCodeDefault = (string)y; }));
			dictionary.Add("9F0E", new Utils.ProcessDataHelper(4, false, Utils.DataType.String, (x, y) => { x.IssuerActionCodeDenial = (string)y; }));
			dictionary.Add("9F0F", new Utils.ProcessDataHelper(4, false, Utils.DataType.String, (x, y) => { x.IssuerActionCodeOnline = (string)y; }));
			dictionary.Add("DFFD", new Utils.ProcessDataHelper(4, false, Utils.DataType.String, (x, y) => { x.TerminalActionCodeDefault = (string)y; }));
			dictionary.Add("DFFE", new Utils.ProcessDataHelper(4, false, Utils.DataType.String, (x, y) => { x.TerminalActionCodeDenial = (string)y; }));
			dictionary.Add("DFFF", new Utils.ProcessDataHelper(4, false, Utils.DataType.String, (x, y) => { x.TerminalActionCodeOnline = (string)y; }));
			dictionary.Add("9B", new Utils.ProcessDataHelper(2, true, Utils.DataType.String, (x, y) => { x.TransactionStatusInformation = (string)y; }));
			dictionary.Add("4F", new Utils.ProcessDataHelper(2, false, Utils.DataType.String, (x, y) => { x.ApplicationIdentifier = (string)y; }));
			dictionary.Add("50", new Utils.ProcessDataHelper(2, true, Utils.DataType.String, (x, y) => { x.ApplicationLabel = (string)y; }));
			dictionary.Add("9F5D", new Utils.ProcessDataHelper(4, false, Utils.DataType.Decimal, (x, y) => { x.AvailableOfflineSpendAmount = (decimal)y; }));
			dictionary.Add("DFFC", new Utils.ProcessDataHelper(4, false, Utils.DataType.String, (x, y) => { x.SignatureRequestFlag = (string)y; }));
			dictionary.Add("DF57", new Utils.ProcessDataHelper(4, true, Utils.DataType.String, (x, y) => { x.MaskedCardNumber = (string)y; }));
			dictionary.Add("DF58", new Utils.ProcessDataHelper(4, false, Utils.DataType.StringConvert, (x, y) => { x.BLIKRefNumber = (string)y; }));
			dictionary.Add("DF59", new Utils.ProcessDataHelper(4, false, Utils.DataType.StringConvert, (x, y) => { x.BLIKCodeType = (string)y; }));
		}

		/// <summary>
		/// Конвертация массива BitArray в Byte
		/// </summary>
		/// <param name="bits">
		/// Массив битов
		/// </param>
		/// <exception cref="ArgumentException">
		/// Размер массива не равен 8
		/// </exception>
		/// <returns>
		/// Byte
		/// </returns>
		private byte ConvertToByte(BitArray bits)
		{
			// Only a single byte's worth of bits is accepted, which matches the one-byte arrays
			// that CalculateCheckSum builds.
			if (bits.Count != 8)
			{
				throw new ArgumentException("bits");
			}
			byte[] bytes = new byte[1];
			// CopyTo packs bit 0 into the least significant bit, so a BitArray built from byte b
			// converts back to b.
			bits.CopyTo(bytes, 0);
			return bytes[0];
		}

		/// <summary>
		/// Разделяем строку на массив полей DF: тег (4 знака), длина в байтах (2 знака hex), данные
		/// </summary>
		/// <param name="data">
		/// Строка с данными для разделения
		/// </param>
		/// <returns>
		/// Массив строк
		/// </returns>
		private string[] BodySplit(string data)
		{
			var split = new List<string>();
			// Each field is a 4-character tag, 2 hex characters giving the data length in bytes,
			// then twice that many data characters. For example, "DF0803313233" gives length 3 and
			// data "313233", and the next field starts at i = 12. The loop stops at the end of the
			// text or at the first length that is not valid hex.
			for (int i = 0; i + 6 <= data.Length && int.TryParse(data.AsSpan(i + 4, 2), NumberStyles.HexNumber, null, out int length); i += 6 + 2 * length)
			{
				// A field whose declared length runs past the end is clipped to what remains
				// rather than throwing.
				split.Add(data.Substring(i, Math.Min(6 + 2 * length, data.Length - i)));
			}

			return split.ToArray();
		}

		/// <summary>
		/// Расчет контрольной суммы по закону XOR
		/// </summary>
		/// <param name="bytes">
		/// Массив байтов для расчета
		/// </param>
		/// <returns>
		/// Byte
		/// </returns>
		private byte CalculateCheckSum(byte[] bytes)
		{
			try
			{
				// The XOR skips the first byte and the last byte of the frame; the last byte is
				// the transmitted checksum that Create compares against. For example, {x, 0x31,
				// 0x32, c} gives 0x31 ^ 0x32 = 0x03.
				BitArray result = new BitArray(new byte[] { bytes[1] });
				// BitArray.Xor changes result in place and returns it, so the running value builds
				// up across the loop.
				for (int i = 2; i < bytes.Length - 1; i++)
				{
					result = result.Xor(new BitArray(new byte[] { bytes[i] }));
				}
				// A two-byte frame skips the loop and returns bytes[1] unchanged.
				return ConvertToByte(result);
			}
			catch (Exception)
			{
				// An array shorter than two bytes throws on bytes[1] and ends up here, so the
				// computed checksum becomes 0.
				return 0;
			}
		}

		private string AsciiToString(string value)
		{
			// Reads the input as hex digit pairs, each pair one ASCII byte, so "414243" becomes
			// "ABC". An odd-length input throws when the last Substring runs past the end.
			byte[] temp = new byte[value.Length / 2];
			for (int i = 0; i < value.Length; i += 2)
			{
				var s = value.Substring(i, 2);
				temp[i / 2] = Convert.ToByte(s, 16);
			}
			return encoding.GetString(temp);
		}

		private void ProgressInformation(ref PepTerminalData progressInformation, string[] bodySplit)
		{
			// A fresh object is created on each call, so values from an earlier frame never carry
			// over.
			progressInformation.ProgressInformationData = new ProgressInformation();
			foreach (var item in bodySplit)
			{
				// Each item has the BodySplit layout: 4 tag characters, 2 length characters, then
				// the data.
				var dataTag = item.Substring(0, 4);
				var len = item.Substring(4, 2);
				var data = item.Substring(4 + 2);
				switch (dataTag)
				{
					case "DF08":
						// TID is kept as the raw hex characters and is not passed through
						// AsciiToString; every handler that sees DF08 does the same.
						progressInformation.TID = data;
						break;

					case "DF7E":
						// The data is read as one hexadecimal number, so "0A" gives 10.
						progressInformation.ProgressInformationData.ExtendedErrorCode = Int32.Parse(data, NumberStyles.HexNumber);
						break;
					case "DF7F":
						progressInformation.ProgressInformationData.DiagnosticLog = Int32.Parse(data, NumberStyles.HexNumber);
						break;
				}
			}
		}

		/// <summary>
		/// Получение информации из строки с полями тегов
		/// </summary>
		/// <param name="progressInformation">
		/// Ссылка на объект результата обработки строки
		/// </param>
		/// <param name="bodySplit">
		/// Польный формат в котором получен ответ
		/// </param>
		private void TransactionCompletion(ref PepTerminalData progressInformation, string[] bodySplit)
		{
			progressInformation.TransactionCompletionData = new TransactionCompletion();
			foreach (var item in bodySplit)
			{
				var dataTag = item.Substring(0, 4);
				var len = item.Substring(4, 2);
				var data = item.Substring(4 + 2);
				switch (dataTag)
				{
					case "DF01":
						// The transaction type is read as plain decimal digits and then cast to
						// the enum.
						progressInformation.TransactionCompletionData.TransactionType = (TransactionType)Int32.Parse(data);
						break;
					case "DF02":
						// Only the last nine characters count, and a decimal point is put before
						// their last two. For example, "000000012345" keeps "000012345", becomes
						// "0000123.45" and parses as 123.45. Data shorter than nine characters
						// throws, and the whole frame is then reported as invalid.
						progressInformation.TransactionCompletionData.TransactionAmount = decimal.Parse(data.Substring(data.Length - 9).Insert(7, ".").ToString(),
							NumberStyles.AllowDecimalPoint, NumberFormatInfo.InvariantInfo);
						break;
					case "DF03":
						// Here the STAN is read as hexadecimal.
						progressInformation.TransactionCompletionData.STANNumber = Int32.Parse(data, NumberStyles.HexNumber);
						break;
					case "DF04":
						progressInformation.TransactionCompletionData.AuthorizationCode = AsciiToString(data);
						break;
					case "DF05":
						progressInformation.TransactionCompletionData.OperatorCode = Int32.Parse(data, NumberStyles.HexNumber);
						break;
					case "DF07":
						// The date must be exactly fourteen digits in the form yyyyMMddHHmmss;
						// anything else throws.
						progressInformation.TransactionCompletionData.TenasactionDate = DateTime.ParseExact(data, "yyyyMMddHHmmss", null);
						break;
					case "DF08":
						progressInformation.TID = data;
						break;
					case "DF09":
						progressInformation.TransactionCompletionData.MaskedCardNumber = AsciiToString(data);
						break;
					case "DF0C":
						progressInformation.TransactionCompletionData.AdditionalTransactionAmount = decimal.Parse(data.Substring(data.Length - 9).Insert(7, ".").ToString(), NumberStyles.AllowDecimalPoint, 
							NumberFormatInfo.InvariantInfo);
						break;
					case "DF50":
						// The data holds one hex-encoded ASCII digit: "31" gives 0x31, which is
						// the character '1', which parses to 1 before the enum cast. A data value
						// that is not a single digit character throws.
						progressInformation.TransactionCompletionData.CardAtuthorization = (CardAtuthorization)Int32.Parse(Convert.ToChar(Convert.ToInt64(data, 16)).ToString());
						break;

					case "DF51":
						progressInformation.TransactionCompletionData.CardTypeUsed = (CardTypeUsed)Int32.Parse(Convert.ToChar(Convert.ToInt64(data, 16)).ToString());
						break;

					case "DF52":
						progressInformation.TransactionCompletionData.CardholderAuthorization = (CardholderAuthorization)Int32.Parse(Convert.ToChar(Convert.ToInt64(data, 16)).ToString());
						break;

					case "DF53":
						progressInformation.TransactionCompletionData.TransactionProcessingMode = (TransactionProcessingMode)Int32.Parse(Convert.ToChar(Convert.ToInt64(data, 16)).ToString());
						break;

					case "DF55":
						progressInformation.TransactionCompletionData.CardName = AsciiToString(data);
						break;

					case "DF56":
						progressInformation.TransactionCompletionData.MID = AsciiToString(data);
						break;

					case "DF90":
						progressInformation.TransactionCompletionData.ForeignCurrencyAmount = decimal.Parse(data.Substring(data.Length - 9).Insert(7, ".").ToString(),
							NumberStyles.AllowDecimalPoint, NumberFormatInfo.InvariantInfo);
						break;

					case "DF91":
						progressInformation.TransactionCompletionData.DotPrecision = Int32.Parse(data, NumberStyles.HexNumber);
						break;

					case "DF92":
						progressInformation.TransactionCompletionData.CurrencySign = AsciiToString(data);
						break;

					case "DF93":
						// The first character gives how many decimal places the rest has.
						var index = Int32.Parse(data.Substring(0, 1));
						var sub = data.Substring(1);
						// Substring(sub.Length - sub.Length) is Substring(0), so the whole
						// remainder is kept. For example, "212345" gives index 2 and sub "12345",
						// the point goes in at position 3, and "123.45" parses as 123.45.
						progressInformation.TransactionCompletionData.CurrencExchangeRate = decimal.Parse(sub.Substring(sub.Length - sub.Length).Insert(sub.Length - index, ".").ToString(),
							NumberStyles.AllowDecimalPoint, NumberFormatInfo.InvariantInfo);
						break;

					case "DF94":
						progressInformation.TransactionCompletionData.CurencyExchangeFee = AsciiToString(data);
						break;

					case "DF95":
						// The exchange date is eight digits in the form yyyyMMdd with no time
						// part.
						progressInformation.TransactionCompletionData.CurencyExchangeDate = DateTime.ParseExact(data, "yyyyMMdd", null);
						break;

					case "DF96":
						progressInformation.TransactionCompletionData.FullAmountPartialPayment = decimal.Parse(data.Substring(data.Length - 9).Insert(7, ".").ToString(), NumberStyles.AllowDecimalPoint, 
							NumberFormatInfo.InvariantInfo);
						break;

					case "DF10":
						progressInformation.TransactionCompletionData.InstallmentTag = AsciiToString(data);
						break;

					case "DF11":
						progressInformation.TransactionCompletionData.DetailledPOSInformation = AsciiToString(data);
						break;
				}
			}
		}

		/// <summary>
		/// Получение информации из строки с полями тегов
		/// </summary>
		/// <param name="progressInformation">
		/// Ссылка на объект результата обработки строки
		/// </param>
		/// <param name="bodySplit">
		/// Польный формат в котором получен ответ
		/// </param>
		private void TransactionRaport(ref PepTerminalData progressInformation, string[] bodySplit)
		{
			// Report records reuse the TransactionCompletion type but are stored in RaportData, so
			// they stay separate from a transaction-end result.
			progressInformation.RaportData = new TransactionCompletion();
			foreach (var item in bodySplit)
			{
				var dataTag = item.Substring(0, 4);
				var len = item.Substring(4, 2);
				var data = item.Substring(4 + 2);
				switch (dataTag)
				{
					case "DF01":
						progressInformation.RaportData.TransactionType = (TransactionType)Int32.Parse(data);
						break;

					case "DF02":
						progressInformation.RaportData.TransactionAmount = decimal.Parse(data.Substring(data.Length - 9).Insert(7, ".").ToString(), NumberStyles.AllowDecimalPoint,
							NumberFormatInfo.InvariantInfo);
						break;

					case "DF03":
						// In report records the STAN is read as decimal digits, unlike the
						// hexadecimal read in TransactionCompletion.
						progressInformation.RaportData.STANNumber = Int32.Parse(data);
						break;

					case "DF04":
						progressInformation.RaportData.AuthorizationCode = AsciiToString(data);
						break;

					case "DF05":
						progressInformation.RaportData.OperatorCode = Int32.Parse(data, NumberStyles.HexNumber);
						break;

					case "DF07":
						progressInformation.RaportData.TenasactionDate = DateTime.ParseExact(data, "yyyyMMddHHmmss", null);
						break;

					case "DF08":
						progressInformation.TID = data;
						break;

					case "DF09":
						progressInformation.RaportData.MaskedCardNumber = AsciiToString(data);
						break;
					case "DF19":
						progressInformation.RaportData.TransactionGUID = AsciiToString(data);
						break;
					case "DF0C":
						progressInformation.RaportData.AdditionalTransactionAmount = decimal.Parse(data.Substring(data.Length - 9).Insert(7, ".").ToString(), NumberStyles.AllowDecimalPoint,
							NumberFormatInfo.InvariantInfo);
						break;

					case "DF50":
						progressInformation.RaportData.CardAtuthorization = (CardAtuthorization)Int32.Parse(Convert.ToChar(Convert.ToInt64(data, 16)).ToString());
						break;

					case "DF51":
						progressInformation.RaportData.CardTypeUsed = (CardTypeUsed)Int32.Parse(Convert.ToChar(Convert.ToInt64(data, 16)).ToString());
						break;

					case "DF52":
						progressInformation.RaportData.CardholderAuthorization = (CardholderAuthorization)Int32.Parse(Convert.ToChar(Convert.ToInt64(data, 16)).ToString());
						break;

					case "DF53":
						progressInformation.RaportData.TransactionProcessingMode = (TransactionProcessingMode)Int32.Parse(Convert.ToChar(Convert.ToInt64(data, 16)).ToString());
						break;

					case "DF55":
						progressInformation.RaportData.CardName = AsciiToString(data);
						break;

					case "DF56":
						progressInformation.RaportData.MID = AsciiToString(data);
						break;

					case "DF90":
						progressInformation.RaportData.ForeignCurrencyAmount = decimal.Parse(data.Substring(data.Length - 9).Insert(7, ".").ToString(), NumberStyles.AllowDecimalPoint,
							NumberFormatInfo.InvariantInfo);
						break;

					case "DF91":
						progressInformation.RaportData.DotPrecision = Int32.Parse(data, NumberStyles.HexNumber);
						break;

					case "DF92":
						progressInformation.RaportData.CurrencySign = AsciiToString(data);
						break;

					case "DF93":
						var index = Int32.Parse(data.Substring(0, 1));
						var sub = data.Substring(1);
						progressInformation.RaportData.CurrencExchangeRate = decimal.Parse(sub.Substring(sub.Length - sub.Length).Insert(sub.Length - index, ".").ToString(), NumberStyles.AllowDecimalPoint,
							NumberFormatInfo.InvariantInfo);
						break;

					case "DF94":
						progressInformation.RaportData.CurencyExchangeFee = AsciiToString(data);
						break;

					case "DF95":
						progressInformation.RaportData.CurencyExchangeDate = DateTime.ParseExact(data, "yyyyMMdd", null);
						break;

					case "DF96":
						progressInformation.RaportData.FullAmountPartialPayment = decimal.Parse(data.Substring(data.Length - 9).Insert(7, ".").ToString(), NumberStyles.AllowDecimalPoint,
							NumberFormatInfo.InvariantInfo);
						break;

					case "DF10":
						progressInformation.RaportData.InstallmentTag = AsciiToString(data);
						break;

					case "DF11":
						progressInformation.RaportData.DetailledPOSInformation = AsciiToString(data);
						break;
				}
			}
		}

		/// <summary>
		/// Получение информации из строки с полями тегов
		/// </summary>
		/// <param name="progressInformation">
		/// Ссылка на объект результата обработки строки
		/// </param>
		/// <param name="bodySplit">
		/// Польный формат в котором получен ответ
		/// </param>
		private void CashierDialogResult(ref PepTerminalData progressInformation, string[] bodySplit)
		{
			// A dialog result needs only the three DF5x tags below; any other tag, including DF08,
			// is skipped here.
			progressInformation.CashierDialogResultData = new CashierDialogResult();
			foreach (var item in bodySplit)
			{
				var dataTag = item.Substring(0, 4);
				var len = item.Substring(4, 2);
				var data = item.Substring(4 + 2);
				switch (dataTag)
				{
					case "DF5A":
						progressInformation.CashierDialogResultData.DialogType = (DialogType)Int32.Parse(data);
						break;

					case "DF5B":
						// The dialog id is kept as raw hex characters here, while CashierDialog
						// decodes the same tag with AsciiToString.
						progressInformation.CashierDialogResultData.DialogId = data;
						break;

					case "DF5D":
						progressInformation.CashierDialogResultData.CashierChoice = (CashierChoice)Int32.Parse(data);
						break;
				}
			}
		}

		/// <summary>
		/// Получение информации из строки с полями тегов
		/// </summary>
		/// <param name="progressInformation">
		/// Ссылка на объект результата обработки строки
		/// </param>
		/// <param name="bodySplit">
		/// Польный формат в котором получен ответ
		/// </param>
		private void CashierDialog(ref PepTerminalData progressInformation, string[] bodySplit)
		{
			// A fresh dialog object is created even when the body has none of the tags below.
			progressInformation.CashierDialogData = new CashierDialog();
			foreach (var item in bodySplit)
			{
				var dataTag = item.Substring(0, 4);
				var len = item.Substring(4, 2);
				var data = item.Substring(4 + 2);
				switch (dataTag)
				{
					case "DF07":
						progressInformation.CashierDialogData.TransactionData = DateTime.ParseExact(data, "yyyyMMddHHmmss", null);
						break;

					case "DF08":
						progressInformation.TID = data;
						break;

					case "DF5A":
						progressInformation.CashierDialogData.DialogType = (DialogType)Int32.Parse(data);
						break;

					case "DF5B":
						progressInformation.CashierDialogData.DialogId = AsciiToString(data);
						break;

					case "DF5C":
						// The timeout is a decimal number of seconds, so "30" gives a 30-second
						// TimeSpan.
						progressInformation.CashierDialogData.TimeOut = TimeSpan.FromSeconds(Double.Parse(data));
						break;

					case "DF02":
						progressInformation.CashierDialogData.TransactionAmount = decimal.Parse(data.Substring(data.Length - 9).Insert(7, ".").ToString(), NumberStyles.AllowDecimalPoint,
							NumberFormatInfo.InvariantInfo);
						break;

					case "DF90":
						progressInformation.CashierDialogData.ForeignCurencyAmount = decimal.Parse(data.Substring(data.Length - 9).Insert(7, ".").ToString(),
							NumberStyles.AllowDecimalPoint, NumberFormatInfo.InvariantInfo);
						break;

					case "DF91":
						progressInformation.CashierDialogData.DotPrecision = Int32.Parse(data, NumberStyles.HexNumber);
						break;

					case "DF92":
						progressInformation.CashierDialogData.CurencySign = AsciiToString(data);
						break;

					case "DF93":
						var index = Int32.Parse(data.Substring(0, 1));
						var sub = data.Substring(1);
						// The decimal point is placed the same way as for DF93 in the other
						// handlers: "31234" gives index 3, and "1.234" parses as 1.234.
						progressInformation.CashierDialogData.CurencyExchangeRate = decimal.Parse(sub.Insert(sub.Length - index, ".").ToString(),
							NumberStyles.AllowDecimalPoint, NumberFormatInfo.InvariantInfo);
						break;

					case "DF94":
						progressInformation.CashierDialogData.CurencyExchangeFee = AsciiToString(data);
						break;

					case "DF95":
						progressInformation.CashierDialogData.CurencyExchangeDate = DateTime.ParseExact(data, "yyyyMMdd", null);
						break;

					case "DF96":
						progressInformation.CashierDialogData.FullAmountPartialPayment = decimal.Parse(data.Substring(data.Length - 9).Insert(7, ".").ToString(), NumberStyles.AllowDecimalPoint,
							NumberFormatInfo.InvariantInfo);
						break;
				}
			}
		}

		private void ConnectionTest(ref PepTerminalData progressInformation, string[] bodySplit)
		{
			// With no fields, nothing is set and TID keeps its default value.
			if (bodySplit.Length > 0)
			{
				foreach (var item in bodySplit)
				{
					var dataTag = item.Substring(0, 4);
					var len = item.Substring(4, 2);
					var data = item.Substring(4 + 2);
					if (dataTag == "DF08")
					{
						progressInformation.TID = data;
					}
				}
			}
		}

		private void RaportHeader(ref PepTerminalData progressInformation, string[] bodySplit)
		{
			// DF54 holds the day-close balance as hex-encoded ASCII text, so it stays a string.
			progressInformation.RaportHeaderData = new RaportHeader();
			foreach (var item in bodySplit)
			{
				var dataTag = item.Substring(0, 4);
				var len = item.Substring(4, 2);
				var data = item.Substring(4 + 2);
				switch (dataTag)
				{
					case "DF08":
						progressInformation.TID = data;
						break;

					case "DF54":
						progressInformation.RaportHeaderData.DayCloseBalance = AsciiToString(data);
						break;
				}
			}
		}
		private void AdditionalData(ref PepTerminalData progressInformation, string rowData)
		{
			// This body is not in DF tag-length form, so it is read directly from the raw text
			// using the tag table instead of BodySplit's output.
			progressInformation.AdditionalData = new AdditionalData();
			do
			{
				// Tries tag prefixes of two, three and four characters, shortest first. The first
				// match hands the text to that helper, whose Process returns the unread remainder.
				// If none of the three prefixes is a key, parsing stops and the rest of the text
				// is dropped. Empty text matches nothing, so it also stops here.
				for (int i = 2; i <= 4; i++)
				{
					var dataTag = string.Concat(rowData.Take(i));
					Utils.ProcessDataHelper helper;
					if (dictionary.TryGetValue(dataTag, out helper))
					{
						// Process must consume at least the matched tag; the outer loop runs until
						// the returned text is empty.
						rowData = helper.Process(rowData, progressInformation.AdditionalData);
						break;
					}
					if (i == 4)
					{
						return;
					}
				}
			} while (!String.IsNullOrEmpty(rowData));


		}
		/// <summary>
		/// Entry point. A frame is split on 0x1C into at least three segments: a header whose last
		/// four characters are decimal digits, a status field that may be empty, and a body.
		/// </summary>
		public PepTerminalData Create(byte[] bytesData)
		{

			try
			{
				// The decoded string has the same length as the byte array, since ASCII maps one
				// byte to one character.
				string str = encoding.GetString(bytesData);
				// The transmitted checksum is taken as the last character of the frame, encoded
				// back to a byte.
				byte checkSum = encoding.GetBytes(str.ToCharArray(), str.Length - 1, 1)[0];
				var calculatedCheckSum = CalculateCheckSum(bytesData);
				string[] split = str.Split('\u001c');
				// The last two characters of the body segment are cut off before it is split into
				// fields.
				var bodySplit = BodySplit(split[2].Remove(split[2].Length - 2, 2));
				// The header's last four digits are read as two decimal numbers. A header ending
				// in "0351", for example, gives job 3 and operation 51.
				int jobIdentifier = Int32.Parse(split[0].Substring(split[0].Length - 4, 2));
				int operationType = Int32.Parse(split[0].Substring(split[0].Length - 2, 2));
				// An empty status field becomes -1, so a cast to TransactionPhase further down
				// receives -1.
				int transactionCompletionType = Int32.Parse(string.IsNullOrEmpty(split[1]) ? "-1" : split[1]);

				PepTerminalData progressInformation = new PepTerminalData()
				{
					JobIdentifier = (JobIdentifier)jobIdentifier,
					OperationType = (OperationType)operationType,
					CheckSum = checkSum,
					CalculatedCheckSum = calculatedCheckSum,
					IsValid = checkSum == calculatedCheckSum
				};

				// Operation types not listed here keep only the header values and leave the body
				// unparsed. TransactionEnd and PrintDocument share one parser.
				switch (progressInformation.OperationType)
				{
					case OperationType.CashierDialogue:
						CashierDialog(ref progressInformation, bodySplit);
						break;

					case OperationType.CashierDialogueResult:
						CashierDialogResult(ref progressInformation, bodySplit);
						break;

					case OperationType.ProgressInformation:
						ProgressInformation(ref progressInformation, bodySplit);
						break;

					case OperationType.ConnectionTest:
						ConnectionTest(ref progressInformation, bodySplit);
						break;
					case OperationType.ReportHeader:
						RaportHeader(ref progressInformation, bodySplit);
						break;
					case OperationType.AdditionalData:
						AdditionalData(ref progressInformation, split[2].Remove(split[2].Length - 2, 2));
						break;

					case OperationType.TransactionEnd:
					case OperationType.PrintDocument:
						TransactionCompletion(ref progressInformation, bodySplit);
						break;

					case OperationType.ReportDataRecord:
						TransactionRaport(ref progressInformation, bodySplit);
						break;
				}

				// 0x33 is 51 and 0x36 is 54, so these branches compare the decimal header digits
				// "51" and "54".
				if (operationType == 0x33)
				{
					progressInformation.TransactionCompletionType = (TransactionCompletionStatus)transactionCompletionType;
					progressInformation.TransactionPhase = TransactionPhase.TransactionEnd;
				}
				else if (operationType == 0x36)
				{
					// For this operation the status field is a count stored as LP rather than a
					// phase. It is written into the AdditionalData object, so the switch above
					// must have created it; otherwise the access throws and the catch returns an
					// invalid result.
					progressInformation.AdditionalData.LP = transactionCompletionType;
					progressInformation.TransactionCompletionType = TransactionCompletionStatus.NotFinished;
					progressInformation.TransactionPhase = TransactionPhase.WaitingForAdditionalData;
				}
				else
				{
					progressInformation.TransactionCompletionType = TransactionCompletionStatus.NotFinished;
					// The status values 11 to 19 collapse into ConnectionTry and 21 to 29 into the
					// second range's phase. The bounds 10, 20 and 30 are excluded and fall through
					// to the direct cast.
					if (transactionCompletionType > 10 && transactionCompletionType < 20)
					{
						progressInformation.TransactionPhase = TransactionPhase.ConnectionTry;
					}
					else if (transactionCompletionType > 20 && transactionCompletionType < 30)
					{
						progressInformation.TransactionPhase = TransactionPhase.NovitusCash;
					}
					else
					{
						// Any other status value, including -1 for an empty field, is cast
						// straight to TransactionPhase whether or not the enum defines that value.
						progressInformation.TransactionPhase = (TransactionPhase)transactionCompletionType;
					}
				}

				return progressInformation;
			}
			catch
			{
				// Any exception, from a missing segment, a short header or a malformed field,
				// lands here. The header values and checksums already read are discarded, and only
				// IsValid is set.
				return new PepTerminalData()
				{
					IsValid = false
				};
			}
		}
	}
}
