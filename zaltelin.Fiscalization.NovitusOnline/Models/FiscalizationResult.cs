/*
 * Carries the printer's raw response and an optional error. Succeded is true exactly when no error
 * is given, so a result built with no arguments counts as a success.
 */
using zaltelin.Fiscalization.Abstractions.Interfaces;
using zaltelin.Fiscalization.NovitusOnline.Enums;
using zaltelin.Fiscalization.NovitusOnline.Extensions;

namespace zaltelin.Fiscalization.NovitusOnline.Models;

public class FiscalizationResult : IFiscalizationResult
{
    public IFiscalizationError Error { get; }
    public bool Succeded { get; }
    public string Response { get; }

    public FiscalizationResult(string response = null, FiscalizationError error = null)
    {
        Response = response;
        Error = error;
        if (Error == null)
        {
            Succeded = true;
        }
    }
}
