/*
 * Terminal identity text, namely name, two address lines and merchant and terminal IDs, with
 * ToString for a one-line summary.
 */
using System.Security;

namespace zaltelin.Payments.eService.Models
{
    public class TerminalGeneralInformation
    {
        public string Name { get; set; }
        public string FirstAddressLine { get; set; }
        public string SecondAddressLine { get; set; }
        public string Mid { get; set; }
        public string TerminalId { get; set; }
        /// <summary>
        /// A null property prints as nothing after its label, since string interpolation renders
        /// null as an empty string.
        /// </summary>
        public override string ToString()
        {
            return
               $"Name {Name}" +
               $", FirstAddressLine {FirstAddressLine}" +
               $", SecondAddressLine {SecondAddressLine}" +
               $", Mid {Mid}" +
               $", TerminalId {TerminalId}";
        }
    }
}
