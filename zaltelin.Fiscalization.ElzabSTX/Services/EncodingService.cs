/*
 * Builds outgoing printer frames and converts between text and bytes in the code page chosen at
 * construction. The constructor picks the encoding and fills a shared CRC lookup table.
 * PrepareMessage then wraps a command number and its payload in control bytes and adds a CRC over
 * everything after the start byte, which ComputeChecksum supplies as four hex digits.
 * DecimalToBytes writes amounts with at least two fraction digits and swaps the dot for the
 * printer's separator byte.
 */
using zaltelin.Fiscalization.Abstractions.Enums;
using zaltelin.Fiscalization.Abstractions.Utils;
using zaltelin.Fiscalization.ElzabSTX.Utils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace zaltelin.Fiscalization.ElzabSTX.Services
{
    public sealed class EncodingService
    {
        private Encoding encoding;

        // Checksum
        private const ushort polynomial = 0xA001;
        /// <summary>
        /// Static, so all instances share it; each constructor refills it with the same values.
        /// </summary>
        private static readonly ushort[] table = new ushort[256];

        public EncodingService(PageCoding pageCoding)
        {
            // Registration is needed for GetEncoding to resolve windows-1250 and ISO-8859-2 on
            // .NET Core, which ships without those code pages.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            if (pageCoding == PageCoding.DrukarkaMazovia)
            {
                encoding = new MazoviaEncoding();
            }
            else if (pageCoding == PageCoding.DrukarkaWindows1250)
            {
                encoding = Encoding.GetEncoding("windows-1250");
            }
            else if (pageCoding == PageCoding.DrukarkaLatin2)
            {
                encoding = Encoding.GetEncoding("ISO-8859-2");
            }
            else
            {
                throw new ArgumentOutOfRangeException(nameof(pageCoding));
            }
            InitializeChecksum();
        }

        // INITIALIZE CHECKSUM TABLE
        private void InitializeChecksum()
        {
            ushort value;
            ushort temp;
            for (ushort i = 0; i < table.Length; ++i)
            {
                value = 0;
                temp = i;
                for (byte j = 0; j < 8; ++j)
                {
                    // This is a reflected, LSB-first CRC-16 with polynomial 0xA001; entry i holds
                    // the CRC of the single byte i, starting from zero.
                    if (((value ^ temp) & 0x0001) != 0)
                    {
                        value = (ushort)((value >> 1) ^ polynomial);
                    }
                    else
                    {
                        value >>= 1;
                    }
                    temp >>= 1;
                }
                table[i] = value;
            }
        }

        // COMPUTE CHECKSUM
        public string ComputeChecksum(byte[] bytes)
        {
            ushort crc = 0;
            for (int i = 0; i < bytes.Length; ++i)
            {
                // Byte-at-a-time update: the low byte of crc XOR the input byte selects a table
                // entry, which is XORed with crc shifted right by 8. The start value is 0, so an
                // empty array gives "0000".
                byte index = (byte)(crc ^ bytes[i]);
                crc = (ushort)((crc >> 8) ^ table[index]);
            }

            // Four uppercase hex digits with zero padding, so 0x1A2B gives "1A2B" and 0x00F0 gives
            // "00F0".
            return crc.ToString("X4");
        }

        /// <summary>
        /// Przygotuj wiadmość dla drukarki fiskalnej
        /// </summary>
        public byte[] PrepareMessage(int commandId, byte[] data)
        {   // <STX> + NR + CMD + <FS> + DATA + CRC + <ETX>
            List<byte> bytes = new List<byte>();
            bytes.Add(ConstFlags.STX);
            bytes.AddRange(encoding.GetBytes(commandId.ToString()));
            bytes.Add(ConstFlags.FS);
            bytes.AddRange(data);
            // Skip(1) leaves STX out of the checksum; the command digits, FS and data are all
            // covered.
            string checksum = ComputeChecksum(bytes.Skip(1).ToArray());
            bytes.AddRange(encoding.GetBytes(checksum));
            bytes.Add(ConstFlags.ETX);
            return bytes.ToArray();
        }


        public byte[] GetBytes(string data)
        {
            return encoding.GetBytes(data);
        }

        public byte[] DecimalToBytes(decimal number)
        {
            string value = number.ToString(CultureInfo.InvariantCulture);
            // Pads to at least two fraction digits: 5 gives "5.00", 5.5 gives "5.50", and 5.125 is
            // left as it is. Each character is then cast directly to a byte, so digits and '-' are
            // sent as ASCII.
            if (!value.Contains('.'))
            {
                value += ".00";
            }
            else
            {
                var decimalPosition = value.IndexOf('.');
                if (value.Length - decimalPosition - 1 < 2)
                {
                    value = value.PadRight(decimalPosition + 3, '0');
                }
            }
            return value.Select(c => c == '.' ? ConstFlags.DP : (byte)c).ToArray();
        }

        public string ByteToHexString(byte source)
        {
            return BitConverter.ToString(new byte[] { source });
        }

        private void WriteDatagram(byte[] data)
        {
            foreach (var b in data)
            {
                Console.Write(ByteToHexString(b));
                Console.Write(" ");
            }
            Console.WriteLine("\r\n");
            Console.WriteLine("====");
            Console.WriteLine(encoding.GetString(data));
        }

        public string GetEncodedString(byte[] source)
        {
            return encoding.GetString(source);
        }
    }
}
