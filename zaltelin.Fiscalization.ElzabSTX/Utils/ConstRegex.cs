/*
 * Patterns for printer replies, applied after ResponseParser has rewritten control bytes to their
 * names and inserted @ before the checksum. Group 1 is the digits after STX, group 2 is the error
 * code after FS, and the last group is the four-character checksum.
 */
using System.Text.RegularExpressions;

namespace zaltelin.Fiscalization.ElzabSTX.Utils
{
    public class ConstRegex
    {
        public static Regex Response = new Regex(@"STX(\d{1,9})FS(\d{0,20})GS(.[^@]{0,20})@(.{4})ETX", RegexOptions.Compiled);
        public static Regex OpenCloseResponse = new Regex(@"STX(\d{1,9})FS(\d{0,20})@(.{4})ETX", RegexOptions.Compiled);
        public static Regex CashRegisterInformation = new Regex(@"STX(\d{1,9})FS(\d{0,20})GSAA([\d,]*)RSB([\d,]*)RSC([\d,]*)RSD([\d,]*)RSE([\d,]*)RSF([\d,]*)RSG([\d,]*)@(.{4})ETX", RegexOptions.Compiled);
        public static Regex MainStatus = new Regex(@"STX(\d{1,9})FS(\d{0,20})GSSA1RSB([0-9A-Fa-f]{8})GSSA2RSB([0-9A-Fa-f]{8})GSSA3RSB([0-9A-Fa-f]{8})GSSA4RSB([0-9A-Fa-f]{8})GSSA5RSB([0-9A-Fa-f]{8})GSSA6RSB([0-9A-Fa-f]{8})@(.{4})ETX");
    }
}
