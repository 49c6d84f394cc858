/*
 * Frames printer commands with a CRC-16 checksum and converts text to bytes in the printer's
 * chosen code page. The constructor builds the lookup table and picks the encoding. PrepareMessage
 * then wraps payload bytes and writes the checksum as hex text in that encoding.
 */
using System.Collections.Generic;
using System.Text;
using zaltelin.Fiscalization.Abstractions.Enums;
using zaltelin.Fiscalization.Abstractions.Utils;

namespace zaltelin.Fiscalization.PosnetOnline.Services
{
	public sealed class CRC16CCITT
	{
		public CRC16CCITT(PageCoding pageCoding)
		{
			// On .NET Core and later, this registration is needed before GetEncoding can find
			// windows-1250 and ISO-8859-2.
			Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
			for (int index = 0; index < this.crcTable.Length; index++)
			{
				uint crc = 0u;
				uint value = (uint)index << 8;
				for (int bit = 0; bit < 8; bit++)
				{
					// An MSB-first CCITT step with polynomial 0x1021 (4129). It yields one table
					// entry for each possible high byte.
					crc = (((crc ^ value) & 32768u) != 0u) ? ((crc << 1) ^ 4129u) : (crc << 1);
					value <<= 1;
				}
				this.crcTable[index] = crc;
			}
			if (pageCoding == PageCoding.DrukarkaMazovia)
			{
				this.encoding = new MazoviaEncoding();
				return;
			}
			if (pageCoding == PageCoding.DrukarkaWindows1250)
			{
				this.encoding = Encoding.GetEncoding("windows-1250");
				return;
			}
			if (pageCoding == PageCoding.DrukarkaLatin2)
			{
				this.encoding = Encoding.GetEncoding("ISO-8859-2");
				return;
			}
		}

		private byte[] ComputeCheckSum(byte[] data)
		{
			ushort crc = 0;
			foreach (byte item in data)
			{
				crc = (ushort)((uint)(crc << 8) ^ this.crcTable[(crc >> 8) ^ item]);
			}
			// Produces uppercase hex without leading zeros. For example, a crc of 0x1A becomes
			// "1A" and is then padded to "001A".
			string text = crc.ToString("X");
			if (text.Length < 4)
			{
				return this.encoding.GetBytes(text.PadLeft(4, '0'));
			}
			if (text.Length >= 5 && text.Length <= 7)
			{
				return this.encoding.GetBytes(text.PadLeft(8, '0'));
			}
			return this.encoding.GetBytes(text);
		}

		public byte[] PrepareMessage(byte[] data)
		{
			List<byte> list = new List<byte>
			{
				ConstFlags.STX
			};
			// The checksum covers only the payload, not the STX or Hash framing bytes.
			list.AddRange(data);
			list.Add(ConstFlags.Hash);
			list.AddRange(this.ComputeCheckSum(data));
			list.Add(ConstFlags.ETX);
			return list.ToArray();
		}

		public byte[] GetBytes(string data)
		{
			return this.encoding.GetBytes(data);
		}

		private Encoding encoding;

		private uint[] crcTable = new uint[256];
	}
}
