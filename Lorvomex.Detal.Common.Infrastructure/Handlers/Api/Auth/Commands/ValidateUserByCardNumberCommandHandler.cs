/*
 * Posts a card-number validation command to the server's auth API through the named
 * "LorvomexDetal" HTTP client and turns the reply into an IResult for MediatR callers. A success
 * returns a plain success. A failure that carries a failure response becomes a Polish message
 * prefixed with its bracketed error code. A failure with no such response becomes a generic
 * communication error.
 */
using MediatR;
using Lorvomex.Detal.Server.Application.Features.Auth.Commands;
using Lorvomex.Detal.Server.Shared.Extensions;
using Lorvomex.Detal.Server.Shared.Wrappers;
using System.Net.Http;
using System.Net.Http.Json;
using Lorvomex.Detal.Server.Application.Features;


namespace Lorvomex.Detal.Common.Infrastructure.Handlers.Api.Auth.Commands
{
    public class ValidateUserByCardNumberCommandHandler
(IHttpClientFactory httpClientFactory) : IRequestHandler<ValidateUserByCardNumberCommand, IResult>
    {
        private readonly IHttpClientFactory httpClientFactory = httpClientFactory;

        public async Task<IResult> Handle(ValidateUserByCardNumberCommand request, CancellationToken cancellationToken)
        {
            using HttpClient httpClient = httpClientFactory.CreateClient("LorvomexDetal");

            // The command object itself is sent as the JSON body, and only IsSuccess and
            // FailedResponse of the returned ApiResult are read below.
            ApiResult result = await httpClient.ApiResponseAsync(
                (x) => x.PostAsJsonAsync($"/api/Auth/ValidateCardNumber", request, cancellationToken));

            if (result.IsSuccess)
            {
                return Result.Success();
            }

            if (result.FailedResponse is not null)
            {
                // For error code 401 this gives "[401] ", so the final text is that prefix
                // followed by the matching message.
                string errorCodeMessage = $"[{result.FailedResponse?.ErrorCode}] ";
                // Any code not listed falls to the generic communication message. Unlike the
                // password handler, this handler also maps the wrong-card-scanned case.
                string errorMessage = result.FailedResponse?.ErrorCode switch
                {
                    401 => "Błąd autoryzacji użytkownika. Nieprawidłowe dane logowania.",
                    ErrorCode.AUTH_USER_INACTIVE => "Błąd autoryzacji użytkownika. Użytkownik jest niekatywny, skontaktuj się z administratorem systemu w celu aktywacji użytkownika.",
                    ErrorCode.AUTH_WRONG_USER_CARD_SCANNED => "Błąd autoryzacji użytkownika. Zeskanowano nieprawidłową kartę. Proszę zeskanować kartę obecnie zalogowanego użytkownika.",
                    403 => "Błąd logowania. Brak ustawień stacji roboczej.",
                    _ => "Błąd komunikacji z serwerem.",
                };

                return Result.Fail($"{errorCodeMessage}{errorMessage}", result.FailedResponse?.ErrorCode);
            }

            // Reached when the call failed without a failure response. No error code is passed, so
            // "0" appears only inside the text.
            return Result.Fail("[0] Błąd komunikacji z serwerem.");
        }
    }
}
