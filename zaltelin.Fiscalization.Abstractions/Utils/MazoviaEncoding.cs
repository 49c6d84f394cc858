/*
 * Single-byte Encoding for printer text. Each char becomes exactly one byte and back again, so
 * byte and char counts always equal the input length. Chars below 0x80 pass through unchanged, the
 * 18 letters in Polish map to the byte at the same index in Codes, and anything else becomes '?'.
 */
using System.Text;

namespace zaltelin.Fiscalization.Abstractions.Utils
{
    /// <summary>Kodowanie Mazovia (polskie litery w górnej połowie tablicy, ASCII bez zmian).</summary>
    public sealed class MazoviaEncoding : Encoding
    {
        private const string Polish = "ąćĄĘęłĆŚŁśŹŻóÓńŃźż";
        private static readonly byte[] Codes = { 0x86, 0x8D, 0x8F, 0x90, 0x91, 0x92, 0x95, 0x98, 0x9C, 0x9E, 0xA0, 0xA1, 0xA2, 0xA3, 0xA4, 0xA5, 0xA6, 0xA7 };

        public override int GetByteCount(char[] chars, int index, int count) => count;

        public override int GetBytes(char[] chars, int charIndex, int charCount, byte[] bytes, int byteIndex)
        {
            for (int i = 0; i < charCount; i++)
            {
                char c = chars[charIndex + i];
                int p = Polish.IndexOf(c);
                // The ASCII test comes first, so the Polish lookup only decides chars at 0x80 and
                // above.
                bytes[byteIndex + i] = c < 0x80 ? (byte)c : p >= 0 ? Codes[p] : (byte)'?';
            }
            return charCount;
        }

        public override int GetCharCount(byte[] bytes, int index, int count) => count;

        public override int GetChars(byte[] bytes, int byteIndex, int byteCount, char[] chars, int charIndex)
        {
            for (int i = 0; i < byteCount; i++)
            {
                byte b = bytes[byteIndex + i];
                int p = Array.IndexOf(Codes, b);
                // Decoding mirrors encoding: a high byte absent from Codes reads back as '?', so
                // unmapped text cannot round-trip.
                chars[charIndex + i] = b < 0x80 ? (char)b : p >= 0 ? Polish[p] : '?';
            }
            return byteCount;
        }

        public override int GetMaxByteCount(int charCount) => charCount;

        public override int GetMaxCharCount(int byteCount) => byteCount;
    }
}
