/*
 * Size of the signature area, with X and Y kept as strings.
 */
namespace zaltelin.Payments.Adyen.Models.TerminalDataModels;

public class TerminalAreaSize
{
    public string X;
    public string Y;
}
