/*
 * Control bytes used to frame and split STX messages, with DP as the decimal comma in numbers.
 */
namespace zaltelin.Fiscalization.ElzabSTX.Utils
{
    /// <summary>Znaki sterujące ramek protokołu STX.</summary>
    public static class ConstFlags
    {
        public const byte STX = 0x02;
        public const byte ETX = 0x03;
        public const byte FS = 0x1C;
        public const byte GS = 0x1D;
        public const byte RS = 0x1E;
        /// <summary>Separator dziesiętny w polach liczbowych.</summary>
        public const byte DP = (byte)',';

        /// <summary>
        /// Casting each byte to char gives a one-character string with the same code, so frames can
        /// be searched and split as text.
        /// </summary>
        public static readonly string STX_STR = ((char)STX).ToString();
        public static readonly string ETX_STR = ((char)ETX).ToString();
        public static readonly string FS_STR = ((char)FS).ToString();
        public static readonly string GS_STR = ((char)GS).ToString();
        public static readonly string RS_STR = ((char)RS).ToString();
    }
}
