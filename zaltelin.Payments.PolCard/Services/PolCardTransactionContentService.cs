using System;
using System.Globalization;
using System.Linq;
using System.Text;
using zaltelin.Payments.PolCard.Models;

namespace zaltelin.Payments.PolCard.Services
{
    /// <summary>
    /// Serwis odpowiedzialny za budowanie treści wiadomości protokołu PolCard.
    /// </summary>
    public class PolCardTransactionContentService : IPolCardTransactionContentService
    {
        private readonly PolCardEcrInfo ecrInfo;
        /// <summary>
        /// Built once on the first Hello and then reused. Null means not built yet, and empty means
        /// there is no ECR info.
        /// </summary>
        private string tlvBlock;

        /// <summary>
        /// Without ECR info, Hello frames carry an empty TLV block with length 0000.
        /// </summary>
        public PolCardTransactionContentService() : this(null)
        {
        }

        public PolCardTransactionContentService(PolCardEcrInfo ecrInfo)
        {
            this.ecrInfo = ecrInfo;
        }


        

        /// <summary>
        /// Tworzy zapytanie o otwarcie lub ponowne nawiązanie sesji (Extended Hello).
        /// </summary>
        public string InitSession()
        {
            return BuildHello("1");
        }

        /// <summary>
        /// Tworzy zapytanie testowe bez inicjalizacji nowej sesji.
        /// </summary>
        public string GetTestConnection()
        {
            return BuildHello("2");
        }

        private void BuildTlvBlock()
        {
            if (ecrInfo == null)
            {
                tlvBlock = string.Empty;
                return;
            }

            var tags = new StringBuilder();
            // The ';' keeps 1C10 from being blank, so a null name or manufacturer passes. Blank
            // version fields make AppendTag throw.
            AppendTag(tags, "1C10", ecrInfo.ApplicationName + ";" + ecrInfo.ManufacturerName);
            AppendTag(tags, "1C11", ecrInfo.ApplicationVersion);
            // Invariant culture keeps '/' and ':' literal whatever the current culture is.
            AppendTag(tags, "1C12", ecrInfo.ModificationDate.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture));
            AppendTag(tags, "1C19", ecrInfo.ProtocolVersion);

            tlvBlock = tags.ToString();
        }

        private string BuildHello(string responseType)
        {
            // If BuildTlvBlock throws, tlvBlock stays null and the next Hello rebuilds it.
            if (tlvBlock == null)
            {
                BuildTlvBlock();
            }

            // Length counts bytes, not hex chars, as four hex digits. For example, 40 hex chars
            // give 0014.
            var length = (tlvBlock.Length / 2).ToString("X4", CultureInfo.InvariantCulture);
            return "|2841111|0|||||" + responseType + "|" + length + "|" + tlvBlock + "|";
        }

        private static void AppendTag(StringBuilder tags, string tag, string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                throw new ArgumentException("Missing value for PolCard tag " + tag + ".", "value");
            }
            // Allowing only 0x20-0x7E makes the ASCII encoding below one byte per character and
            // lossless.
            if (value.Any(character => character < ' ' || character > '~'))
            {
                throw new ArgumentException("PolCard tag " + tag + " must contain printable ASCII characters.", "value");
            }

            var valueBytes = Encoding.ASCII.GetBytes(value);
            // The limit matches the four-hex-digit length field, FFFF.
            if (valueBytes.Length > 65535)
            {
                throw new ArgumentException("PolCard tag " + tag + " is too long.", "value");
            }

            tags.Append(tag)
                .Append(valueBytes.Length.ToString("X4", CultureInfo.InvariantCulture));
            foreach (var valueByte in valueBytes)
            {
                tags.Append(valueByte.ToString("X2", CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Tworzy zapytanie o rozpoczęcie nowej transakcji płatniczej.
        /// </summary>
        public string GetPaymentRequest(string polCardType, decimal value, string transactionGuid, string operatorCode, string externalTransactionId = null)
        {
            // Wartość w formacie 9(12) - np. 000000001234 dla 12.34 PLN
            var valueDigits = ((long)(value * 100)).ToString().PadLeft(12, '0');

            // The cast above truncates fractions of a grosz, for example 12.345 becomes
            // 000000001234.
            var sb = new StringBuilder();
            sb.Append("|"); // ID0
            sb.Append("2811111"); // ID1
            sb.Append("|").Append(polCardType); // ID2 - Typ transakcji
            sb.Append("|000"); // ID3
            sb.Append("|").Append(valueDigits); // ID4 - Kwota

            // Pola opcjonalne ID5-ID40 zgodnie ze specyfikacją (SOFTPOS EXTENDED COMMUNICATION IN PSD1P v2.27)
            for (int i = 5; i <= 40; i++)
            {
                // Each iteration opens field i, so the frame ends with the separator before an
                // empty ID40.
                sb.Append("|");
                switch (i)
                {
                    // Null values become empty fields so the field positions stay fixed.
                    case 19:
                        sb.Append(operatorCode ?? "");
                        break;
                    case 23:
                        sb.Append(transactionGuid ?? "");
                        break;
                    case 25:
                        sb.Append(externalTransactionId ?? "");
                        break;
                    default:
                        // Puste wartości dla nieużywanych pól optionalnych
                        break;
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Tworzy zapytanie o natychmiastowe przerwanie bieżącej transakcji (ANNULOWANIE).
        /// </summary>
        public string GetAbortTransactionRequest()
        {
            var sb = new StringBuilder();
            sb.Append("|"); // ID0
            sb.Append("2821000"); // ID1

            sb.Append("|99");  // ID2 - Anulowanie
            sb.Append("|001"); // ID3
            sb.Append("|0");   // ID4
            sb.Append("|");    // ID5

            return sb.ToString();
        }

        /// <summary>
        /// Pobiera dane ostatniej zakończonej transakcji (Status).
        /// </summary>
        public string GetLastPaymentStatusRequest()
        {
            return "|2811211|";
        }

        /// <summary>
        /// Tworzy zapytanie o rozliczenie dnia.
        /// </summary>
        public string GetCloseDayRequest()
        {
            return "|2881111|";
        }


        /// <summary>
        /// Przygotowuje wiadomość do wysłania (dodaje prefiks AML - 2 bajty długości).
        /// </summary>
        public byte[] PrepareMessage(string data)
        {
            // ASCII encoding turns any non-ASCII character into '?'.
            var dataBytes = Encoding.ASCII.GetBytes(data);
            // The prefix holds at most 65535. Longer data wraps in this cast.
            var length = (ushort)dataBytes.Length;

            var lengthPrefix = new byte[2];
            // Big-endian, high byte first. For example, 300 bytes gives 0x01 0x2C.
            lengthPrefix[0] = (byte)((length >> 8) & 0xFF);
            lengthPrefix[1] = (byte)(length & 0xFF);

            var messageBytes = new byte[2 + dataBytes.Length];
            Buffer.BlockCopy(lengthPrefix, 0, messageBytes, 0, 2);
            Buffer.BlockCopy(dataBytes, 0, messageBytes, 2, dataBytes.Length);

            return messageBytes;
        }
    }
}
