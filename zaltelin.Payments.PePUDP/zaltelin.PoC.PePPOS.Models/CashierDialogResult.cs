/*
 * Records the cashier's choice for one dialog, paired with its identifier and kind, and prints all
 * three on one line.
 */
using zaltelin.Payments.PePUDP.Enums;

namespace zaltelin.PoC.PePPOS.Models
{
    public class CashierDialogResult
    {

        public string DialogId
        { get; set; }

        public DialogType DialogType
        { get; set; }

        public CashierChoice CashierChoice
        { get; set; }

        public override string ToString()
        {
            return "DialogId " + DialogId +
                    $", DialogType {this.DialogType}" +
                    $", CashierChoice {this.CashierChoice}";
        }

    }
}
