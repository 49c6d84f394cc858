/*
 * Collects a tax or personal identifier for a receipt, validates it and hands it to the parent
 * through a callback. The validator sends null or input of at most 10 characters to the NIP check,
 * and longer input to the PESEL check. Exceptions from either check become validation failures.
 * Submit runs the form's validation before invoking OnSubmitClick, then clears the model so the
 * next entry starts empty.
 */
using FluentValidation;

using MediatR;

using Microsoft.AspNetCore.Components;

using MudBlazor;

using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.UI.Icons;
using Lorvomex.Detal.Common.UI.Interfaces;
using Lorvomex.Detal.Server.Shared.Extensions;
using Lorvomex.Detal.Server.Shared.Utilty;

namespace Lorvomex.Detal.Common.UI.Components.Drawer;

public class AddNipModel
{
    public string? CompanyNIP { get; set; }

}

public class AddNipValidator : AbstractValidator<AddNipModel>
{
    public AddNipValidator()
    {
        RuleFor(x => x.CompanyNIP).Custom(validateNipOrPesel);
    }

    private void validateNipOrPesel(string? nip, ValidationContext<AddNipModel> context)
    {
        // An ArgumentNullException or ArgumentException thrown by either check becomes a failure
        // carrying the exception's message instead of escaping the validator.
        try
        {
            // Null and inputs of up to 10 characters take the NIP branch; an 11-character value
            // goes to the PESEL check instead.
            if (nip is null || nip.Length <= 10)
            {
                if (!NIP.IsValid(nip))
                    context.AddFailure("Podany NIP jest nieprawidłowy");
            }
            else if (!PESEL.IsValid(nip))
            {
                context.AddFailure("Podany numer PESEL jest nieprawidłowy");
            }
        }
        catch (ArgumentNullException e)
        {
            context.AddFailure(e.Message);
        }
        catch (ArgumentException e)
        {
            context.AddFailure(e.Message);
        }
    }
}

public partial class AddNIPToReceipt : ComponentBase
{
    private MudForm form = null!;
    [Parameter] public EventCallback<string> OnSubmitClick { get; set; }
    [Parameter] public EventCallback         OnCloseClick  { get; set; }

    [Inject] private IReceiptQueueService         ReceiptQueue         { get; set; } = null!;
    [Inject] private IOSKService                  OSKService           { get; set; } = null!;
    [Inject] private INavigationService           NavigationService    { get; set; } = null!;
    [Inject] private IWaiterService               WaiterService        { get; set; } = null!;
    [Inject] private IDialogMessageService        DialogMessageService { get; set; } = null!;
    [Inject] private IMediator                    Mediator             { get; set; } = null!;
    [Inject] private IBarcodeScannerService       BarcodeScanner       { get; set; } = null!;
    [Inject] private IWebApplicationStyleSupplier StyleSupplier        { get; set; } = null!;

    public            AddNipModel            Model         { get; } = new();
    public            AddNipValidator        Validator     { get; } = new();

    public async Task Submit()
    {
        await form.Validate();
        if (form.IsValid)
        {
            await OnSubmitClick.InvokeAsync(Model.CompanyNIP);
            // The field is cleared only after the callback completes, so the parent receives the
            // value first; when validation fails, the typed input is kept.
            Model.CompanyNIP = null;
        }
    }

    public async Task Close()
    {
        await OnCloseClick.InvokeAsync();
    }
}
