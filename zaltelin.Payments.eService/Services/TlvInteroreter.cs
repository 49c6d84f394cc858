using System;
using System.Collections.Generic;
using System.Text;

namespace zaltelin.Payments.eService.Services
{
    public class TlvInteroreter
    {
        /// <summary>
        /// Converts Hex string to an array of bytes (ASCII or Binary encoding)
        /// </summary>
        /// <param name="hex">The Hex String</param>
        public static byte[] HexToBytes(string hex)
        {
            // Two hex digits make one byte, and an odd trailing digit is dropped: "41424" gives
            // 0x41, 0x42. A null hex throws.
            var bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                // A non-hex pair throws FormatException.
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }

            return bytes;
        }
        public static string HexToAscii(string hex)
        {
            var bytes = HexToBytes(hex);
            return Encoding.ASCII.GetString(bytes);
        }
        public static string HexToCp1250(string hex)
        {
            var bytes = HexToBytes(hex);
            // Code page 1250 must be available. On .NET Core this needs CodePagesEncodingProvider
            // registered, or GetEncoding throws.
            return Encoding.GetEncoding(1250).GetString(bytes);
        }
        public static string HexToIntString(string hex)
        {
            var strInt = HexToAscii(hex);
            // Parsing normalizes the text, so ASCII "0012" becomes "12". Text that is not an int
            // is returned unchanged.
            return int.TryParse(strInt, out int intValue) ? intValue.ToString() : strInt;
        }
        public static string HexToByteString(string hex)
        {
            // The whole field must fit in one byte, so "0C" gives "12". A larger value throws
            // OverflowException.
            return Convert.ToByte(hex, 16).ToString();
        }
        public static string HexToDecimalString(string hex)
        {
            var decimalStr = HexToAscii(hex);
            // decimal.TryParse uses the current culture, so that culture decides which decimal
            // separator is accepted.
            return decimal.TryParse(decimalStr, out decimal decimalValue) ? decimalValue.ToString() : decimalStr;
        }

        public static Dictionary<string, string> ConvertTags(Dictionary<string, string> hexTags)
        {
            var strTags = new Dictionary<string, string>();

            // DF0B is read as one hexadecimal number, so "0A" gives "10". DF05 keeps its raw hex.
            var methods = new Dictionary<string, Func<string, string>>
            {
                {"DF01" , HexToAscii }, //A 2 Cashregister number, ASCII coded
                {"DF02" , HexToAscii }, //MID ASCII coded
                {"DF03" , HexToAscii }, //TID ASCII coded
                {"DF04" , HexToByteString }, //A 2 Sequence prompt number, Decimal cod
                {"DF05" , (hex) => hex.ToString() }, //Execute function selector
                {"DF0B", (hex) => Convert.ToInt32(hex,16).ToString() }, //Key pressed
                {"DF0E" ,HexToIntString }, // A 2 Batch number
                {"DF0F" ,HexToIntString }, // A 10 Transaction counter
                {"DF10" ,HexToIntString }, // Error code
                {"DF12" ,HexToIntString }, // Printing indicator
                {"DF13" ,HexToAscii }, // Authorization code
                {"DF14" ,HexToDecimalString }, // Transaction Value
                {"DF15" ,HexToCp1250 }, // Name
                {"DF16" ,HexToCp1250 }, // First address line
                {"DF17" ,HexToCp1250 }, // Second address line
                {"DF18" ,HexToAscii }, // Masked card number
                {"DF19" ,HexToAscii }, // Transaction data
                {"DF1A" ,HexToAscii }, // Transaction time
                {"DF1B" ,HexToAscii }, // Card brand name
                {"DF1C" ,HexToCp1250 }, // Transaction title
                {"DF1D" ,HexToCp1250 }, // Error message
                {"DF1E" ,HexToAscii }, // Authorization message number
                {"DF1F" ,HexToCp1250 }, // Promptdisplayed at the terminal
                {"DF20" ,HexToIntString }, // Generic amount
                {"DF21" ,HexToAscii }, // Transaction currency
                {"DF22" ,HexToAscii }, // Terminal currency
            };
            foreach (var tag in hexTags)
            {
                try
                {
                    // Unknown tags pass through as raw hex. If a converter throws, that tag keeps
                    // its raw hex, so one bad tag does not stop the others.
                    strTags[tag.Key] = methods.ContainsKey(tag.Key) ? methods[tag.Key].Invoke(tag.Value) : tag.Value;
                }
                catch
                {
                    strTags[tag.Key] = tag.Value;
                }

            }
            return strTags;
        }
    }
}
