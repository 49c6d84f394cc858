 /*
  * Shared one-byte marker values, including the ASCII start-of-text, end-of-text, ACK and NAK
  * control codes.
  */
 namespace zaltelin.Payments.PePUDP
{ 
    public static class ConstFlgs
    {
        public static byte OK = 58;
        public static byte NOK = 120;
        public static byte STX = 2;
        public static byte ETX = 3;
        public static byte ACK = 6;
        public static byte NAK = 21;
    }
}
