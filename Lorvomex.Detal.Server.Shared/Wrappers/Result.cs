namespace Lorvomex.Detal.Server.Shared.Wrappers
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    /// <summary>
    /// IsSuccess defaults to false, so a bare Result and every Fail overload report failure.
    /// Messages defaults to an empty array rather than null.
    /// </summary>
    public class Result : IResult
    {
        public IReadOnlyList<String> Messages { get; init; } = Array.Empty<String>();
        /// <summary>
        /// Joins all messages with the platform newline, giving an empty string when there are
        /// none.
        /// </summary>
        public String Message => String.Join(Environment.NewLine, Messages);
        public Boolean IsSuccess { get; init; }
        public Int32? ErrorCode { get; init; }

        /// <summary>
        /// A null message yields an empty list, so these paths never put a null element into
        /// Messages.
        /// </summary>
        protected static IReadOnlyList<String> ToMessages(String? message) => message is null ? Array.Empty<String>() : new[] { message };

        public static IResult Success() => new Result { IsSuccess = true };
        public static IResult Success(String message) => new Result { IsSuccess = true, Messages = ToMessages(message) };
        public static IResult Fail() => new Result();
        public static IResult Fail(String? message, Int32? code = null) => new Result { Messages = ToMessages(message), ErrorCode = code };
        public static IResult Fail(Int32? code) => new Result { ErrorCode = code };
        /// <summary>
        /// A null list becomes an empty list. A non-null list is stored as the same reference, so
        /// later changes by the caller show through Messages.
        /// </summary>
        public static IResult Fail(List<String>? messages, Int32? code = null) => new Result { Messages = messages ?? new(), ErrorCode = code };

        public static Task<IResult> SuccessAsync() => Task.FromResult(Success());
        public static Task<IResult> SuccessAsync(String message) => Task.FromResult(Success(message));
        public static Task<IResult> FailAsync() => Task.FromResult(Fail());
        public static Task<IResult> FailAsync(String? message, Int32? code = null) => Task.FromResult(Fail(message, code));
        public static Task<IResult> FailAsync(Int32 code) => Task.FromResult(Fail(code));
    }

    /// <summary>
    /// Data keeps default! unless a data-taking Success sets it. On failure it is null for
    /// reference types and zero-like for value types.
    /// </summary>
    public class Result<T> : Result, IResult<T>
    {
        public T Data { get; init; } = default!;

        /// <summary>
        /// These hide the base statics so that calls through Result&lt;T&gt; return
        /// IResult&lt;T&gt;. Calls through Result still return the non-generic IResult.
        /// </summary>
        public static new IResult<T> Success() => new Result<T> { IsSuccess = true };
        public static IResult<T> Success(T data) => new Result<T> { IsSuccess = true, Data = data };
        public static IResult<T> Success(T data, String message) => new Result<T> { IsSuccess = true, Data = data, Messages = ToMessages(message) };
        public static new IResult<T> Fail() => new Result<T>();
        public static new IResult<T> Fail(String? message, Int32? code = null) => new Result<T> { Messages = ToMessages(message), ErrorCode = code };
        public static new IResult<T> Fail(Int32? code) => new Result<T> { ErrorCode = code };
        public static new IResult<T> Fail(List<String>? messages, Int32? code = null) => new Result<T> { Messages = messages ?? new(), ErrorCode = code };

        public static Task<IResult<T>> SuccessAsync(T data) => Task.FromResult(Success(data));
        public static new Task<IResult<T>> SuccessAsync() => Task.FromResult(Success());
        public static Task<IResult<T>> FailAsync(List<String>? messages, Int32? code = null) => Task.FromResult(Fail(messages, code));
        public static new Task<IResult<T>> FailAsync() => Task.FromResult(Fail());
        public static new Task<IResult<T>> FailAsync(String? message, Int32? code = null) => Task.FromResult(Fail(message, code));
        public static new Task<IResult<T>> FailAsync(Int32 code) => Task.FromResult(Fail(code));
    }

    /// <summary>Wynik odrzucony przez walidację żądania.</summary>
    public class FailedValidationResult<T> : Result<T>, IFailedValidationResult
    {
    }

    /// <summary>Wynik żądania przerwanego nieoczekiwanym wyjątkiem.</summary>
    public class ExceptionResult<T> : Result<T>, IExceptionResult
    {
    }
}
