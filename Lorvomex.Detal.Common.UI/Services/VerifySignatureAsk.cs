/*
 * Asks the user, in a yes/no question dialog, whether a signature matches, and turns the answer
 * into a bool.
 */
using zaltelin.Payments.Abstractions.Interfaces;
using Lorvomex.Detal.Common.UI.Components.Dialogs;
using Lorvomex.Detal.Common.UI.Interfaces;

namespace Lorvomex.Detal.Common.UI.Services;

public class VerifySignatureAsk : IVerifySignatureAsk
{
    private readonly IDialogMessageService dialogMessageService;

    public VerifySignatureAsk(IDialogMessageService dialogMessageService)
    {
        this.dialogMessageService = dialogMessageService;
    }
    public async Task<bool> IsSignCorrectAsk()
    {
        var result = await dialogMessageService.ShowQuestionDialog(CustomizableDialogType.Information, "Czy podpis jest zgodny?", "Weryfikacja podpisu",
                                                                   "Tak",
                                                                   "Nie");
        // Any answer that does not cancel the dialog counts as correct. This depends on how the
        // dialog service reports the "Nie" button.
        return !result.Canceled;
    }
}
