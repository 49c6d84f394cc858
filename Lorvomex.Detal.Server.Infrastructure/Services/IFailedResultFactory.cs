/*
 * Declares a factory that builds exception, failure or unavailable responses of a requested type
 * from message lists, and reports whether a type is supported.
 */
namespace Lorvomex.Detal.Server.Infrastructure.Services;

public interface IFailedResultFactory
{
    TResponse CreateExceptionResponse<TResponse>(List<string> messages);
    TResponse CreateFailResponse<TResponse>(List<string> messages);
    TResponse CreateUnavailableResponse<TResponse>(List<string> messages);
    bool IsSupportedResponse<TResponse>();
}
