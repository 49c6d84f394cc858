/*
 * Renders a card form for giving a new card number to the user whose id comes from the route, and
 * is guarded by the EditUsers permission. When parameters are set, the page looks the user up
 * through the mediator to show their name. The button runs Submit, which validates the form with
 * ChangeCardModelValidator and then sends ForceChangeUserCardCommand. The render tree is built by
 * hand and captures references to the MudForm and the text field, both of which Submit uses. On
 * success the page returns to the user list; a duplicate card number is shown on the field itself,
 * and any other failure in a snackbar.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MediatR;
using Lorvomex.Detal.Server.Application.Features.Auth.Queries;
using Lorvomex.Detal.Server.Application.Features.Auth.Commands;
using Lorvomex.Detal.Server.Shared.Extensions;
using MudBlazor;
using Severity = MudBlazor.Severity;
using FluentValidation;
using Lorvomex.Detal.Server.WebApi.Pages.Users.Models;
using Lorvomex.Detal.Server.WebApi.Pages.Users.Validators;
using Lorvomex.Detal.Server.WebApi.Pages.Shared;
using Lorvomex.Detal.Server.WebApi.BlazorServices;
using Lorvomex.Detal.Server.Auth.Attributes;
using Lorvomex.Detal.Server.Shared.WellKnown;
using Lorvomex.Detal.Server.Application.Features;

namespace Lorvomex.Detal.Server.WebApi.Pages.Users;

[CookieAuthorize(Permission.EditUsers)]
[Layout(typeof(MainLayout))]
[Route("/Users/ChangeCard/{UserId:int}")]
public class ChangeCard : ComponentBase
{
    [Inject] protected IMediator Mediator { get; private set; } = null!;
    [Inject] protected ISnackbar Snackbar { get; private set; } = null!;
    [Inject] protected NavigationManager NavigationManager { get; private set; } = null!;
    [Inject] DefaultDialogService DefaultDialogService { get; set; } = null!;

    /// <summary>
    /// Bound from the {UserId:int} route segment; the int constraint keeps non-numeric paths from
    /// matching this page.
    /// </summary>
    [Parameter] public int UserId { get; set; }

    /// <summary>
    /// Created once in the constructor and passed to the MudForm as its model, so the text field's
    /// ValueChanged and Submit share the same instance.
    /// </summary>
    protected ChangeCardModel Model { get; set; }
    protected ChangeCardModelValidator ModelValidator { get; set; }

    /// <summary>
    /// Stays null if the user lookup fails, and the subtitle then shows only its label, since
    /// AddContent renders a null string as nothing.
    /// </summary>
    string userName = null!;
    /// <summary>
    /// Both this and textField are set by the reference captures in BuildRenderTree, so they are
    /// only usable after the first render.
    /// </summary>
    MudForm form = null!;

    public ChangeCard()
    {
        Model = new();
        ModelValidator = new();
    }

    protected override async Task OnParametersSetAsync()
    {
        // Runs on every parameter change, so moving to another UserId while this component stays
        // alive reloads the name.
        var userRes = await Mediator.Send(new RetrieveUserQuery(UserId));
        if (userRes.IsSuccess)
        {
            userName = userRes.Data.UserName;
        }
    }

    MudTextField<string> textField = null!;
    public async Task Submit()
    {
        // Runs the form's validation and updates IsValid; when IsValid is false, nothing is sent
        // and the field messages are the only feedback.
        await form.Validate();

        if (form.IsValid)
        {
            // Sends the route user id with the number that ValueChanged has already copied into
            // Model.
            var response = await Mediator.Send(new ForceChangeUserCardCommand(UserId) { NewCardNumber = Model.NewCardNumber });

            if (response.IsSuccess)
            {
                Snackbar.Add("Pomyślnie zmieniono numer karty", Severity.Success);
                // forceLoad false keeps navigation inside the running Blazor app instead of
                // reloading the whole page.
                NavigationManager.NavigateTo("/Users", forceLoad: false);
                return;
            }

            // This error is written onto the captured text field, with the message as its only
            // validation error, so it appears next to the input instead of in a snackbar.
            if (response.ErrorCode == ErrorCode.AUTH_CARD_NUMBER_ALREADY_USED)
            {
                // Fix for duplicate Card Number
                textField.Error = true;
                textField.ErrorText = "Numer karty jest już wykorzystany";
                textField.ErrorId = Guid.NewGuid().ToString().ToLower();
                textField.ValidationErrors = [textField.ErrorText];
                StateHasChanged();

                return;
            }

            // Reached for any other error code; the form stays open and keeps the entered number.
            Snackbar.Add("Wystąpił błąd podczas zmiany numeru karty", Severity.Error);
        }
    }

    /// <summary>
    /// Sequence numbers are fixed literals, as Blazor's diffing expects, so any added call needs
    /// its own new constant instead of a renumbering by position.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudForm>(0);
        builder.AddComponentParameter(1, "Model", Model);
        // FluentValidationExt.ValidateValue turns the validator into the form's validation
        // delegate, and ValidationDelay 0 validates each change with no wait.
        builder.AddComponentParameter(2, "Validation", FluentValidationExt.ValidateValue<ChangeCardModel>(ModelValidator));
        builder.AddComponentParameter(3, "ValidationDelay", 0);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(formContent =>
        {
            formContent.OpenComponent<MudGrid>(5);
            formContent.AddComponentParameter(6, "Justify", Justify.Center);
            formContent.AddAttribute(7, "ChildContent", (RenderFragment)(gridContent =>
            {
                gridContent.OpenComponent<MudItem>(8);
                gridContent.AddComponentParameter(9, "xs", 4);
                gridContent.AddAttribute(10, "ChildContent", (RenderFragment)(itemContent =>
                {
                    itemContent.OpenComponent<MudCard>(11);
                    itemContent.AddAttribute(12, "ChildContent", (RenderFragment)(cardContent =>
                    {
                        cardContent.OpenComponent<MudCardHeader>(13);
                        cardContent.AddAttribute(14, "CardHeaderContent", (RenderFragment)(header =>
                        {
                            header.OpenComponent<MudText>(15);
                            header.AddComponentParameter(16, "Typo", Typo.h5);
                            header.AddAttribute(17, "ChildContent", (RenderFragment)(title =>
                            {
                                title.AddMarkupContent(18, "Zmień kartę");
                            }));
                            header.CloseComponent();

                            header.OpenComponent<MudText>(19);
                            header.AddComponentParameter(20, "Typo", Typo.body2);
                            header.AddAttribute(21, "ChildContent", (RenderFragment)(subtitle =>
                            {
                                subtitle.AddMarkupContent(22, "Użytkownik: ");
                                subtitle.AddContent(23, userName);
                            }));
                            header.CloseComponent();
                        }));
                        cardContent.CloseComponent();

                        cardContent.OpenComponent<MudCardContent>(24);
                        cardContent.AddAttribute(25, "ChildContent", (RenderFragment)(content =>
                        {
                            content.OpenComponent<MudTextField<string>>(26);
                            content.AddComponentParameter(27, "Label", "Nowa karta");
                            content.AddComponentParameter(28, "Class", "mt-3");
                            // The For expression ties the field to Model.NewCardNumber, so the
                            // form's validation results for that property are shown on this field.
                            content.AddComponentParameter(29, "For", (Expression<Func<string>>)(() => Model.NewCardNumber));
                            content.AddComponentParameter(30, "InputType", InputType.Text);
                            content.AddComponentParameter(31, "Value", Model.NewCardNumber);
                            // Created with this as receiver, so each edit also re-renders
                            // ChangeCard, and the Value parameter above feeds the stored number
                            // back into the field.
                            content.AddComponentParameter(32, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => Model.NewCardNumber = value));
                            content.AddComponentReferenceCapture(33, value => textField = (MudTextField<string>)value);
                            content.CloseComponent();
                        }));
                        cardContent.CloseComponent();

                        cardContent.OpenComponent<MudCardActions>(34);
                        cardContent.AddAttribute(35, "ChildContent", (RenderFragment)(actions =>
                        {
                            actions.OpenComponent<MudButton>(36);
                            actions.AddComponentParameter(37, "Variant", Variant.Text);
                            actions.AddComponentParameter(38, "Color", Color.Primary);
                            actions.AddComponentParameter(39, "Class", "ml-auto");
                            // Submit is the click handler; because the callback's receiver is this
                            // component, it re-renders after Submit finishes.
                            actions.AddComponentParameter(40, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
                            actions.AddAttribute(41, "ChildContent", (RenderFragment)(label =>
                            {
                                label.AddContent(42, "Akceptuj");
                            }));
                            actions.CloseComponent();
                        }));
                        cardContent.CloseComponent();
                    }));
                    itemContent.CloseComponent();
                }));
                gridContent.CloseComponent();
            }));
            formContent.CloseComponent();
        }));
        // Captured on the outer MudForm; Submit dereferences form, so it depends on this capture
        // having run.
        builder.AddComponentReferenceCapture(43, value => form = (MudForm)value);
        builder.CloseComponent();
    }
}
