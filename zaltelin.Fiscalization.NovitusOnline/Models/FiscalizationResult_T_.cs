/*
 * Adds a typed payload, set from the constructor, to the base result. Success still depends only
 * on the error, and the payload is stored whether or not an error is present.
 */
using zaltelin.Fiscalization.Abstractions.Interfaces;
using zaltelin.Fiscalization.NovitusOnline.Enums;
using zaltelin.Fiscalization.NovitusOnline.Extensions;

namespace zaltelin.Fiscalization.NovitusOnline.Models;

public class FiscalizationResult<T> : FiscalizationResult, IFiscalizationResult<T>
{
    public T Result { get; set; }

    public FiscalizationResult(string response = null, T obj = default, FiscalizationError error = null) : base(response, error)
    {
        Result = obj;
    }
}
