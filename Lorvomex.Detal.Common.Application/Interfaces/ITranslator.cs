/*
 * Turns API results or exceptions into text, using ITranslation sources registered through
 * TryAddTranslation.
 */
using Lorvomex.Detal.Server.Shared.Extensions;

namespace Lorvomex.Detal.Common.Application.Interfaces;

public interface ITranslator
{
    string Translate<T>(ApiResult<T> apiResult);
    string Translate<T>(Exception exc);
    bool TryAddTranslation(ITranslation translation);
}
