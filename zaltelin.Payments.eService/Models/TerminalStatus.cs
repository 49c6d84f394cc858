/*
 * Constraints for a terminal input prompt: minimum and maximum character counts, allowed character
 * class, accepted keys and the prompt text. ToString lists them on one line.
 */
using zaltelin.Payments.eService.Enums;
using System.Security;

namespace zaltelin.Payments.eService.Models
{
    public class TerminalStatus
    {
        public int CharactersMinimalNumber { get; set; }
        public int CharactersMaximalNumber { get; set; }
        public AllowedCharacters AllowedCharacters { get; set; }
        /// <summary>
        /// A combination of OK, CANCEL and BACK keys, or IsEmpty when none apply.
        /// </summary>
        public AllowedSpecialCharacters AllowedSpecialCharacters { get; set; }
        public string PropmtText { get; set; }

        public override string ToString()
        {
            return
               $"CharactersMinimalNumber {CharactersMinimalNumber}" +
               $", CharactersMaximalNumber {CharactersMaximalNumber}" +
               $", AllowedCharacters {AllowedCharacters}" +
               $", AllowedSpecialCharacters {AllowedSpecialCharacters}" +
               $", PropmtText {PropmtText}";
        }
    }
}
