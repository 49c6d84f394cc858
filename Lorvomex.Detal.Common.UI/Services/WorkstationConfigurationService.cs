using MediatR;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.UI.Interfaces;
using Lorvomex.Detal.Server.Application.Features.Common.Queries;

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
        var verificationResult = await mediator.Send(new CheckAdditionalPaymentConfigurationQuery(additionalPaymentMethod));

        if (verificationResult.IsSuccess)
            return true;

        var question = verificationResult.ErrorCode switch
        {
            401 => "Nie odnaleziono stacji roboczej.",
            70409 => "Konfiguracja dodatkowej metody płatności została wyłączona.",
            70404 => "Konfiguracja dodatkowej metody płatności nie została odnaleziona.",
            71404 => "Nie skonfigurowano ustawień dodatkowej metody płatności dla zalogowanej stacji roboczej. Operacja niemożliwa.",
            _ => "Wystąpił nieoczekiwany błąd podczas pobierania konfiguracji dodatkowej metody płatności.",
        };
        await dialogMessageService.Message(question);
        return false;
    }

    public async Task<bool> VerifyGiftCardConfiguration()
    {
        var verificationResult = await mediator.Send(new CheckGiftCardConfigurationQuery());

        if (verificationResult.IsSuccess)
            return true;

        var question = verificationResult.ErrorCode switch
        {
            401 => "Nie odnaleziono stacji roboczej.",
            72409 => "Konfiguracja kart podarunkowych została wyłączona.",
            72404 => "Konfiguracja karty podarunkowej nie została odnaleziona.",
            73404 => "Nie skonfigurowano ustawień karty podarunkowej dla zalogowanej stacji roboczej. Operacja niemożliwa.",
            _ => "Wystąpił nieoczekiwany błąd podczas pobierania konfiguracji karty podarunkowej.",
        };
        await dialogMessageService.Message(question);
        return false;
    }
}
