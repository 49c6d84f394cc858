/*
 * Turns pipe-delimited terminal messages into SDK status values and transaction data.
 * MapDisplayMessage sends a display message's text through TranslateMessage for a readable label
 * and through MapMessageToStatus for a progress status. MapToTerminalData reads the result code
 * and hands the TLV field to ParseTlvBlock, which fills named properties and the Tags dictionary.
 * Text may arrive as hex digits of code page 1250 bytes, and HexToString turns it back into
 * characters using the provider registered in the static constructor.
 */
using zaltelin.Payments.Abstractions.Enums;
using zaltelin.Payments.Abstractions.Models;
using zaltelin.Payments.PolCard.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace zaltelin.Payments.PolCard.Mappers
{
    public class PolCardMapper : IPolCardMapper
    {
        /// <summary>
        /// Keys are upper-case ASCII because they are matched as substrings of the decoded,
        /// upper-cased text. TranslateMessage returns the value of the first key it meets while
        /// enumerating.
        /// </summary>
        private static readonly Dictionary<string, string> TranslationDictionary = new Dictionary<string, string>
        {
            { "CZY UZYC PLATNOSCI MOBILNEJ", "Płatność mobilna?" },
            { "LACZENIE Z POLCARD", "Łączenie z bankiem..." },
            { "PROSZE CZEKAC", "Proszę czekać..." },
            { "KLIENT WYBIERA WALUTE", "Klient wybiera walutę..." },
            { "WPROWADZANIE PIN", "Klient wpisuje PIN..." },
            { "SPRAWDZ PODPIS", "Czy podpis poprawny?" },
            { "WYDRUKOWAC POTWIERDZENIE DLA POSIADACZA", "Wydrukować kopię klienta?" },
            { "ZGODA", "Autoryzacja zaakceptowana" },
            { "ODMOWA", "Transakcja odrzucona" },
            { "ODBIERZ KARTE", "Proszę wyjąć kartę" },
            { "ZBLIZ LUB WOZ KARTE", "Zbliż lub włóż kartę" },
            { "WLOZ KARTE", "Włóż kartę" }
        };

        /// <summary>
        /// On .NET Core, Encoding.GetEncoding(1250) is unavailable without this provider.
        /// Registering it before any member runs lets DecodeProtocolText and ParseTlvBlock request
        /// it.
        /// </summary>
        static PolCardMapper()
        {
            // Konieczne dla obsługi polskich znaków z terminali (CP1250/CP852)
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        /// <summary>
        /// Null or blank input gives an empty string, and text matching no key comes back decoded
        /// and upper-cased. For example, "prosze czekac chwile" contains "PROSZE CZEKAC" and maps
        /// to that key's label.
        /// </summary>
        public string TranslateMessage(string originalText)
        {
            var decoded = DecodeProtocolText(originalText).ToUpperInvariant();
            if (string.IsNullOrEmpty(decoded)) return "";

            foreach (var kvp in TranslationDictionary)
            {
                if (decoded.Contains(kvp.Key)) return kvp.Value;
            }
            return decoded;
        }

        /// <summary>
        /// Checks run in a fixed order and the first match wins: two message IDs, then the keyboard
        /// option, then text keywords. For example, "ZGODA KARTA" yields
        /// Information_ProcessingAfterDone because the ZGODA test comes before the KARTA test.
        /// </summary>
        public TransactionIntermediateStatus MapMessageToStatus(string messageId, string text, string keyboardOption = "0")
        {
            // Specjalna obsługa komunikatów ponownego połączenia (gdy informuje o kontynuacji transakcji)
            if (messageId == "2810000") // TRANSACTION_FINISHED
                return TransactionIntermediateStatus.ResumeCommunication;

            // Sygnał wydłużenia operacji (EXTENSION WAIT lub MANUAL CARD SELECT INPUT)
            if (messageId == "2830110") // EXTENSION_WAIT
                return TransactionIntermediateStatus.ManualCard_SelectInput;

            var decoded = DecodeProtocolText(text).ToUpperInvariant();

            // 0. Jeśli wyświetlacz terminala ma aktywne klawisze (Keyboard Option 1-8)
            // To znaczy, że klient musi wybrać opcje na klawiaturze (1-8) - np. Wybór aplikacji na karcie, waluta
            if (!string.IsNullOrWhiteSpace(keyboardOption) && keyboardOption != "0")
            {
                if (decoded.Contains("KARTA") || decoded.Contains("PLATNOSCI MOBILNEJ") || 
                    decoded.Contains("ZBLIZ") || decoded.Contains("WLOZ"))
                {
                    return TransactionIntermediateStatus.ManualCard_Start;
                }
                else
                {
                    return TransactionIntermediateStatus.ManualCard_WaitForCustomerInput;
                }
            }

            // 1. Statusy ZEWNĘTRZNE
            if (decoded.Contains("ZGODA") || decoded.Contains("DRUKOWANIE") || decoded.Contains("POTWIERDZENIE"))
                return TransactionIntermediateStatus.Information_ProcessingAfterDone;

            if (decoded.Contains("KARTA") || decoded.Contains("ZBLIZ") || decoded.Contains("WLOZ"))
                return TransactionIntermediateStatus.ManualCard_Start;

            if (decoded.Contains("PODPIS"))
                return TransactionIntermediateStatus.ManualCard_SignatureVerify;

            if (decoded.Contains("PIN"))
                return TransactionIntermediateStatus.ManualCard_PINCheck;

            if (decoded.Contains("WALUTE"))
                return TransactionIntermediateStatus.ManualCard_WaitForCustomerInput;
            
            if (decoded.Contains("PROSZE CZEKAC") || decoded.Contains("LACZENIE") || decoded.Contains("AUTORYZACJA"))
                return TransactionIntermediateStatus.ManualCard_WaitCardData;

            if (decoded.Contains("USUN") || decoded.Contains("WYJMIJ") || decoded.Contains("ODBIERZ"))
                return TransactionIntermediateStatus.ManualCard_Finished;

            if (decoded.Contains("DRUKOWANIE") || decoded.Contains("POTWIERDZENIE"))
                return TransactionIntermediateStatus.Information_ProcessingAfterDone;

            // Różnorakie sporadyczne komunikaty statusu postępu w protokole PolCard
            if (decoded.Contains("ODMOWA"))
                return TransactionIntermediateStatus.ManualCard_WaitCardData;
            if (decoded.Contains("NAWIAZYWANIE POLACZENIA"))
                return TransactionIntermediateStatus.ManualCard_WaitCardData;

            // 15 - Information_Progress jako bezpieczny fallback, zamiast przerywać czytanie terminala (jak w PC-EFT)
            return TransactionIntermediateStatus.Information_Progress;
        }

        /// <summary>
        /// Index 0 is whatever precedes the first separator. For example, "|2820010|x|PROSZE
        /// CZEKAC|y|1|" gives ID 2820010, text PROSZE CZEKAC and option 1, which maps to
        /// ManualCard_WaitForCustomerInput. A null message yields Information_Progress. RawResponse
        /// receives the translated text, while the status is computed from the untranslated text.
        /// </summary>
        public TransactionIntermediateStatusMessage MapDisplayMessage(string rawResponse)
        {
            var parts = rawResponse?.Split('|') ?? Array.Empty<string>();
            string messageId = parts.Length > 1 ? parts[1] : string.Empty;
            string text = parts.Length > 3 ? parts[3] : string.Empty;
            string keyboardOption = parts.Length > 5 ? parts[5] : "0";

            string translated = TranslateMessage(text);

            return new TransactionIntermediateStatusMessage
            {
                Status = MapMessageToStatus(messageId, text, keyboardOption),
                RawData = new PolCardTerminalData
                {
                    RawResponse = translated
                }
            };
        }

        /// <summary>
        /// Null or blank input gives an empty object with IsSuccess false. Only the exact code
        /// "0000" in field 4 counts as success, and field 6 is parsed only when field 4 exists.
        /// </summary>
        public PolCardTerminalData MapToTerminalData(string rawResponse)
        {
            if (string.IsNullOrWhiteSpace(rawResponse)) return new PolCardTerminalData();

            var parts = rawResponse.Split('|');
            var data = new PolCardTerminalData { RawResponse = rawResponse };

            if (parts.Length > 4)
            {
                data.ResultCode = parts[4];
                data.IsSuccess = data.ResultCode == "0000";

                // Bloki TLV (Type-Length-Value)
                if (parts.Length > 6)
                {
                    ParseTlvBlock(parts[6], data);
                }
            }

            return data;
        }

        /// <summary>
        /// Parsuje blok TLV (Type-Length-Value) z wiadomości protokołu PolCard.
        /// </summary>
        public void ParseTlvBlock(string tlvHex, PolCardTerminalData data)
        {
            // The tag's first byte selects the header shape. A byte from 0x1A to 0x3F means a
            // two-byte tag, a two-byte length and CP1250 text. A byte with its low five bits set
            // means a two-byte tag and a one-byte length. Anything else means a one-byte tag and a
            // one-byte length. For example, "9F0206000000001234" gives tag 9F02, length 6 and
            // Amount "12.34".
            if (string.IsNullOrEmpty(tlvHex)) return;
            Encoding encoding = Encoding.GetEncoding(1250);
            try
            {
                int pos = 0;
                while (pos < tlvHex.Length)
                {
                    byte firstByte = byte.Parse(tlvHex.Substring(pos, 2), System.Globalization.NumberStyles.HexNumber);
                    string tag;
                    int len;
                    bool isStringField = false;

                    if (firstByte >= 0x1A && firstByte <= 0x3F)
                    {
                        tag = tlvHex.Substring(pos, 4);
                        len = int.Parse(tlvHex.Substring(pos + 4, 4), System.Globalization.NumberStyles.HexNumber);
                        pos += 8;
                        isStringField = true;
                    }
                    else
                    {
                        if ((firstByte & 0x1F) == 0x1F)
                        {
                            tag = tlvHex.Substring(pos, 4);
                            len = int.Parse(tlvHex.Substring(pos + 4, 2), System.Globalization.NumberStyles.HexNumber);
                            pos += 6;
                        }
                        else
                        {
                            tag = tlvHex.Substring(pos, 2);
                            len = int.Parse(tlvHex.Substring(pos + 2, 2), System.Globalization.NumberStyles.HexNumber);
                            pos += 4;
                        }
                        isStringField = false;
                    }

                    int valueHexLen = len * 2;
                    // A length running past the end of the input stops parsing, and the entries
                    // read before it stay in data.
                    if (pos + valueHexLen > tlvHex.Length) break;

                    string valueHex = tlvHex.Substring(pos, valueHexLen);
                    string textValue = "";

                    // Tags 8A and 9C are decoded as ASCII, and other non-text tags keep their hex
                    // digits. The 9A and 9F02 cases read valueHex directly.
                    if (isStringField)
                    {
                        // Dekodowanie HEX -> String (CP1250 dla polskich znaków)
                        textValue = HexToString(valueHex, encoding);
                    }
                    else
                    {
                        // Dekodowanie HEX -> ASCII dla tagów 8A i 9C
                        if (tag == "8A" || tag == "9C")
                        {
                            textValue = HexToString(valueHex, System.Text.Encoding.ASCII);
                        }
                        else
                        {
                            textValue = valueHex;
                        }
                    }
                    // Every parsed tag lands in Tags, including tags the switch ignores. A
                    // repeated tag overwrites the earlier value.
                    data.Tags[tag] = textValue;

                    // Mapowanie konkretnych tagów
                    switch (tag)
                    {
                        case "1A1C": data.MerchantName = textValue; break;
                        case "1A1D": data.MerchantAddress = textValue; break;
                        case "1A1F": data.MID = textValue; break;
                        case "1A20": data.TID = textValue; break;
                        case "1A04": data.CardName = textValue; break;
                        case "1A05": data.MaskedPan = textValue; break;
                        case "1A0D": data.ExpiryDate = textValue; break;
                        case "1A08": data.AuthCode = textValue; break;
                        case "1B01": data.TransactionId = textValue; break;         // ID transakcji nadany przez terminal
                        case "1C06": data.EcrTransactionId = textValue; break;       // GUID transakcji POS z aplikacji przekazanej w zapytaniu
                        case "1C22": data.ExternalTransactionId = textValue; break; // ID transakji przekazano w zapytaniu
                        case "9A":
                            // The hex digits are read as decimal yyMMdd digits, and an invalid
                            // date leaves TransactionDate unset.
                            if (DateTime.TryParseExact(valueHex, "yyMMdd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var d))
                            {
                                data.TransactionDate = d.Date;
                            }
                            break;
                        case "9F02":
                            if (decimal.TryParse(valueHex, out var amount))
                                data.Amount = (amount / 100m).ToString("F2", CultureInfo.InvariantCulture);
                            break;
                    }

                    // Any exception in the loop, such as an odd-length input or non-hex digits, is
                    // caught below and ends parsing quietly. Values already set are kept.
                    pos += valueHexLen;
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// A trailing odd digit is ignored, and a non-hex pair makes the method return the input
        /// unchanged. The result is trimmed.
        /// </summary>
        private string HexToString(string hex, Encoding encoding)
        {
            try
            {
                byte[] bytes = new byte[hex.Length / 2];
                for (int i = 0; i < bytes.Length; i++)
                {
                    bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
                }
                return encoding.GetString(bytes).Trim();
            }
            catch
            {
                return hex;
            }
        }

        /// <summary>
        /// Text is treated as hex only when, after trimming, it has even length and every character
        /// is a hex digit. So all-digit text such as "1234" is decoded as bytes too.
        /// </summary>
        private string DecodeProtocolText(string text)
        {
            Encoding encoding = Encoding.GetEncoding(1250);
            if (string.IsNullOrWhiteSpace(text)) return string.Empty;

            string str = text.Trim();
            if (str.Length % 2 != 0) return str;

            foreach (char c in str)
            {
                bool isHex = (c >= '0' && c <= '9') || (c >= 'A' && c <= 'F') || (c >= 'a' && c <= 'f');
                if (!isHex) return str;
            }

            return HexToString(str, encoding);
        }
    }
}
