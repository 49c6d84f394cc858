/*
 * Frame control bytes for Posnet messages; Hash is the '#' character.
 */
namespace zaltelin.Fiscalization.PosnetOnline
{
    public static class ConstFlags
    {
        public const byte STX = 0x02;
        public const byte ETX = 0x03;
        public const byte LF = 0x0A;
        public const byte Hash = 0x23;
    }
}
