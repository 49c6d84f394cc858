/*
 * Holds standard ASCII control-character byte values (start/end of text, acknowledge, negative
 * acknowledge, separator) as shared static fields.
 */
namespace zaltelin.Payments.eService
{
    public static class ConstFlags
    {
        public static byte STX = 0x02;
        public static byte ETX = 0x03;
        public static byte EOT = 0x04;
        public static byte ACK = 0x06;
        public static byte NAK = 0x15;
        public static byte FS = 0x1C;
    }
}
