/*
 * Compiled patterns for parsing printer replies. They match a numbered result with a "#Z" payload,
 * an "@s" extended status with three numeric fields and five two-character groups, and a "2#X"
 * cash register information record ending in a 13-character field.
 */
using System.Text.RegularExpressions;

namespace zaltelin.Fiscalization.NovitusOnline.Utils
{
    public class ConstRegex
    {
        public static Regex Result = new Regex(@"(\d{1,4})#Z(.+)", RegexOptions.Compiled);
        
        public static Regex ExtStatus = new Regex(@"@s(\d{1,4});(\d+);(\d+);(.{2})(.{2})(.{2})(.{2});(.{2})", RegexOptions.Compiled);

        public static Regex CashRegisterInformation = new Regex(@"2#X(\d{1,4});(\d);(\d);(\d);1;(\d+);(\d{1,2});(\d{1,2});(\d{1,2})\/([0-9.]+)\/([0-9.]+)\/([0-9.]+)\/([0-9.]+)\/([0-9.]+)\/([0-9.]+)\/([0-9.]+)\/(\d+)\/([0-9.]+)\/([0-9.]+)\/([0-9.]+)\/([0-9.]+)\/([0-9.]+)\/([0-9.]+)\/([0-9.]+)\/([0-9.]+)\/(.{13})", RegexOptions.Compiled);
    }
}
