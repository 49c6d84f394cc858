/*
 * Builds failed MediatR results via reflection, sizing the generic result type to the requested
 * response type and setting messages and error code on the Result base.
 */
using Lorvomex.Detal.Server.Application.Features;

namespace Lorvomex.Detal.Server.Infrastructure.Services;

/// <summary>
/// Tworzy nieudane wyniki (IResult / IResult&lt;T&gt;) dla zachowań potoku MediatR.
/// </summary>
public class FailedResultFactory : IFailedResultFactory
{
    public TResponse CreateExceptionResponse<TResponse>(List<string> messages)
        => Create<TResponse>(typeof(ExceptionResult<>), messages, ErrorCode.INTERAL_ERROR);

    public TResponse CreateFailResponse<TResponse>(List<string> messages)
        => Create<TResponse>(typeof(FailedValidationResult<>), messages, ErrorCode.FAILED_VALIDATION);

    public TResponse CreateUnavailableResponse<TResponse>(List<string> messages)
        => Create<TResponse>(typeof(ExceptionResult<>), messages, ErrorCode.UNAVAILABLE);

    public bool IsSupportedResponse<TResponse>()
        => typeof(TResponse) == typeof(IResult)
           || typeof(TResponse).IsGenericType && typeof(TResponse).GetGenericTypeDefinition() == typeof(IResult<>);

    private static TResponse Create<TResponse>(Type resultType, List<string> messages, int errorCode)
    {
        // For IResult<T> the data type is T, e.g. IResult<int> gives ExceptionResult<int>; for
        // plain IResult it is object.
        var dataType = typeof(TResponse).IsGenericType ? typeof(TResponse).GetGenericArguments()[0] : typeof(object);
        var result = Activator.CreateInstance(resultType.MakeGenericType(dataType))!;
        // Set through reflection on Result, so this works even when the setters are not public.
        typeof(Result).GetProperty(nameof(Result.Messages))!.SetValue(result, messages);
        typeof(Result).GetProperty(nameof(Result.ErrorCode))!.SetValue(result, errorCode);
        // The cast succeeds only for types that IsSupportedResponse accepts; any other TResponse
        // throws here.
        return (TResponse)result;
    }
}
