/*
 * Turns a failed login (token) response into one user-facing line prefixed with a numeric code.
 * The code comes from the response's ErrorCode or, when there is no failed response, from the HTTP
 * status. A static table maps known codes to fixed texts, and any other code falls back to the
 * server's own messages. The Type property ties this translator to IssueTokenCommandResponse, and
 * a second overload covers a connection exception that left no response.
 */
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Server.Application.Features;
using Lorvomex.Detal.Server.Application.Features.Auth.Responses;
using Lorvomex.Detal.Server.Shared.Extensions;

namespace Lorvomex.Detal.Common.Infrastructure.Services
{
    /// <summary>Komunikaty dla użytkownika o nieudanym logowaniu (odpowiedź /api/Auth/Token)</summary>
    public class IssueTokenTranslation : ITranslation
    {
        /// <summary>
        /// Three codes share one text, so a wrong password, an unknown user and a general
        /// unauthorized result read the same to the user.
        /// </summary>
        private static readonly Dictionary<int, string> messages = new()
        {
            [ErrorCode.UNAUTHORIZED] = "Błąd autoryzacji użytkownika. Nieprawidłowe dane logowania.",
            [ErrorCode.AUTH_INVALID_PASSWORD] = "Błąd autoryzacji użytkownika. Nieprawidłowe dane logowania.",
            [ErrorCode.AUTH_USER_NOT_FOUND] = "Błąd autoryzacji użytkownika. Nieprawidłowe dane logowania.",
            [ErrorCode.AUTH_USER_INACTIVE] = "Konto użytkownika jest nieaktywne.",
            [ErrorCode.INVALID_LICENCE] = "Brak aktywnej licencji Lorvomex Detal.",
            [ErrorCode.AUTH_INVALID_LICENCE] = "Brak aktywnej licencji Lorvomex Detal.",
            [ErrorCode.AUTH_SESSION_LIMIT_EXCEEDED] = "Przekroczono limit zalogowanych stanowisk.",
            [ErrorCode.INVALID_VERSION] = "Wersja aplikacji jest niezgodna z wersją serwera.",
            [ErrorCode.AUTH_SQL_NOT_RESPONDING] = "Serwer bazy danych nie odpowiada.",
        };

        public Type Type => typeof(IssueTokenCommandResponse);

        public string Translate<T>(ApiResult<T> apiResult)
        {
            // With a failed response present its ErrorCode wins; otherwise the HTTP status is
            // used, e.g. a bare 500 gives code 500.
            int code = apiResult.FailedResponse?.ErrorCode ?? (int)apiResult.StatusCode;
            // Unknown code: join the server's messages line by line; if there are none, use
            // FailureResult, and if that is null too, the default text. For a bare 500 this gives
            // "[500] Błąd logowania." when FailureResult is null.
            string text = messages.TryGetValue(code, out var message)
                ? message
                : string.Join(Environment.NewLine, apiResult.FailedResponse?.Messages ?? [apiResult.FailureResult ?? "Błąd logowania."]);

            return $"[{code}] {text}";
        }

        /// <summary>
        /// T is not used; the exception message is appended to a fixed prefix.
        /// </summary>
        public string Translate<T>(Exception exc)
            => $"Nie udało się połączyć z serwerem Lorvomex Detal. {exc.Message}";
    }
}
