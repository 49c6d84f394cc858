/*
 * A single translation source, identified by Type, that turns API results or exceptions into text.
 */
using Lorvomex.Detal.Server.Shared.Extensions;

namespace Lorvomex.Detal.Common.Application.Interfaces;

public interface ITranslation
{
    Type Type { get; }
    string Translate<T>(ApiResult<T> apiResult);
    string Translate<T>(Exception exc);
}
