/*
 * Holds two integer progress fields, an extended error code and a diagnostic log value, and prints
 * both on one line.
 */
namespace zaltelin.PoC.PePPOS.Models
{
    public class ProgressInformation
    {

        public int ExtendedErrorCode
        { get; set; }

        public int DiagnosticLog
        { get; set; }

        public override string ToString()
        {
            return $"ExtendedErrorCode {this.ExtendedErrorCode}" +
                    $", DiagnosticLog {this.DiagnosticLog}";
        }
    }
}
