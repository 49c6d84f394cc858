/*
 * Blazor page that lists labels in a MudBlazor table with search, add, edit and delete. On
 * initialization it sends a query through the mediator, maps each returned label into the nested
 * LabelModel record and stores them in LabelsList, which the render tree binds as the table's
 * items. Add and edit open the same CreateUpdateLabel dialog, edit also passing an Id, and reload
 * the list when the dialog closes without being canceled. Deletion asks for confirmation, sends a
 * delete command, reports the outcome in a snackbar and then reloads. All markup is built by hand
 * with RenderTreeBuilder calls.
 */
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Lorvomex.Detal.Server.Application.Features.Common.Commands;
using Lorvomex.Detal.Server.Application.Features.Common.Queries;
using Lorvomex.Detal.Server.Auth.Attributes;
using Lorvomex.Detal.Server.Shared.Utilty;
using Lorvomex.Detal.Server.Shared.Wrappers;
using Lorvomex.Detal.Server.WebApi.BlazorServices;

namespace Lorvomex.Detal.Server.WebApi.Pages.Labels;

[CookieAuthorize(Server.Shared.WellKnown.Permission.Access_EditorPanel)]
[Route("/Labels/")]
public class Labels : ComponentBase
{
    /// <summary>
    /// The same list instance is handed to the table's Items, and LoadLabels clears and refills it
    /// in place, so the table shows reloaded rows on the next render.
    /// </summary>
    public List<LabelModel> LabelsList { get; set; } = new();
    /// <summary>
    /// Search text written by the toolbar text field and read by Filter; it stays null until the
    /// user types, which Filter treats as matching every row.
    /// </summary>
    private string filterContent;

    [Inject] protected IMediator Mediator { get; private set; }
    [Inject] private DefaultDialogService DefaultDialogService { get; set; }
    [Inject] protected IDialogService DialogService { get; private set; }
    [Inject] protected ISnackbar Snackbar { get; private set; }

    protected override Task OnInitializedAsync()
    {
        // Blazor re-renders once this task completes, so the table fills in after the query
        // returns.
        return LoadLabels();
    }

    private async Task LoadLabels()
    {
        // Clearing before the query means a failed query leaves the table empty rather than
        // showing the previous rows.
        LabelsList.Clear();

        IResult<RetrieveAllLabelsQuery.Response> responseLabels = await Mediator.Send(new RetrieveAllLabelsQuery());

        // On failure the method returns with an empty list and shows no message.
        if (!responseLabels.IsSuccess)
            return;

        // The enum type is turned into its description text here, and that text is what the Type
        // column shows and what Filter searches.
        foreach (RetrieveAllLabelsQuery.Response.Label? responseLabel in responseLabels.Data.Labels)
        {
            LabelsList.Add(
                new LabelModel(
                    responseLabel.Id,
                    responseLabel.TypeOfLabel.GetDescription(),
                    responseLabel.Name,
                    responseLabel.Dpi,
                    responseLabel.Height,
                    responseLabel.Width
                ));
        }
    }

    private async Task OpenAddLabelDialog()
    {
        var parameters = new DialogParameters { { "Title", "Dodaj etykietę" } };
        var dialog = await DialogService.ShowAsync<CreateUpdateLabel>("Dodaj etykietę", parameters);
        var result = await dialog.Result;
        // A null result or a canceled dialog skips the reload, so closing without saving leaves
        // the table as it is.
        if (result is not null && result.Canceled is false)
        {
            await LoadLabels();
        }
    }

    private async Task OpenEditLabelDialog(int id)
    {
        // Passing Id is what separates editing from adding; OpenAddLabelDialog sends only Title.
        var parameters = new DialogParameters
        {
            { "Id", id },
            { "Title", "Edytuj etykietę" }
        };

        var dialog = await DialogService.ShowAsync<CreateUpdateLabel>("Edytuj etykietę", parameters);
        var result = await dialog.Result;
        if (result is not null && result.Canceled is false)
        {
            await LoadLabels();
        }
    }

    private async Task ConfirmDeleteLabel(int id)
    {
        var result = await DialogService.ShowMessageBox(
            "Potwierdzenie", "Na pewno chcesz usunąć tę etykietę?",
            yesText: "Usuń", cancelText: "Anuluj");

        // ShowMessageBox returns a nullable bool, so comparing with true treats both the cancel
        // button and a dismissed box as "do not delete".
        if (result == true)
        {
            await DeleteLabel(id);
            // The reload runs whether or not the delete succeeded, so the table always reflects
            // the server state after the attempt.
            await LoadLabels();
        }
    }

    private async Task DeleteLabel(int id)
    {
        IResult deleteLabelResult = await Mediator.Send(new DeleteLabelCommand(id));
        if (!deleteLabelResult.IsSuccess)
        {
            Snackbar.Add("Nie udało się usunąć etykiety.", Severity.Error);
            return;
        }

        Snackbar.Add("Pomyślnie usunięto etykietę", Severity.Success);
    }

    /// <summary>
    /// The table calls this per item; for example, filterContent "a4" matches a Name of "Etykieta
    /// A4" because the comparison ignores case.
    /// </summary>
    private bool Filter(LabelModel label)
    {
        if (string.IsNullOrWhiteSpace(filterContent))
        {
            return true;
        }

        if (label.Name.Contains(filterContent, StringComparison.InvariantCultureIgnoreCase))
        {
            return true;
        }

        // TypeOfLabel is coalesced to an empty string, so a label without a description is matched
        // only by its name.
        if ((label.TypeOfLabel ?? string.Empty).Contains(filterContent, StringComparison.InvariantCultureIgnoreCase))
        {
            return true;
        }

        return false;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        // Each RenderFragment gets its own builder, so sequence numbers inside the lambda may
        // reuse or continue the outer numbering independently.
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Etykiety")));
        builder.CloseComponent();

        builder.OpenComponent<MudPaper>(3);
        builder.AddAttribute(4, "Class", "pa-4");
        builder.AddAttribute(5, "ChildContent", (RenderFragment)BuildPaperContent);
        builder.CloseComponent();
    }

    private void BuildPaperContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(0);
        builder.AddAttribute(1, "Color", Color.Primary);
        builder.AddAttribute(2, "StartIcon", Icons.Material.Filled.Add);
        // Creating the callback with this as receiver makes the component re-render after the
        // handler finishes, so the reloaded list appears.
        builder.AddAttribute(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenAddLabelDialog));
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(button => button.AddContent(5, "Dodaj")));
        builder.CloseComponent();

        builder.OpenComponent<MudTable<LabelModel>>(6);
        builder.AddAttribute(7, "Items", LabelsList);
        builder.AddAttribute(8, "Hover", true);
        builder.AddAttribute(9, "Dense", true);
        builder.AddAttribute(10, "Striped", true);
        builder.AddAttribute(11, "Elevation", 0);
        // Filter is passed as a delegate, so the table evaluates it on each render against the
        // current filterContent.
        builder.AddAttribute(12, "Filter", new Func<LabelModel, bool>(Filter));
        builder.AddAttribute(13, "ToolBarContent", (RenderFragment)BuildToolBarContent);
        builder.AddAttribute(14, "ColGroup", (RenderFragment)BuildColGroup);
        builder.AddAttribute(15, "HeaderContent", (RenderFragment)BuildHeaderContent);
        builder.AddAttribute(16, "RowTemplate", (RenderFragment<LabelModel>)BuildRowTemplate);
        builder.AddAttribute(17, "PagerContent", (RenderFragment)BuildPagerContent);
        builder.CloseComponent();
    }

    private void BuildToolBarContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudText>(0);
        builder.AddAttribute(1, "Typo", Typo.h6);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(text => text.AddContent(3, "Lista etykiet")));
        builder.CloseComponent();

        builder.OpenComponent<MudSpacer>(4);
        builder.CloseComponent();

        builder.OpenComponent<MudTextField<string>>(5);
        builder.AddAttribute(6, "Placeholder", "Szukaj");
        // Immediate makes ValueChanged fire on each keystroke instead of on blur, and because the
        // callback targets this, every change re-renders and re-filters the table.
        builder.AddAttribute(7, "Immediate", true);
        builder.AddAttribute(8, "Adornment", Adornment.Start);
        builder.AddAttribute(9, "AdornmentIcon", Icons.Material.Filled.Search);
        builder.AddAttribute(10, "IconSize", Size.Medium);
        builder.AddAttribute(11, "Class", "mt-0");
        builder.AddAttribute(12, "Value", filterContent);
        builder.AddAttribute(13, "ValueChanged", EventCallback.Factory.Create<string>(this, value => filterContent = value));
        builder.CloseComponent();
    }

    private void BuildColGroup(RenderTreeBuilder builder)
    {
        // Seven columns to match the seven header and row cells; the widths add up to 100%.
        builder.AddMarkupContent(0,
            "<col style=\"width: 5%;\">" +
            "<col style=\"width: 25%;\">" +
            "<col style=\"width: 15%;\">" +
            "<col style=\"width: 10%;\">" +
            "<col style=\"width: 15%;\">" +
            "<col style=\"width: 15%;\">" +
            "<col style=\"width: 15%;\">");
    }

    private void BuildHeaderContent(RenderTreeBuilder builder)
    {
        // Sequences step by 10 because AddHeaderCell uses sequence, sequence + 1 and sequence + 2,
        // leaving room without collisions.
        AddHeaderCell(builder, 0, "ID");
        AddHeaderCell(builder, 10, "Nazwa");
        AddHeaderCell(builder, 20, "Typ");
        AddHeaderCell(builder, 30, "DPI");
        AddHeaderCell(builder, 40, "Szerokość");
        AddHeaderCell(builder, 50, "Wysokość");
        AddHeaderCell(builder, 60, "Akcje");
    }

    private static void AddHeaderCell(RenderTreeBuilder builder, int sequence, string text)
    {
        builder.OpenComponent<MudTh>(sequence);
        // The text is added in the cell's child builder, so sequence + 2 only needs to be unique
        // within that fragment.
        builder.AddAttribute(sequence + 1, "ChildContent", (RenderFragment)(cell => cell.AddContent(sequence + 2, text)));
        builder.CloseComponent();
    }

    /// <summary>
    /// Returns a fragment that closes over context, so each row's edit and delete buttons capture
    /// that row's own Id.
    /// </summary>
    private RenderFragment BuildRowTemplate(LabelModel context) => builder =>
    {
        // Data cells occupy sequences 0 to 53 (each uses four), so the actions cell starts at 60.
        AddDataCell(builder, 0, "ID", context.Id);
        AddDataCell(builder, 10, "Nazwa", context.Name);
        AddDataCell(builder, 20, "Typ", context.TypeOfLabel);
        AddDataCell(builder, 30, "DPI", context.Dpi);
        // Width is placed before Height to line up with the Szerokość then Wysokość header order,
        // even though LabelModel declares Height first.
        AddDataCell(builder, 40, "Szerokość", context.Width);
        AddDataCell(builder, 50, "Wysokość", context.Height);

        builder.OpenComponent<MudTd>(60);
        builder.AddAttribute(61, "ChildContent", (RenderFragment)(cell =>
        {
            cell.OpenComponent<MudIconButton>(62);
            cell.AddAttribute(63, "Icon", Icons.Material.Filled.Edit);
            cell.AddAttribute(64, "Color", Color.Primary);
            cell.AddAttribute(65, "Size", Size.Small);
            cell.AddAttribute(66, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenEditLabelDialog(context.Id)));
            cell.AddAttribute(67, "Title", "Edytuj");
            cell.CloseComponent();

            cell.OpenComponent<MudIconButton>(68);
            cell.AddAttribute(69, "Icon", Icons.Material.Filled.Delete);
            cell.AddAttribute(70, "Color", Color.Error);
            cell.AddAttribute(71, "Size", Size.Small);
            cell.AddAttribute(72, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ConfirmDeleteLabel(context.Id)));
            cell.AddAttribute(73, "Title", "Usuń");
            cell.CloseComponent();
        }));
        builder.CloseComponent();
    };

    /// <summary>
    /// The value is boxed as object and AddContent renders its string form, which lets both ints
    /// and strings go through one helper.
    /// </summary>
    private static void AddDataCell(RenderTreeBuilder builder, int sequence, string dataLabel, object value)
    {
        builder.OpenComponent<MudTd>(sequence);
        builder.AddAttribute(sequence + 1, "DataLabel", dataLabel);
        // DataLabel gives the cell a caption that MudTable shows when the table collapses into
        // stacked rows on narrow screens.
        builder.AddAttribute(sequence + 2, "ChildContent", (RenderFragment)(cell => cell.AddContent(sequence + 3, value)));
        builder.CloseComponent();
    }

    private void BuildPagerContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudTablePager>(0);
        // The placeholders are filled in by MudTablePager with the visible range and the filtered
        // item count.
        builder.AddAttribute(1, "InfoFormat", "{first_item}-{last_item} z {all_items}");
        builder.AddAttribute(2, "RowsPerPageString", "Ilość wierszy:");
        builder.CloseComponent();
    }

    /// <summary>
    /// Display model for one table row; TypeOfLabel holds the enum's description text rather than
    /// the enum value.
    /// </summary>
    public record LabelModel(
        int Id,
        string TypeOfLabel,
        string Name,
        int Dpi,
        int Height,
        int Width
    );
}
