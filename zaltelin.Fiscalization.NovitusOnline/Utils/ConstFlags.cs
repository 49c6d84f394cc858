/*
 * Control byte values for framing printer messages. PrepareMessage opens frames with ESC and P and
 * closes them with ESC and ENDChar, a backslash that SendData also treats as the end of a reply.
 */
namespace zaltelin.Fiscalization.NovitusOnline.Utils
{
    public static class ConstFlags
    {
        public static byte STX = 0x02;
        public static byte ETX = 0x03;
        public static byte LF = 0x0A;
        public static byte Hash = 0x23;
        public static byte ESC = 0x1B;
        public static byte P = 0x50;
        public static byte ENQ = 0x05;
        public static byte BEL = 0x07;
        public static byte DLE = 0x10;
        public static byte DLE2 = 0x1A;
        public static byte ENDChar = 0x5C;
    }
}
