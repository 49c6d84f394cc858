using zaltelin.Fiscalization.Abstractions.Interfaces;
using zaltelin.Fiscalization.NovitusOnline.Enums;
using zaltelin.Fiscalization.NovitusOnline.Extensions;

namespace zaltelin.Fiscalization.NovitusOnline.Models;

public class FiscalizationResult<T> : FiscalizationResult, IFiscalizationResult<T>
{
    public T Result { get; set; }

    public FiscalizationResult(string response, T obj, FiscalizationError error) : base(response, error)
    {
        Result = obj;
    }
}
