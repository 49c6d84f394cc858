/*
 * Frames outgoing printer commands and converts text with the code page chosen in the constructor:
 * Mazovia, Windows-1250 or ISO-8859-2. PrepareMessage wraps data between ESC P and ESC backslash.
 * It can also insert a two-character hex checksum, built by ComputeCheckSum and ByteToHexString
 * and encoded through GetBytes.
 */
using zaltelin.Fiscalization.Abstractions.Enums;
using zaltelin.Fiscalization.Abstractions.Utils;
using zaltelin.Fiscalization.NovitusOnline.Utils;
using System.Collections.Generic;
using System.Text;

namespace zaltelin.Fiscalization.NovitusOnline.Services;

public sealed class EncodingService
{
    private Encoding encoding;

    public EncodingService(PageCoding pageCoding)
    {
        // Registering the code pages provider makes "windows-1250" and "ISO-8859-2" available to
        // Encoding.GetEncoding on .NET Core.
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
    }

    public byte ComputeCheckSum(byte[] data)
    {
        // XORs every byte into a start value of 0xFF. For data {0x01, 0x02} this gives 0xFF ^ 0x01
        // ^ 0x02 = 0xFC, and empty data gives 0xFF.
        int checkSum = 0xFF;
        foreach (byte item in data)
        {
            checkSum ^= item;
        }
        return (byte)checkSum;
    }

    /// <summary>
    /// BitConverter gives two uppercase hex digits, so 0xFC becomes "FC", which GetBytes then
    /// encodes as two characters.
    /// </summary>
    public string ByteToHexString(byte source) => System.BitConverter.ToString(new byte[] { source });

    public string GetEncodedString(byte[] source) => encoding.GetString(source);

    public byte[] PrepareMessage(byte[] data, bool addChecksum = true)
    {
        var bytes = new List<byte> { ConstFlags.ESC, ConstFlags.P };
        bytes.AddRange(data);
        if (addChecksum)
        {
            // The checksum covers only the data, not the ESC P prefix, and it is placed before the
            // closing ESC and ENDChar.
            bytes.AddRange(GetBytes(ByteToHexString(ComputeCheckSum(data))));
        }
        bytes.Add(ConstFlags.ESC);
        bytes.Add(ConstFlags.ENDChar);

        return bytes.ToArray();
    }

    public byte[] GetBytes(string data) => encoding.GetBytes(data);
}
