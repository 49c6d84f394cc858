/*
 * Checks through MediatR queries that the logged-in workstation can use an additional payment
 * method or gift cards. On failure it shows the user a message matching the returned error code
 * and returns false. On success it returns true without showing anything. Both methods follow the
 * same pattern: send the query, map the error code to a Polish message, show it and report the
 * result.
 */
using MediatR;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.UI.Interfaces;
using Lorvomex.Detal.Server.Application.Features.Common.Queries;
using Lorvomex.Detal.Server.Application.Features;

namespace Lorvomex.Detal.Common.UI.Services;

internal class WorkstationConfigurationService : IWorkstationConfigurationService
{
    private IMediator mediator;
    private IDialogMessageService dialogMessageService;

    public WorkstationConfigurationService(IMediator Mediator, IDialogMessageService DialogMessageService) 
    {
        mediator = Mediator;
        dialogMessageService = DialogMessageService;
    }

    public async Task<bool> VerifyAdditionalPaymentConfiguration(int additionalPaymentMethod)
    {
        // The method id is passed unchanged in the query, and this class does no checking of its
        // own.
        var verificationResult = await mediator.Send(new CheckAdditionalPaymentConfigurationQuery(additionalPaymentMethod));

        if (verificationResult.IsSuccess)
            return true;

        // The literal 401 is matched next to the named codes and gets the "workstation not found"
        // message. Any code not listed falls to the generic unexpected-error message.
        var question = verificationResult.ErrorCode switch
        {
            401 => "Nie odnaleziono stacji roboczej.",
            ErrorCode.ADDITIONAL_PAYMENT_CONFIGURATION_DISABLED => "Konfiguracja dodatkowej metody płatności została wyłączona.",
            ErrorCode.ADDITIONAL_PAYMENT_CONFIGURATION_NOT_FOUND => "Konfiguracja dodatkowej metody płatności nie została odnaleziona.",
            ErrorCode.ADDITIONAL_PAYMENT_CONFIGURATION_SETTINGS_NOT_FOUND => "Nie skonfigurowano ustawień dodatkowej metody płatności dla zalogowanej stacji roboczej. Operacja niemożliwa.",
            _ => "Wystąpił nieoczekiwany błąd podczas pobierania konfiguracji dodatkowej metody płatności.",
        };
        // The message is awaited, so the caller gets false only after the dialog finishes.
        await dialogMessageService.Message(question);
        return false;
    }

    public async Task<bool> VerifyGiftCardConfiguration()
    {
        var verificationResult = await mediator.Send(new CheckGiftCardConfigurationQuery());

        if (verificationResult.IsSuccess)
            return true;

        // Same mapping as for additional payments, with gift-card messages. 401 again means the
        // workstation was not found.
        var question = verificationResult.ErrorCode switch
        {
            401 => "Nie odnaleziono stacji roboczej.",
            ErrorCode.GIFT_CARD_CONFIGURATION_DISABLED => "Konfiguracja kart podarunkowych została wyłączona.",
            ErrorCode.GIFT_CARD_CONFIGURATION_NOT_FOUND => "Konfiguracja karty podarunkowej nie została odnaleziona.",
            ErrorCode.GIFT_CARD_CONFIGURATION_SETTINGS_NOT_FOUND => "Nie skonfigurowano ustawień karty podarunkowej dla zalogowanej stacji roboczej. Operacja niemożliwa.",
            _ => "Wystąpił nieoczekiwany błąd podczas pobierania konfiguracji karty podarunkowej.",
        };
        // As above, false is returned only after the message has been shown.
        await dialogMessageService.Message(question);
        return false;
    }
}
