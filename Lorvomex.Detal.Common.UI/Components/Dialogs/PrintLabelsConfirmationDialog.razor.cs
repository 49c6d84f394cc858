/*
 * Shows a dialog that loads label templates through MediatR, lets the user pick one and prints
 * labels for the given product ids and quantity through the label printer service. On
 * initialization the templates fill labelsList and the first one is preselected. If the query
 * fails or returns no templates, the dialog shows a message and closes itself. Submitting the form
 * runs Submit, which shows a loading overlay while printing and closes the dialog whether printing
 * succeeds or fails. model.IdLabel is the state shared between the hand-built select and Submit.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using MudBlazor;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.UI.Interfaces;
using Lorvomex.Detal.Server.Application.Features.Common.Queries;
using Lorvomex.Detal.Server.Shared.Utilty;
using static Lorvomex.Detal.Server.Application.Features.Common.Queries.RetrieveAllLabelsQuery;

namespace Lorvomex.Detal.Common.UI.Components.Dialogs;

public class PrintLabelsConfirmationDialog : ComponentBase
{
    /// <summary>
    /// Cascaded by the hosting dialog provider; load failure, submit and cancel all close the
    /// dialog through this instance.
    /// </summary>
    [CascadingParameter] private MudDialogInstance MudDialog { get; set; }
    [Parameter] public string Title { get; set; } = "Potwierdzenie wydruku etykiet";
    [Parameter] public int Quantity { get; set; }
    /// <summary>
    /// ProductIds and Quantity are passed unchanged to PrintProductLabels; this component does not
    /// check them.
    /// </summary>
    [Parameter] public List<int> ProductIds { get; set; } = new();

    [Inject] private IReceiptQueueService ReceiptQueue { get; set; }
    [Inject] private IOSKService OSKService { get; set; }
    [Inject] private INavigationService NavigationService { get; set; }
    [Inject] private IWaiterService WaiterService { get; set; }
    [Inject] private IDialogMessageService DialogMessageService { get; set; }
    [Inject] private MediatR.IMediator Mediator { get; set; }
    [Inject] private Common.UI.Interfaces.IBarcodeScannerService BarcodeScanner { get; set; }
    [Inject] public Lorvomex.Detal.Common.Infrastructure.Services.LabelPrinterService.ILabelPrinterService LabelPrinterService { get; set; }
    [Inject] private Common.UI.Interfaces.IWebApplicationStyleSupplier StyleSupplier { get; set; }
    [Inject] public ILogger<PrintLabelsConfirmationDialog> Logger { get; set; }

    /// <summary>
    /// Holds the chosen template id: the select writes it and Submit reads it. IdLabel stays 0
    /// until templates load.
    /// </summary>
    private PrintModel model = new PrintModel();
    public record ObjectLabelModel(int Id, string TypeOfLabel, string Name, int Dpi, int Height, int Width);
    /// <summary>
    /// Filled by RetrieveAllLabels and read on every render to build the select's options.
    /// </summary>
    List<ObjectLabelModel> labelsList { get; } = new();
    private bool isLoading;

    protected override async Task OnInitializedAsync()
    {
        await RetrieveAllLabels();

        // Re-renders so the select shows the loaded options and the preselected id.
        StateHasChanged();
    }

    private async Task RetrieveAllLabels()
    {
        try
        {
            var result = await Mediator.Send(new RetrieveAllLabelsQuery());

            // A failed query and an empty template list both end in a message and a closed dialog,
            // so the form is not left open without options.
            if (!result.IsSuccess)
            {
                await DialogMessageService.Message("Nie udało się pobrać etykiet.");
                MudDialog.Close();
                return;
            }

            if (result.Data.Labels.Count == 0)
            {
                await DialogMessageService.Message("Nie znaleziono żadnych szablonów etykiet.");
                MudDialog.Close();
                return;
            }

            foreach (var item in result.Data.Labels)
            {
                // TypeOfLabel is stored as its description text, but the select uses only Id and
                // Name.
                labelsList.Add(new(item.Id, item.TypeOfLabel.GetDescription()!, item.Name!, item.Dpi, item.Height, item.Width));
            }

            // Preselects the first template so Submit has a real id even if the user never opens
            // the select; e.g. templates with ids 7 and 9 give IdLabel 7.
            if (labelsList.Count > 0)
            {
                model.IdLabel = labelsList[0].Id;
            }
        }
        catch (Exception ex)
        {
            // An exception is only logged here, so the dialog stays open with an empty select and
            // IdLabel 0.
            Logger.LogError(ex, "Błąd podczas pobierania wszystkich etykiet");
        }
    }

    public class PrintModel
    {
        /// <summary>
        /// On a non-nullable int, Required is satisfied by any value, including 0.
        /// </summary>
        [Required]
        public int IdLabel { get; set; }
    }

    async Task Submit()
    {
        try
        {
            // Setting isLoading and re-rendering before the await makes the overlay visible while
            // the print call runs.
            isLoading = true;
            StateHasChanged();

            await LabelPrinterService.PrintProductLabels(model.IdLabel, ProductIds, Quantity);

            MudDialog.Close();
        }
        catch (Exception ex)
        {
            // On any print exception the dialog is closed first, then the message pointing to the
            // label printer settings is shown.
            MudDialog.Close();
            await DialogMessageService.Message("Nie udało się wydrukować etykiet, sprawdź ustawienia drukarki do etykiet.");
        }
        finally
        {
            // Runs after both paths, so the overlay is hidden even though the dialog has already
            // been closed.
            isLoading = false;
            StateHasChanged();
        }
    }

    void Cancel()
    {
        MudDialog.Close();
    }

    /// <summary>
    /// The tree is built by hand with fixed sequence numbers per source position so Blazor's
    /// diffing can match frames across renders; the option loop reuses 32 to 35 for every item.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<EditForm>(0);
        builder.AddComponentParameter(1, "Model", model);
        // EditForm calls Submit only after validation of model passes; the submit-type button
        // below triggers it.
        builder.AddComponentParameter(2, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, new Func<Task>(Submit)));
        builder.AddAttribute(3, "ChildContent", (RenderFragment<EditContext>)(context => form =>
        {
            form.OpenComponent<MudBlazor.MudDialog>(4);
            form.AddAttribute(5, "TitleContent", (RenderFragment)(title =>
            {
                title.OpenComponent<MudText>(6);
                title.AddComponentParameter(7, "Typo", Typo.h6);
                title.AddAttribute(8, "ChildContent", (RenderFragment)(text => text.AddContent(9, Title)));
                title.CloseComponent();
            }));
            form.AddAttribute(10, "DialogContent", (RenderFragment)(content =>
            {
                content.OpenComponent<MudOverlay>(11);
                // Bound to isLoading, so the overlay and spinner cover the content only while
                // Submit is printing.
                content.AddComponentParameter(12, "Visible", isLoading);
                content.AddComponentParameter(13, "DarkBackground", true);
                content.AddComponentParameter(14, "Absolute", false);
                content.AddAttribute(15, "ChildContent", (RenderFragment)(overlay =>
                {
                    overlay.OpenComponent<MudProgressCircular>(16);
                    overlay.AddComponentParameter(17, "Color", Color.Secondary);
                    overlay.AddComponentParameter(18, "Indeterminate", true);
                    overlay.CloseComponent();
                }));
                content.CloseComponent();
                content.AddMarkupContent(19, "\r\n            ");
                content.OpenComponent<MudGrid>(20);
                content.AddAttribute(21, "ChildContent", (RenderFragment)(grid =>
                {
                    grid.OpenComponent<MudItem>(22);
                    grid.AddComponentParameter(23, "xs", 12);
                    grid.AddAttribute(24, "ChildContent", (RenderFragment)(gridItem =>
                    {
                        gridItem.OpenComponent<MudSelect<int>>(25);
                        gridItem.AddComponentParameter(26, "Label", "Etykieta");
                        gridItem.AddComponentParameter(27, "Color", Color.Primary);
                        gridItem.AddComponentParameter(28, "Placeholder", "Etykieta");
                        // Value and ValueChanged together form a manual two-way binding to
                        // model.IdLabel.
                        gridItem.AddComponentParameter(29, "Value", model.IdLabel);
                        gridItem.AddComponentParameter(30, "ValueChanged", EventCallback.Factory.Create<int>(this, (Action<int>)(value => model.IdLabel = value)));
                        gridItem.AddAttribute(31, "ChildContent", (RenderFragment)(select =>
                        {
                            // One option per loaded template, with the template Id as value and
                            // its Name as the shown text.
                            foreach (var item in labelsList)
                            {
                                select.OpenComponent<MudSelectItem<int>>(32);
                                select.AddComponentParameter(33, "Value", item.Id);
                                select.AddAttribute(34, "ChildContent", (RenderFragment)(option => option.AddContent(35, item.Name)));
                                select.CloseComponent();
                            }
                        }));
                        gridItem.CloseComponent();
                    }));
                    grid.CloseComponent();
                }));
                content.CloseComponent();
            }));
            form.AddAttribute(36, "DialogActions", (RenderFragment)(actions =>
            {
                actions.OpenComponent<MudButton>(37);
                // Cancel closes the dialog without printing.
                actions.AddComponentParameter(38, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(Cancel)));
                actions.AddComponentParameter(39, "Variant", Variant.Filled);
                actions.AddAttribute(40, "ChildContent", (RenderFragment)(text => text.AddContent(41, "Anuluj")));
                actions.CloseComponent();
                actions.AddMarkupContent(42, "\r\n            ");
                actions.OpenComponent<MudButton>(43);
                actions.AddComponentParameter(44, "Variant", Variant.Filled);
                // Submit type makes this button submit the enclosing EditForm instead of using an
                // OnClick handler.
                actions.AddComponentParameter(45, "ButtonType", ButtonType.Submit);
                actions.AddComponentParameter(46, "Color", Color.Primary);
                actions.AddAttribute(47, "ChildContent", (RenderFragment)(text => text.AddContent(48, "Drukuj")));
                actions.CloseComponent();
            }));
            form.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
