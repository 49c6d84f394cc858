using zaltelin.PoC.PePPOS.Models;
using System;
using System.Globalization;
using System.Text;

namespace zaltelin.Payments.PePUDP.Utils
{
    /// <summary>
    /// Parses one tag-length-value record from the front of a string and passes the converted value
    /// to SetValue. The constructor arguments fix the record's shape and how its value is
    /// converted.
    /// </summary>
    public class ProcessDataHelper
    {
        /// <summary>
        /// data are in ASCII HEX values (0..9, A..F)
        /// </summary>
        public bool IsBinary { get; }
        /// <summary>
        /// Type of data to processing
        /// </summary>
        public DataType DataType { get; }
        /// <summary>
        /// Char length to tag of data to processing (eg. Sell - T01, T07 and T16 - set 3)
        /// </summary>
        public int TagLength { get; }

        /// <summary>
        /// Method set value after processing
        /// </summary>
        public Action<AdditionalData, object> SetValue { get; }

        /// <summary>
        /// Configuring data processing
        /// </summary>
        /// <param name="tagLength">Char length to tag of data to processing (eg. Sell - T01, T07 and T16 - set 3)</param>
        /// <param name="isBinary">data are in ASCII HEX values (0..9, A..F)</param>
        /// <param name="dataType">Type of data to processing</param>
        /// <param name="setValue">Method to process received data (Action deleget</param>
        public ProcessDataHelper(int tagLength, bool isBinary, DataType dataType, Action<AdditionalData, object> setValue)
        {
            this.TagLength = tagLength;
            this.IsBinary = isBinary;
            this.DataType = dataType;
            this.SetValue = setValue;
        }

        /// <summary>
        /// Process data
        /// </summary>
        /// <param name="rawData">Data for processing</param>
        /// <param name="processedData">Structure with processed data</param>
        /// <returns>Rest of rawData after processing</returns>
        public string Process(string rawData, AdditionalData processedData)
        {
            // A record is TagLength tag characters, then two hex digits giving the data length in
            // bytes, then twice that many characters. With TagLength 3 and a length field of "05",
            // 3 + 2 + 10 = 15 characters are consumed. Shorter input throws from Substring.
            var tag = rawData.Substring(0, TagLength);
            var length = int.Parse(rawData.Substring(TagLength, 2), System.Globalization.NumberStyles.HexNumber);
            var data = rawData.Substring(TagLength + 2, length * 2);
            // When IsBinary is set, the hex pairs are turned into text before the DataType
            // conversion below runs.
            if (this.IsBinary)
                data = AsciiStringToString(data);

            object processed;
            switch (DataType)
            {
                case DataType.String:
                    processed = data;
                    break;
                case DataType.StringConvert:
                    processed = AsciiStringToString(data);
                    break;
                case DataType.Long:
                    processed = long.Parse(data, NumberStyles.HexNumber);
                    break;
                case DataType.Int:
                    processed = int.Parse(data);
                    break;
                case DataType.IntConvert:
                    processed = int.Parse(data, NumberStyles.HexNumber);
                    break;
                case DataType.DateTime:
                    var dataTime = data.ToString();
                    // The year has two digits. A null provider means the current culture is used.
                    processed = System.DateTime.ParseExact(dataTime, "yyMMdd", null);
                    break;
                case DataType.Decimal:
                    // The last two digits are the fractional part, so "1250" becomes 12.50. Data
                    // shorter than two characters makes Insert throw.
                    var dataPrice = data.Insert(data.Length - 2, ".");
                    processed = decimal.Parse(dataPrice.ToString(), NumberStyles.AllowDecimalPoint, NumberFormatInfo.InvariantInfo);
                    break;
                default:
                    throw new NotImplementedException();
            }

            SetValue.Invoke(processedData, processed);

            // Returns the unconsumed remainder so the next record can be processed from it. The
            // result is empty when this record was the last one.
            return rawData.Substring(TagLength + 2 + length * 2);
        }

        /// <summary>
        /// Convert string of hex digits (0..9, A..F) to string (255..31 ASCII code)
        /// </summary>
        public static string AsciiStringToString(string value)
        {
            // Each pair of hex digits becomes one byte, so odd-length input throws on the last
            // Substring. Bytes above 127 come out as '?' from the ASCII encoding.
            byte[] bytes = new byte[value.Length / 2];
            for (int i = 0; i < value.Length; i += 2)
            {
                string h1 = value.Substring(i, 2);
                bytes[i / 2] = Convert.ToByte(h1, 16);
            }
            return Encoding.ASCII.GetString(bytes);
        }

        /// <summary>
        /// Convert hex 00,30,31..39,41..5A to string
        /// </summary>
        public static string ConvertHex(string hexString)
        {
            // Unlike AsciiStringToString, each byte maps straight to a char, so codes up to 255
            // are kept. Any parse failure is written to the console and yields an empty string
            // instead of an exception.
            try
            {
                string ascii = string.Empty;
                for (int i = 0; i < hexString.Length; i += 2)
                {
                    string hs = string.Empty;
                    hs = hexString.Substring(i, 2);
                    uint decval = System.Convert.ToUInt32(hs, 16);
                    char character = System.Convert.ToChar(decval);
                    ascii += character;
                }
                return ascii;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return string.Empty;
        }
    }
}
