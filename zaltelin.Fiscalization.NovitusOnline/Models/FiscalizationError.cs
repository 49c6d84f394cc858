/*
 * Wraps a numeric printer error code. Both Code and Description are set from the Description
 * attribute of the matching NovitusError member, or to an empty string when that member has none.
 */
using zaltelin.Fiscalization.Abstractions.Interfaces;
using zaltelin.Fiscalization.NovitusOnline.Enums;
using zaltelin.Fiscalization.NovitusOnline.Extensions;

namespace zaltelin.Fiscalization.NovitusOnline.Models;

public sealed class FiscalizationError : IFiscalizationError
{
    public string Code { get; }
    public string Description { get; }
    public int Number { get; }

    public FiscalizationError(int number)
    {
        Number = number;
        Code =
            Description = ((NovitusError)number).GetDescription();
    }
}
