/*
 * Dialog where the user enters a licence key for the given Nip, which is sent as an
 * UpdateLicenceCommand through MediatR. The form is built by hand in BuildRenderTree. It is an
 * EditForm bound to the component itself, which runs DataAnnotations validation on LicenceKey, and
 * only a valid submit calls Save. Save shows an invalid-licence error inline on the captured text
 * field and keeps the dialog open. Any other failure shows a snackbar and cancels the dialog,
 * while success closes it with a true result.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;

using MediatR;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;

using MudBlazor;

using Lorvomex.Detal.Server.Application.Features.Auth.Commands;
using Lorvomex.Detal.Server.WebApi.BlazorServices;
using Lorvomex.Detal.Server.Application.Features;

namespace Lorvomex.Detal.Server.WebApi.Pages.Licence;

public class ChangeLicence : ComponentBase
{
    /// <summary>
    /// Assigned by the reference capture in BuildRenderTree once the dialog has rendered; Save
    /// writes error state into it, so Save depends on that first render having happened.
    /// </summary>
    private MudTextField<string> textField = null!;

    [Inject]
    protected IMediator Mediator { get; private set; } = null!;

    [CascadingParameter]
    public MudDialogInstance MudDialog { get; set; } = null!;

    [Inject]
    private DefaultDialogService DefaultDialogService { get; set; } = null!;

    [Inject]
    protected ISnackbar Snackbar { get; private set; } = null!;

    /// <summary>
    /// Checked by the DataAnnotationsValidator inside the form, so a null or empty key blocks
    /// OnValidSubmit and Save is never reached with it.
    /// </summary>
    [Required(ErrorMessage = "Pole 'Klucz licencji' jest wymagane", AllowEmptyStrings = false)]
    public string LicenceKey { get; set; } = null!;

    [Parameter]
    public string? Nip { get; set; }

    public async Task Save()
    {
	var result = await Mediator.Send(new UpdateLicenceCommand(LicenceKey, Nip));
	if (!result.IsSuccess)
	{
	    // An invalid licence is reported under the field instead of closing the dialog, so the
	    // user can correct the key and submit again.
	    if (result.ErrorCode == ErrorCode.AUTH_INVALID_LICENCE)
	    {
		textField.Error = true;
		textField.ErrorText = result.Messages.First();
		textField.ErrorId = Guid.NewGuid().ToString().ToLower();
		textField.ValidationErrors = new List<string>() { textField.ErrorText };
		// The error state was set directly on the child component, so a re-render is requested
		// before returning.
		StateHasChanged();
		return;
	    }
	}

	if (!result.IsSuccess)
	{
	    Snackbar.Add($"{result.Messages.First()}", Severity.Error);
	    MudDialog.Cancel();
	}
	else
	{
	    Snackbar.Add($"Pomyślnie zaktualizowano klucz licencji", Severity.Success);
	    MudDialog.Close(DialogResult.Ok(true));
	}
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
	builder.OpenComponent<EditForm>(0);
	// The model is this component, so validation attributes on its own properties, such as
	// LicenceKey, drive the form.
	builder.AddAttribute(1, "Model", this);
	builder.AddAttribute(2, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, new Func<Task>(Save)));
	builder.AddAttribute(3, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder =>
	{
	    formBuilder.OpenComponent<DataAnnotationsValidator>(4);
	    formBuilder.CloseComponent();
	    formBuilder.OpenComponent<MudBlazor.MudDialog>(6);
	    formBuilder.AddAttribute(7, "DialogContent", (RenderFragment)(contentBuilder =>
	    {
		contentBuilder.OpenComponent<MudText>(8);
		contentBuilder.AddAttribute(9, "ChildContent", (RenderFragment)(textBuilder =>
		{
		    textBuilder.AddContent(10, "Nip: ");
		    textBuilder.AddContent(11, Nip);
		}));
		contentBuilder.CloseComponent();
		contentBuilder.OpenComponent<MudTextField<string>>(13);
		contentBuilder.AddAttribute(14, "For", (Expression<Func<string>>)(() => LicenceKey));
		contentBuilder.AddAttribute(15, "Label", "Klucz");
		contentBuilder.AddAttribute(16, "Variant", Variant.Text);
		contentBuilder.AddAttribute(17, "Lines", 4);
		contentBuilder.AddAttribute(18, "Value", LicenceKey);
		contentBuilder.AddAttribute(19, "ValueChanged", EventCallback.Factory.Create<string>(this, value => LicenceKey = value));
		contentBuilder.AddComponentReferenceCapture(20, reference => textField = (MudTextField<string>)reference);
		contentBuilder.CloseComponent();
	    }));
	    formBuilder.AddAttribute(21, "DialogActions", (RenderFragment)(actionsBuilder =>
	    {
		actionsBuilder.OpenComponent<MudButton>(22);
		actionsBuilder.AddAttribute(23, "ButtonType", ButtonType.Submit);
		actionsBuilder.AddAttribute(24, "Class", "gap-4");
		actionsBuilder.AddAttribute(25, "Color", Color.Primary);
		actionsBuilder.AddAttribute(26, "Variant", Variant.Text);
		actionsBuilder.AddAttribute(27, "ChildContent", (RenderFragment)(buttonBuilder => buttonBuilder.AddContent(28, "Aktualizuj")));
		actionsBuilder.CloseComponent();
	    }));
	    formBuilder.CloseComponent();
	}));
	builder.CloseComponent();
    }
}
