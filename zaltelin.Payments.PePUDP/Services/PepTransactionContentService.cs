/*
 * Builds request strings for a payment terminal and frames them into bytes. Each Prepare method
 * returns a text header, two FS separators and a run of tags such as DF01, each followed by a
 * length and a value, mostly formed by prepareTLV. PrepareMessage then wraps any such string with
 * STX, ETX and an XOR checksum byte. PrepareContent checks the limits on amount, operator code,
 * STAN, POS data, GUID and title, and throws the matching exception before returning anything.
 * Apart from the shared ASCII encoder, no state is kept between calls.
 */
using zaltelin.Payments.PePUDP.Enums;
using zaltelin.Payments.PePUDP.Exceptions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace zaltelin.Payments.PePUDP.Services
{
    public class PepTransactionContentService : IPepTransactionContentService
    {
        /// <summary>
        /// Used by PrepareMessage. ASCIIEncoding turns any non-ASCII character into '?', so every
        /// payload byte is below 0x80.
        /// </summary>
        private readonly ASCIIEncoding encoding;

        public PepTransactionContentService()
        {
            encoding = new ASCIIEncoding();
        }

        /// <summary>
        /// Builds the frame as STX, then the payload bytes, then ETX, then one checksum byte. The
        /// request strings themselves carry no framing.
        /// </summary>
        public byte[] PrepareMessage(string data)
        {
            byte[] asciiBytes = encoding.GetBytes(data);
            
            List<byte> toSend = new List<byte>();

            toSend.Add(ConstFlgs.STX);
            toSend.AddRange(asciiBytes);
            toSend.Add(ConstFlgs.ETX);

            // The checksum starts from 0x03 and XORs in the payload bytes only. For example,
            // payload "AB" gives 0x03^0x41 = 0x42, then 0x42^0x42 = 0x00.
            var result = new BitArray(new byte[] { 0x03 });
            for (int j = 0; j < asciiBytes.Length; j++)
            {
                result = result.Xor(new BitArray(new byte[] { asciiBytes[j] }));
            }

            toSend.Add(convertToByte(result));

            return toSend.ToArray();
        }

        /// <summary>
        /// Turns an 8-bit BitArray back into one byte. CopyTo puts bit 0 into the lowest bit, so
        /// this reverses new BitArray(new byte[]{b}). Xor keeps the length of its operands, and
        /// every array in PrepareMessage comes from a single byte.
        /// </summary>
        private byte convertToByte(BitArray bits)
        {
            if (bits.Count != 8)
            {
                throw new ArgumentException("bits");
            }
            byte[] bytes = new byte[1];
            bits.CopyTo(bytes, 0);
            return bytes[0];
        }

        /// <summary>
        /// Builds the request in this order: DF01 type, DF02 amount, then the optional DF05
        /// operator code, DF03 STAN, DF11 POS data, DF12 GUID and DF0A title, and finally DF0B.
        /// Each optional tag is added only when its argument is non-null. Any limit breach throws,
        /// and no string is returned.
        /// </summary>
        public string PrepareContent(TransactionType transactionType, decimal value, string transactionGuid = null, int? operatorCode = null, string paymentTitle = null, int? STANNumber = null, string POSData=null)
        {
            //*prepare content*

            StringBuilder sb = new StringBuilder();
            sb.Append("UP00101");
            sb.Append(Convert.ToChar(28)); //FS
            sb.Append(Convert.ToChar(28)); //FS
            sb.Append("DF01");
            // Type 1 becomes "1", which is padded to "01" and gives "0101". Type 60 gives "0160".
            sb.Append(prepareTLV(((int)transactionType).ToString(), paddingChar: '0'));
            sb.Append("DF02");

            // Rejects more than two decimal places before scaling. For example, 1.005 * 100 =
            // 100.5, which leaves a remainder of 0.5, so it throws. After this check, value * 100
            // is a whole number, so Convert.ToInt32 does no rounding.
            if (hasMoreThanNDecimals(value, 2))
            {
                throw new PaymentAmountException("Wartość nie może mieć więcej niż 2 miejsca po przecinku!");
            }

            // The amount is converted to hundredths. Convert.ToInt32 throws OverflowException when
            // the scaled value falls outside the int range, and that happens before the
            // eight-digit check is reached.
            int intPayment = Convert.ToInt32(value * 100);
            string paymentString = intPayment.ToString();

            // More than eight digits means 1,000,000.00 or more. 999999.99 gives 99999999 and
            // passes.
            if (paymentString.Length > 8)
            {
                throw new PaymentAmountException("Maxymalna wartość obsługiwana przez terminal to 999 999,99 zł");
            }
            int additionaLength = 0;
            // Left-pads to eight digits, so 12.34 becomes "00001234".
            while (paymentString.Length < 8)
            {
                paymentString = "0" + paymentString;
                additionaLength++;
            }

            // "2100001234" has ten characters, so prepareTLV writes "05" before it.
            sb.Append(prepareTLV("21" + paymentString));

            if (operatorCode.HasValue)
            {
                if (operatorCode.Value.ToString().Length > 4)
                {
                    throw new OperatorCodeLengthException("Kod operatora nie może byc dłuższy niż 4 cyfry");
                }

                sb.Append("DF05");
                // Operator code 12 becomes "0012" and then "020012". The four-character string is
                // always even, so no padding character is added.
                string fourOdigitsString = operatorCode.Value.ToString().PadLeft(4, '0');
                sb.Append(prepareTLV(fourOdigitsString, paddingChar: '0'));
            }

            if (STANNumber.HasValue)
            {
                if (STANNumber.Value.ToString().Length > 6)
                {
                    throw new STANNumberLengthException("Numer STAN transakcji nie może być dłuższy niż 6 cyfr");
                }

                sb.Append("DF03");

                // STAN 42 becomes "000042", which is written as "03000042".
                string sixNumberSTANNumberString = STANNumber.Value.ToString().PadLeft(6, '0');

                sb.Append(prepareTLV(sixNumberSTANNumberString, paddingChar: '0'));
            }

            if (POSData != null)
            {
                sb.Append("DF11");

                if (POSData.Length > 64)
                {
                    throw new POSDataLengthException("Dane systemu kasowego mogą mieć maksymalnie 64 znaki");
                }

                // Unlike in prepareTLV, the value here is the hex text of the string's bytes. The
                // length written is the byte count in uppercase hex with no padding, so 12 bytes
                // show as "C" and 16 or more take two digits.
                var hexPosData = ToHexString(POSData);

                if (hexPosData.Length % 2 == 1)
                    hexPosData = hexPosData + " ";

                var posLen = hexPosData.Length / 2;

                sb.Append(posLen.ToString("X")); //'D' 13 -length
                sb.Append(hexPosData); //32 30 31 39 30 39 33 30 30 36 35 33 = '201909300653'
            }

            // DF12 is written only for Sell. For any other type, a non-null GUID is ignored.
            if (transactionType == TransactionType.Sell && transactionGuid != null)
            {
                sb.Append("DF12");

                if (transactionGuid.Length > 64)
                {
                    throw new TransactionGUIDLengthException("GUID transakcji może mieć maksymalnie 64 znaki");
                }

                // The GUID is turned into Base64 of its ASCII bytes, and those Base64 characters
                // are then written as hex.
                var toSend = EncodeTo64(transactionGuid);

                var hexData = ToHexString(toSend);

                if (hexData.Length % 2 == 1)
                    hexData = hexData + " ";

                // The +2 counts the two bytes 0x30 and 0x3B written next. For example, a
                // 4-character Base64 text gives 4 bytes and a length of 6, written as "6".
                var dataLen = (hexData.Length / 2) + 2;

                sb.Append(dataLen.ToString("X"));

                // 0x30.ToString("X") gives the text "30", not a character, so these two lines add
                // the hex pairs "30" and "3B".
                sb.Append(0x30.ToString("X"));
                sb.Append(0x3B.ToString("X"));

                sb.Append(hexData);
            }

            if (paymentTitle != null)
            {
                sb.Append("DF0A");

                if (paymentTitle.Length > 42)
                {
                    throw new PaymentTitleLengthException("Tytuł płatności może mieć maksymalnie 42 znaki");
                }

                // An odd-length title gets a leading space, so "Abc" becomes " Abc" with length
                // "02". The 42-character limit keeps the length at 21 or less.
                sb.Append(prepareTLV(paymentTitle, paddingChar: ' '));
            }
            
            // Every request built here and in PrepareTest ends with the same text, "DF0B020002".
            sb.Append("DF0B");
            sb.Append(prepareTLV("0002"));

            return sb.ToString();
        }

        /// <summary>
        /// Fixed request with no inputs. The DF08 literal follows prepareTLV's layout: length 04,
        /// then eight '0' characters.
        /// </summary>
        public string PrepareTest()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("UP09999");
            sb.Append(Convert.ToChar(28));
            sb.Append(Convert.ToChar(28));
            sb.Append("DF080400000000");
            sb.Append("DF0B");
            sb.Append(prepareTLV("0002"));

            return sb.ToString();
        }

        /// <summary>
        /// DF01 carries "10", DF02 the sector, DF03 the key type (0 or 1) and DF04 the sector key.
        /// With the defaults, DF02 is "0110", DF03 is "0100" and DF04 is "06FFFFFFFFFFFF". Unlike
        /// the other builders, this one appends no DF0B tag.
        /// </summary>
        public string PrepareMifareCardRead(int sector = 10, MifareKey mifareKey = MifareKey.KeyA, string sectorKey = "FFFFFFFFFFFF")
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("UP00010");
            sb.Append(Convert.ToChar(28));
            sb.Append(Convert.ToChar(28));
            sb.Append("DF01");
            var operationTypeStr = "10";

            sb.Append(prepareTLV(operationTypeStr));
            sb.Append("DF02");
            var sectorStr = sector.ToString();

            sb.Append(prepareTLV(sectorStr));
            sb.Append("DF03");
            var keyType = ((int)mifareKey).ToString();
            sb.Append(prepareTLV(keyType));
            sb.Append("DF04");

            // The key is passed through without any check, and an odd-length key gets a leading
            // '0'.
            sb.Append(prepareTLV(sectorKey));

            return sb.ToString();
        }

        /// <summary>
        /// Writes two decimal length digits followed by the value, where the length is half the
        /// character count. Odd-length input first gets paddingChar in front, so "5" becomes "05"
        /// and then "0105". Input longer than 198 characters gives a three-digit length, because D2
        /// sets only a minimum width.
        /// </summary>
        private string prepareTLV(string content, char paddingChar='0')
        {
            if(content.Length % 2 == 1)
            {
                content = paddingChar + content;
            }
            int length = content.Length / 2;
            string lengthFormated = length.ToString("D2");

            return lengthFormated + content;
        }

        /// <summary>
        /// Scales by 10^n and checks for a fractional part. For example, 2.50 * 100 = 250, which
        /// leaves remainder 0, so the check passes.
        /// </summary>
        private bool hasMoreThanNDecimals(decimal d, int n)
        {
            return ((d * (decimal)Math.Pow(10, n)) % 1)!=0;
        }

        /// <summary>
        /// Returns only a header and two FS separators, with no tags. It carries no framing itself;
        /// PrepareMessage adds STX, ETX and the checksum.
        /// </summary>
        public string PrepareTransactionCancel()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("UP0010190");
            sb.Append(Convert.ToChar(28));
            sb.Append(Convert.ToChar(28));

            return sb.ToString();
        }

        /// <summary>
        /// BitConverter.ToString gives dash-separated text such as "41-42". Removing the dashes
        /// leaves uppercase hex pairs, two per byte.
        /// </summary>
        private string ToHexString(string str)
        {
            return BitConverter.ToString(Encoding.Default.GetBytes(str)).Replace("-", "");
        }

        /// <summary>
        /// Any non-ASCII character becomes '?' before the bytes are encoded.
        /// </summary>
        private static string EncodeTo64(string toEncode)
        {
            byte[] toEncodeAsBytes = Encoding.ASCII.GetBytes(toEncode);
            return Convert.ToBase64String(toEncodeAsBytes);
        }

        private static string DecodeFrom64(string encodedData)
        {
            byte[] encodedDataAsBytes = Convert.FromBase64String(encodedData);
            return Encoding.ASCII.GetString(encodedDataAsBytes);
        }
    }
}
