/*
 * One signature point; X and Y are kept as strings.
 */
namespace zaltelin.Payments.Adyen.Models.TerminalDataModels;

public class PayemntSignaturePoint
{
    public string X;
    public string Y;
}
