/*
 * Holds a day-close balance as raw text and prints it unchanged.
 */
namespace zaltelin.PoC.PePPOS.Models
{
    public class RaportHeader
    {

        public string DayCloseBalance
        { get; set; }


        public override string ToString()
        {
            return "DayCloseBalance " + DayCloseBalance;
        }

    }
}
