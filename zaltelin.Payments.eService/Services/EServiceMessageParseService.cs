/*
 * Turns one reply line from the payment terminal into an EServiceTerminalData object. Create
 * strips the STX/ETX framing, splits the text on FS (0x1C) separators, reads the command code and
 * completion status from the first two fields, then picks a helper by command to fill the status,
 * general information, transaction or daily report part. For transaction replies, the text after
 * the last comma is also decoded as BER-TLV tags and passed to TransactionData. The helpers read
 * fixed positions and let parse and index errors escape, and Create turns any such exception into
 * a GenericError result with IsValid false. No state is kept between calls.
 */
using zaltelin.Payments.eService.Enums;
using zaltelin.Payments.eService.Models;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace zaltelin.Payments.eService.Services
{
    /// <summary>
    /// Serwis wyodrębnia dane z lini odczytanej z terminala
    /// </summary>
    public class EServiceMessageParseService
    {
        /// <summary>
        /// Uzupełnia dane odczytane z terminala o informacje dotyczące statusu
        /// </summary>
        /// <param name="terminalData">Wskaźnik na dane do uzupełnienia</param>
        /// <param name="data">Dane do uzupełnienia</param>
        private void ReadStatusData(ref EServiceTerminalData terminalData, string[] data)
        {
            // Reads positions 0 to 4 of the comma-split last FS field, so data needs at least five
            // entries; fewer throws IndexOutOfRangeException, which Create turns into an error
            // result.
            terminalData.AdditionaTransactionData = new TerminalStatus();

            // An empty field becomes -1; a non-numeric field throws FormatException.
            var characterMaxNumber = string.IsNullOrEmpty(data[0]) ? -1 : int.Parse(data[0]);
            terminalData.AdditionaTransactionData.CharactersMinimalNumber = characterMaxNumber;

            var characterMinNumber = string.IsNullOrEmpty(data[1]) ? -1 : int.Parse(data[1]);
            terminalData.AdditionaTransactionData.CharactersMaximalNumber = characterMinNumber;

            // char.Parse accepts exactly one character, so a longer field throws. The enum cast
            // uses the character code, not its digit value: the default '1' becomes 49.
            var allowedCharacter = string.IsNullOrEmpty(data[2]) ? '1' : char.Parse(data[2]);
            terminalData.AdditionaTransactionData.AllowedCharacters = (AllowedCharacters)allowedCharacter;

            // Unlike the previous field, this one is parsed as a number before the cast, so "2"
            // becomes 2.
            var allowedSpecialCharacter = string.IsNullOrEmpty(data[3]) ? -1 : int.Parse(data[3]);
            terminalData.AdditionaTransactionData.AllowedSpecialCharacters = (AllowedSpecialCharacters)allowedSpecialCharacter;

            // The prompt text is stored as received and may be empty.
            terminalData.AdditionaTransactionData.PropmtText = data[4];
        }

        /// <summary>
        /// Uzupełnia dane odczytane z terminala o ogólne informacje dotyczące terminala
        /// </summary>
        /// <param name="terminalData">Wskaźnik na dane do uzupełnienia</param>
        /// <param name="data">Dane do uzupełnienia</param>
        private void GeneralInformationData(ref EServiceTerminalData terminalData, string[] data)
        {
            // Copies five positional fields without conversion, so none of them can fail parsing;
            // only a short array throws.
            terminalData.GeneralInformation = new TerminalGeneralInformation();
            terminalData.GeneralInformation.Name = data[0];
            terminalData.GeneralInformation.FirstAddressLine = data[1];
            terminalData.GeneralInformation.SecondAddressLine = data[2];
            terminalData.GeneralInformation.Mid = data[3];
            terminalData.GeneralInformation.TerminalId = data[4];
        }

        /// <summary>
        /// Uzupełnia dane odczytane z terminala o dane z raportu z dnia
        /// </summary>
        /// <param name="terminalData">Wskaźnik na dane do uzupełnienia</param>
        /// <param name="data">Dane do uzupełnienia</param>
        private void DailyReportSummary(ref EServiceTerminalData terminalData, string data)
        {
            // Replaces any DailyReport that Create already assigned for this command.
            terminalData.DailyReportData = new DailyReport();

            // Alias usage to shorten code readability
            var dailyReportData = terminalData.DailyReportData;

            // Both '|' and ',' act as separators. The method reads 31 fields: a summary text at
            // index 0, then ten groups of text, quantity and value, where group k starts at index
            // 3k+1.
            var reportTransactionData = data.Split(new char[]
            {
                '|',
                ','
            });

            dailyReportData.SummaryText = reportTransactionData[0];
            dailyReportData.SalesText = reportTransactionData[1];
            // Each empty quantity or value becomes 0. Example: quantity "7" and value "12345" give
            // 7 and 123.45.
            dailyReportData.SalesQuantity = !string.IsNullOrEmpty(reportTransactionData[2]) ? int.Parse(reportTransactionData[2]) : 0;
            dailyReportData.SalesValue = !string.IsNullOrEmpty(reportTransactionData[3])
                ? decimal.Parse(reportTransactionData[3]) / 100 : 0.0m; //Dane są w groszach, dlatego należy podzielić przez 100

            //Sale voids

            dailyReportData.SalesVoidsText = reportTransactionData[4];
            dailyReportData.SalesVoidsQuantity = !string.IsNullOrEmpty(reportTransactionData[5]) ? int.Parse(reportTransactionData[5]) : 0;
            dailyReportData.SalesVoidsValue = !string.IsNullOrEmpty(reportTransactionData[6])
                ? decimal.Parse(reportTransactionData[6]) / 100 : 0.0m; //Dane są w groszach, dlatego należy podzielić przez 100

            //Refunds

            dailyReportData.RefundsText = reportTransactionData[7];
            // Refunds read indices 7 to 9, following the 3k+1 pattern with k = 2.
            dailyReportData.RefundsQuantity = !string.IsNullOrEmpty(reportTransactionData[8]) ? int.Parse(reportTransactionData[8]) : 0;
            dailyReportData.RefundsValue = !string.IsNullOrEmpty(reportTransactionData[9])
                ? decimal.Parse(reportTransactionData[9]) / 100 : 0.0m; //Dane są w groszach, dlatego należy podzielić przez 100

            //Refunds voids
            dailyReportData.RefundsVoidsText = reportTransactionData[10];
            dailyReportData.RefundsVoidsQuantity = !string.IsNullOrEmpty(reportTransactionData[11]) ? int.Parse(reportTransactionData[11]) : 0;
            dailyReportData.RefundsVoidsValue = !string.IsNullOrEmpty(reportTransactionData[12])
                ? decimal.Parse(reportTransactionData[12]) / 100 : 0.0m; //Dane są w groszach, dlatego należy podzielić przez 100

            //Completions
            dailyReportData.CompletionsText = reportTransactionData[13];
            dailyReportData.CompletionsQuantity = !string.IsNullOrEmpty(reportTransactionData[14]) ? int.Parse(reportTransactionData[14]) : 0;
            dailyReportData.CompletionsValue = !string.IsNullOrEmpty(reportTransactionData[15])
                ? decimal.Parse(reportTransactionData[15]) / 100 : 0.0m; //Dane są w groszach, dlatego należy podzielić przez 100

            //Completions voids
            dailyReportData.CompletionsVoidsText = reportTransactionData[16];
            dailyReportData.CompletionsVoidsQuantity = !string.IsNullOrEmpty(reportTransactionData[17]) ? int.Parse(reportTransactionData[17]) : 0;
            dailyReportData.CompletionsVoidsValue = !string.IsNullOrEmpty(reportTransactionData[18])
                ? decimal.Parse(reportTransactionData[18]) / 100 : 0.0m; //Dane są w groszach, dlatego należy podzielić przez 100

            //Total
            dailyReportData.TotalText = reportTransactionData[19];
            // The totals are taken from the terminal's fields, not summed from the groups above.
            dailyReportData.TotalQuantity = !string.IsNullOrEmpty(reportTransactionData[20]) ? int.Parse(reportTransactionData[20]) : 0;
            dailyReportData.TotalValue = !string.IsNullOrEmpty(reportTransactionData[21])
                ? decimal.Parse(reportTransactionData[21]) / 100 : 0.0m; //Dane są w groszach, dlatego należy podzielić przez 100

            //Preauth
            dailyReportData.PreAuthText = reportTransactionData[22];
            dailyReportData.PreAuthQuantity = !string.IsNullOrEmpty(reportTransactionData[23]) ? int.Parse(reportTransactionData[23]) : 0;
            dailyReportData.PreAuthValue = !string.IsNullOrEmpty(reportTransactionData[24])
                ? decimal.Parse(reportTransactionData[24]) / 100 : 0.0m; //Dane są w groszach, dlatego należy podzielić przez 100

            //Inc.Preauth
            dailyReportData.IncPreAuthText = reportTransactionData[25];
            dailyReportData.IncPreAuthQuantity = !string.IsNullOrEmpty(reportTransactionData[26]) ? int.Parse(reportTransactionData[26]) : 0;
            dailyReportData.IncPreAuthValue = !string.IsNullOrEmpty(reportTransactionData[27])
                ? decimal.Parse(reportTransactionData[27]) / 100 : 0.0m; //Dane są w groszach, dlatego należy podzielić przez 100

            //Preauth void
            dailyReportData.PreAuthVoidText = reportTransactionData[28];
            // Index 30 is the last one read, so the report text must split into at least 31
            // fields.
            dailyReportData.PreAuthVoidQuantity = !string.IsNullOrEmpty(reportTransactionData[29]) ? int.Parse(reportTransactionData[29]) : 0;
            dailyReportData.PreAuthVoidValue = !string.IsNullOrEmpty(reportTransactionData[30])
                ? decimal.Parse(reportTransactionData[30]) / 100 : 0.0m; //Dane są w groszach, dlatego należy podzielić przez 100
        }

        /// <summary>
        /// Uzupełnia dane odczytane z terminala o dane dotyczące transakcji
        /// </summary>
        /// <param name="terminalData">Dane do uzupełnienia</param>
        /// <param name="additionalData">Dodatkowe dane programowe odczytane z terminala</param>
        /// <param name="tags">Lista tagów EMV</param>
        private void TransactionData(ref EServiceTerminalData terminalData, string[] additionalData, Dictionary<string, string> tags)
        {
            // Reads positions 0 to 15 and 20 to 32 of additionalData, so the array needs at least
            // 33 entries. Positions 16 to 19 are not read.
            terminalData.TransactionData = new TransactionData();
            terminalData.TransactionData.Details = new TransactionDataDetails();

            // Alias usage to shorten code readability
            var transactionData = terminalData.TransactionData.Details;

            transactionData.AuthorizationCode = additionalData[0];
            transactionData.ErrorMessage = additionalData[1];
            transactionData.Mid = additionalData[2];
            transactionData.MaskedCardNumber = additionalData[3];

            // DateTime.Parse uses the current culture. An empty field falls back to the local date
            // and time of parsing.
            var transactionDate = !string.IsNullOrEmpty(additionalData[4])
                ? DateTime.Parse(additionalData[4])
                : DateTime.Now;
            transactionData.TransactionDate = transactionDate;

            // A value such as "14:05:30" becomes 14 h 5 min 30 s; an empty field takes the current
            // local time of day.
            var transactionTime = !string.IsNullOrEmpty(additionalData[5])
                ? TimeSpan.Parse(additionalData[5])
                : DateTime.Now.TimeOfDay;
            transactionData.TransactionTime = transactionTime;

            transactionData.CardBrandName = additionalData[6];

            // An empty field gives '?', so the enum receives character code 63.
            var cardReaderTypeAsChar = !string.IsNullOrEmpty(additionalData[7])
                ? char.Parse(additionalData[7])
                : '?';
            transactionData.CardReaderType = (CardReaderType)cardReaderTypeAsChar;
            transactionData.TerminalId = additionalData[8];
            transactionData.AuthorizationMessageNumber = additionalData[9];
            var authorizationTypeAsChar = !string.IsNullOrEmpty(additionalData[10])
                ? char.Parse(additionalData[10])
                : '?';
            transactionData.AuthorizationType = (AuthorizationType)authorizationTypeAsChar;

            // This amount is parsed as given, without the division by 100 used in the daily
            // report.
            var valuePLN = !string.IsNullOrEmpty(additionalData[11])
                ? decimal.Parse(additionalData[11])
                : decimal.Zero;
            transactionData.ValuePLN = valuePLN;

            // An empty field defaults to '1', which is code 49 after the enum cast.
            var authorizationMethod = !string.IsNullOrEmpty(additionalData[12])
                ? char.Parse(additionalData[12])
                : '1';
            transactionData.AuthorizationMethod = (AuthorizationMethod)authorizationMethod;

            // The counter is parsed as hexadecimal: "001A" becomes 26.
            var emvCardTransactionCounter = !string.IsNullOrEmpty(additionalData[13])
                ? int.Parse(additionalData[13], NumberStyles.HexNumber)
                : 0;
            transactionData.EmvCardTransactionCounter = emvCardTransactionCounter;
            transactionData.EmvTransactionCryptogram = additionalData[14];
            transactionData.EmvApplicationId = additionalData[15];
            transactionData.TVR = additionalData[20];
            transactionData.TSI = additionalData[21];
            transactionData.TransactionTitle = additionalData[22];

            var printingIndicator = !string.IsNullOrEmpty(additionalData[23])
                ? int.Parse(additionalData[23])
                : 0;
            transactionData.PrintingIndicator = printingIndicator;

            transactionData.TransactionCurrency = additionalData[24];
            transactionData.TerminalCurrency = additionalData[25];
            var value = !string.IsNullOrEmpty(additionalData[26])
                       ? decimal.Parse(additionalData[26])
                       : decimal.Zero;
            transactionData.Value = value;

            var currencyRate = !string.IsNullOrEmpty(additionalData[27])
                    ? decimal.Parse(additionalData[27])
                    : decimal.Zero;
            transactionData.CurrencyRate = currencyRate;

            transactionData.DccText = additionalData[28];
            transactionData.AdditionalDccText = additionalData[29];

            var cashbackCash = !string.IsNullOrEmpty(additionalData[30])
                             ? decimal.Parse(additionalData[30])
                             : decimal.Zero;
            transactionData.CashbackCashValue = cashbackCash;

            var cardOfflineBalane = !string.IsNullOrEmpty(additionalData[31])
                 ? decimal.Parse(additionalData[31])
                 : decimal.Zero;
            transactionData.CardOfflineBalance = cardOfflineBalane;

            // An empty precision becomes 0.
            var ccyPrecision = !string.IsNullOrEmpty(additionalData[32])
                             ? int.Parse(additionalData[32])
                             : 0;
            transactionData.DccCurrencyPrecision = ccyPrecision;

            // Looks up keys in the dictionary returned by TlvInteroreter.ConvertTags. A missing
            // tag leaves the property null.
            transactionData.BlikReferenceCode = tags.ContainsKey("DF01") ? tags["DF01"] : null;
            transactionData.BlikEnteredCode = tags.ContainsKey("DF02") ? tags["DF02"] : null;
            // Takes the first four characters of DF05 as two 2-digit numbers in constructor order:
            // "2612" gives 26 and 12. A value shorter than four characters throws, and Create
            // reports an error.
            transactionData.CardExpiryDate = tags.ContainsKey("DF05") ?
                new YearMonth
                           (
                                int.Parse(tags["DF05"].Substring(0, 2)),
                                int.Parse(tags["DF05"].Substring(2, 2))
                           ) :
                           (YearMonth?)null;
        }

        /// <summary>
        /// Metoda post-procesuje dane odczytane z terminala
        /// </summary>
        /// <param name="data">Dane do obrobienia</param>
        /// <returns>Sczytane dane</returns>
        private static string ClearData(string data)
        {
            // Null or empty input yields an empty string. In Create that makes int.Parse fail,
            // which produces the GenericError result.
            if (String.IsNullOrEmpty(data))
            {
                return String.Empty;
            }

            //Usuwamy znak:
            //0x02 - "Start Of Text"
            data = data.TrimStart(
            new char[]{
            '\u0002'
            });

            //Wyrzucamy wszystko co jest po znaku:
            //0x03 - "End Of Text" + znaki kontrolne jeżeli istnieją
            var ETXPosition = data.IndexOf('\u0003');
            // Keeps only the text before the first ETX. Example: STX "01" FS "00" ETX plus one
            // trailing byte becomes "01" FS "00".
            if (ETXPosition != -1)
            {
                data = data.Substring(0, ETXPosition);
            }

            return data;
        }


        /// <summary>
        /// Konwertuje dane zapisane w hex do postaci ACSII
        /// </summary>
        /// <param name="hex">Dane do konwersji</param>
        /// <returns>Skonwertowany string</returns>
        static string HexToAscii(string hex)
        {
            // Each pair of hex digits becomes one character: "4142" gives "AB". An odd-length
            // input makes the last Substring throw.
            var result = "";
            for (var i = 0; i < hex.Length; i += 2)
            {
                var x = int.Parse(hex.Substring(i, 2), NumberStyles.HexNumber);
                result += ((char)x).ToString();
            }
            return result;
        }

        /// <summary>
        /// Decodes BER-TLV from the text after the last comma of the whole message. It returns an
        /// empty dictionary if there is no comma or the comma is the final character.
        /// </summary>
        static Dictionary<string, string> ParseAllTLVTags(string input)
        {
            var result = new Dictionary<string, string>();

            var commaPosition = input.LastIndexOf(',');
            if (commaPosition == -1 || commaPosition == input.Length - 1)
                return result;

            // Trim wszelkie białe znaki
            var tlvData = input.Substring(commaPosition + 1).Trim();

            var i = 0;

            // Each pass reads a tag, a one-byte length and a value, all as hex text. The loop
            // stops quietly when the remaining text is too short for the next part, and keeps the
            // tags read so far.
            while (i < tlvData.Length)
            {
                if (i + 2 > tlvData.Length)
                    break;
                var tag = tlvData.Substring(i, 2);
                i += 2;

                // If the low five bits of the first tag byte are all set, a second byte follows.
                // Example: "9F" & 0x1F is 0x1F, so "9F0206000000001000" gives tag "9F02".
                if ((Convert.ToByte(tag, 16) & 0x1F) == 0x1F)
                {
                    // więcej niż 1 bajt taga
                    if (i + 2 > tlvData.Length)
                        break;
                    tag += tlvData.Substring(i, 2);
                    i += 2;
                }

                if (i + 2 > tlvData.Length)
                    break;
                var lenHex = tlvData.Substring(i, 2);
                i += 2;
                // The length counts bytes, so it is doubled to count hex characters: "06" means 12
                // characters. Only a single length byte is read.
                var len = Convert.ToInt32(lenHex, 16) * 2;

                if (i + len > tlvData.Length)
                    break;
                var value = tlvData.Substring(i, len);
                i += len;

                // A repeated tag overwrites the earlier value instead of throwing.
                result[tag] = value;
            }

            return result;
        }


        /// <summary>
        /// Metoda tworzy obiekt z odczytanych z terminala danych
        /// </summary>
        /// <param name="data">Dane do podziału</param>
        /// <returns>Obiekt z odczytanymi z terminala danymi</returns>
        public EServiceTerminalData Create(string data)
        {
            // Any exception below, such as a FormatException or IndexOutOfRangeException, is
            // turned into the GenericError result at the end.
            try
            {
                if (data == null)
                {
                    // Null input returns the error result directly, without throwing.
                    return new EServiceTerminalData { TransactionCompletionStatus = CompletionStatus.GenericError, IsValid = false };
                }

                // Framing is removed before splitting. Otherwise STX would stay in front of the
                // command code and int.Parse would fail.
                data = ClearData(data);
                var splitData = data.Split('\u001C');
                // Takes the last FS field, split by commas. For a reply with only one field this
                // is the command field itself.
                var dataGroup1 = splitData[splitData.Length - 1].Split(new char[] {
                    ','});

                /*
                 * Id FS - rozdział stałych danych
                 */
                var command = int.Parse(splitData[0]);
                // Both codes are cast to enums without a range check, so unknown numbers still
                // give IsValid true.
                var transactionStatus = int.Parse(splitData[1]);

                var eServiceData = new EServiceTerminalData
                {
                    Command = (JobIdentifier)command,
                    TransactionCompletionStatus = (CompletionStatus)transactionStatus,
                    IsValid = true,
                };

                // Commands not listed here return only Command, TransactionCompletionStatus and
                // IsValid.
                switch (eServiceData.Command)
                {
                    case JobIdentifier.StatusRead:
                        if (dataGroup1 != null)
                        {
                            // Length > 1 means the last FS field contains at least one comma.
                            if (dataGroup1.Length > 1)
                            {
                                ReadStatusData(ref eServiceData, dataGroup1);
                            }
                        }
                        if (splitData.Length > 2)
                        {
                            // The status field is hexadecimal: "1A" becomes 26.
                            eServiceData.TransactionStatus = (TransactionStatus) int.Parse(splitData[2], NumberStyles.HexNumber);
                        }
                        if (splitData.Length > 3)
                        {
                            // An empty prompt number becomes 0.
                            eServiceData.SequencePromptNumber = !string.IsNullOrEmpty(splitData[3]) ? int.Parse(splitData[3]) : 0;
                        }
                        break;

                    case JobIdentifier.GeneralInformationRead:
                        if (dataGroup1 != null)
                        {
                            if (dataGroup1.Length > 1)
                            {
                                GeneralInformationData(ref eServiceData, dataGroup1);
                            }
                        }
                        break;

                    case JobIdentifier.TransactionEnd:
                    case JobIdentifier.LastTransactionDataRead:
                    case JobIdentifier.TransactionAnalysisDetails:
                        if (dataGroup1 != null)
                        {
                            if (dataGroup1.Length > 1)
                            {
                                // Passes the whole cleared message, not dataGroup1, because
                                // ParseAllTLVTags finds the last comma itself.
                                var tags = ParseAllTLVTags(data);
                                var convertedTags = TlvInteroreter.ConvertTags(tags);
                                TransactionData(ref eServiceData, dataGroup1, convertedTags);

                                int transactionType;
                                // A non-numeric type field maps to enum value 0. A missing field
                                // still throws, through the index.
                                eServiceData.TransactionData.TransactionType = (TransactionType)(int.TryParse(splitData[2], out transactionType) ? transactionType : 0);

                                int transactionResult;
                                eServiceData.TransactionData.TransactionResult = (TransactionResult)(int.TryParse(splitData[3], out transactionResult) ? transactionResult : 0);

                                // Reads splitData[3], the same field that feeds TransactionResult
                                // above.
                                eServiceData.TransactionData.TransactionNumber = splitData[3];
                            }
                        }
                        break;

                    case JobIdentifier.TransactionReport:
                    case JobIdentifier.TransactionAnalysis:
                        eServiceData.DailyReportData = new DailyReport();
                        if (dataGroup1 != null)
                        {
                            if (dataGroup1.Length > 1)
                            {
                                // The first two comma-separated items are taken as the first and
                                // last transaction numbers.
                                eServiceData.DailyReportData.NumberOfFirstTransaction = dataGroup1[0];
                                eServiceData.DailyReportData.NumberOfLastTransaction = dataGroup1[1];
                            }
                        }
                        break;

                    case JobIdentifier.SummaryReport:
                    case JobIdentifier.TransactionAnalysisSummary:
                        eServiceData.DailyReportData = new DailyReport();


                        // The report text must be the third FS field. If it is missing or empty,
                        // DailyReportData stays the blank object created above.
                        if (splitData != null && splitData.Length >= 3 && !string.IsNullOrEmpty(splitData[2]))
                        {
                            DailyReportSummary(ref eServiceData, splitData[2]);
                        }
                        break;
                }

                return eServiceData;
            }
            catch (Exception)
            {
                return new EServiceTerminalData { TransactionCompletionStatus = CompletionStatus.GenericError, IsValid = false };
            }
        }
    }
}
