namespace Lorvomex.Detal.Server.Shared.Extensions
{
    using System.Net;
    using Lorvomex.Detal.Server.Shared.Wrappers;

    /// <summary>Wynik wywołania API serwera po stronie klienta.</summary>
    public class ApiResult
    {
        public bool IsSuccess { get; init; }
        public HttpStatusCode StatusCode { get; init; }
        /// <summary>Treść błędu zwrócona przez serwer (lub utworzona z kodu HTTP, gdy serwer jej nie podał).</summary>
        public FailedResponse? FailedResponse { get; init; }
        /// <summary>Surowa treść odpowiedzi błędu.</summary>
        public string? FailureResult { get; init; }
    }

    public class ApiResult<T> : ApiResult
    {
        public T? Result { get; init; }
    }
}
