/*
 * Admin page that lists stored client diagnostic log bundles in a MudTable whose markup is built
 * by hand with RenderTreeBuilder. LoadBundles runs on initialisation and on each Refresh click; it
 * reads bundles from ClientDiagnosticsStorage and workstation names through MediatR, and stores
 * them in fields that the table parameters read on every render. The search text feeds Filter,
 * which matches workstation names as well as ids. Each row links to a download endpoint.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Lorvomex.Detal.Server.Auth.Attributes;
using Lorvomex.Detal.Server.Shared.WellKnown;
using Lorvomex.Detal.Server.WebApi.Diagnostics;
using Lorvomex.Detal.Server.WebApi.BlazorServices;

namespace Lorvomex.Detal.Server.WebApi.Pages.ClientDiagnostics;

[Route("/ClientDiagnostics")]
[Layout(typeof(Shared.MainLayout))]
[CookieAuthorize(Permission.ViewClientDiagnostics)]
public class ClientDiagnostics : ComponentBase
{
    /// <summary>
    /// Set only after a successful workstation query; GetWorkstationName uses it to tell a deleted
    /// workstation from names that could not be fetched.
    /// </summary>
    private bool workstationNamesLoaded;
    /// <summary>
    /// Bound to the search field; null or whitespace shows every row.
    /// </summary>
    private string? filterContent;
    private bool isLoading;

    [Inject] protected ClientDiagnosticsStorage Storage { get; private set; } = null!;
    [Inject] private DefaultDialogService DefaultDialogService { get; set; } = null!;
    [Inject] protected ISnackbar Snackbar { get; private set; } = null!;
    [Inject] protected MediatR.IMediator Mediator { get; private set; } = null!;

    protected IReadOnlyList<ClientLogBundleInfo> Bundles { get; private set; } = Array.Empty<ClientLogBundleInfo>();
    /// <summary>
    /// Not cleared when the workstation query fails, so names from an earlier successful load are
    /// still shown.
    /// </summary>
    private IReadOnlyDictionary<int, string> workstationNames = new Dictionary<int, string>();

    /// <summary>
    /// ComponentBase renders once while this task is pending, so the table first appears with
    /// Loading set.
    /// </summary>
    protected override Task OnInitializedAsync() => LoadBundles();

    /// <summary>
    /// Bundles is assigned only after the workstation query, so rows and names reach the table
    /// together. A failed query result only shows a warning and still lists the bundles, while an
    /// exception from storage or MediatR empties the list.
    /// </summary>
    private async Task LoadBundles()
    {
        isLoading = true;
        try
        {
            var bundles = Storage.ListBundles();
            var workstations = await Mediator.Send(new Application.Features.Workstations.Queries.RetrieveAllWorkstationsQuery());
            if (!workstations.IsSuccess)
            {
                workstationNamesLoaded = false;
                Snackbar.Add("Nie udało się pobrać nazw stacji roboczych.", Severity.Warning);
            }
            else
            {
                // ToDictionary throws on a duplicate Id, which the catch below turns into an empty
                // bundle list.
                workstationNames = workstations.Data.Workstations.ToDictionary(x => x.Id, x => x.MachineName);
                workstationNamesLoaded = true;
            }
            Bundles = bundles;
        }
        catch (Exception)
        {
            Bundles = Array.Empty<ClientLogBundleInfo>();
            Snackbar.Add("Nie udało się odczytać listy logów diagnostycznych.", Severity.Error);
        }
        finally
        {
            // Runs on both paths so the table's loading indicator is always cleared.
            isLoading = false;
        }
    }

    /// <summary>
    /// Matches case-insensitively on the bundle id, the numeric workstation id or the displayed
    /// name, including fallback text. Example: "12" matches workstations 12 and 112 and any bundle
    /// id containing "12".
    /// </summary>
    private bool Filter(ClientLogBundleInfo bundle)
    {
        if (string.IsNullOrWhiteSpace(filterContent))
            return true;

        return bundle.BundleId.Contains(filterContent, StringComparison.OrdinalIgnoreCase)
            || bundle.WorkstationId.ToString().Contains(filterContent, StringComparison.OrdinalIgnoreCase)
            || GetWorkstationName(bundle.WorkstationId).Contains(filterContent, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Example: for id 7 absent from the dictionary after a successful load this gives "Usunięta
    /// stacja (ID: 7)"; after a failed load it gives "Nazwa niedostępna (ID: 7)".
    /// </summary>
    private string GetWorkstationName(int workstationId)
        => workstationNames.TryGetValue(workstationId, out var name)
            ? name
            : workstationNamesLoaded
                ? $"Usunięta stacja (ID: {workstationId})"
                : $"Nazwa niedostępna (ID: {workstationId})";

    private static string DownloadUrl(ClientLogBundleInfo bundle)
        => $"/api/admin/client-diagnostics/{bundle.WorkstationId}/{bundle.BundleId}";

    /// <summary>
    /// Below 1 MiB the size is shown in KB, otherwise in MB, with one decimal in the current
    /// culture. Example: 1,572,864 bytes is 1572864 / 1024 / 1024 = 1.5 MB, while 512 bytes is 0.5
    /// KB.
    /// </summary>
    private static string FormatSize(long bytes) => bytes < 1024 * 1024
        ? $"{bytes / 1024.0:N1} KB"
        : $"{bytes / 1024.0 / 1024.0:N1} MB";

    /// <summary>
    /// Sequence numbers must stay constant for each call site so Blazor's diffing matches frames
    /// between renders. Filter is passed as a delegate, so the table applies it again on every
    /// render.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudTable<ClientLogBundleInfo>>(0);
        builder.AddComponentParameter(1, "Items", Bundles);
        builder.AddComponentParameter(2, "Dense", false);
        builder.AddComponentParameter(3, "Hover", true);
        builder.AddComponentParameter(4, "Striped", true);
        builder.AddComponentParameter(5, "Loading", isLoading);
        builder.AddComponentParameter(6, "Filter", new Func<ClientLogBundleInfo, bool>(Filter));
        builder.AddComponentParameter(7, "ToolBarContent", (RenderFragment)BuildToolBar);
        builder.AddComponentParameter(8, "HeaderContent", (RenderFragment)BuildHeader);
        builder.AddComponentParameter(9, "RowTemplate", (RenderFragment<ClientLogBundleInfo>)BuildRow);
        builder.AddComponentParameter(10, "NoRecordsContent", (RenderFragment)BuildNoRecords);
        builder.AddComponentParameter(11, "PagerContent", (RenderFragment)BuildPager);
        builder.CloseComponent();
    }

    private void BuildToolBar(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudText>(0);
        builder.AddComponentParameter(1, "Typo", Typo.h6);
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(title => title.AddMarkupContent(0, "Logi diagnostyczne klientów")));
        builder.CloseComponent();

        builder.OpenComponent<MudSpacer>(3);
        builder.CloseComponent();

        builder.OpenComponent<MudTextField<string>>(4);
        builder.AddComponentParameter(5, "Placeholder", "Szukaj");
        builder.AddComponentParameter(6, "Immediate", true);
        builder.AddComponentParameter(7, "Adornment", Adornment.Start);
        builder.AddComponentParameter(8, "AdornmentIcon", Icons.Material.Filled.Search);
        builder.AddComponentParameter(9, "IconSize", Size.Medium);
        builder.AddComponentParameter(10, "Class", "mt-0");
        builder.AddComponentParameter(11, "Value", filterContent);
        // An EventCallback created with this as receiver re-renders the component after the value
        // is stored, so with Immediate set the rows are filtered again on each keystroke.
        builder.AddComponentParameter(12, "ValueChanged", EventCallback.Factory.Create<string>(this, value => filterContent = value));
        builder.CloseComponent();

        builder.OpenComponent<MudIconButton>(13);
        builder.AddComponentParameter(14, "Icon", Icons.Material.Filled.Refresh);
        builder.AddComponentParameter(15, "Color", Color.Primary);
        // ComponentBase re-renders when the handler first yields and again when it finishes, so
        // the loading indicator shows during a refresh.
        builder.AddComponentParameter(16, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadBundles));
        builder.CloseComponent();
    }

    private void BuildHeader(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudTh>(0);
        builder.AddComponentParameter(1, "ChildContent", (RenderFragment)(cell =>
        {
            cell.OpenComponent<MudTableSortLabel<ClientLogBundleInfo>>(0);
            // Rows sort by receive time, newest first at the start.
            cell.AddComponentParameter(1, "SortBy", new Func<ClientLogBundleInfo, object>(x => x.ReceivedAtUtc));
            cell.AddComponentParameter(2, "InitialDirection", SortDirection.Descending);
            cell.AddComponentParameter(3, "ChildContent", (RenderFragment)(label => label.AddContent(0, "Odebrano")));
            cell.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudTh>(2);
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(cell => cell.AddContent(0, "Stacja robocza")));
        builder.CloseComponent();

        builder.OpenComponent<MudTh>(4);
        builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(cell => cell.AddContent(0, "Identyfikator paczki")));
        builder.CloseComponent();

        builder.OpenComponent<MudTh>(6);
        builder.AddComponentParameter(7, "ChildContent", (RenderFragment)(cell => cell.AddContent(0, "Rozmiar")));
        builder.CloseComponent();

        // An empty header cell lines up with the download column.
        builder.OpenComponent<MudTh>(8);
        builder.CloseComponent();
    }

    /// <summary>
    /// Each row closure captures its own bundle. DataLabel gives every cell its column title for
    /// MudTable's narrow-screen layout.
    /// </summary>
    private RenderFragment BuildRow(ClientLogBundleInfo bundle) => builder =>
    {
        builder.OpenComponent<MudTd>(0);
        builder.AddComponentParameter(1, "DataLabel", "Odebrano");
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(cell =>
            cell.AddContent(0, bundle.ReceivedAtUtc.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss"))));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(3);
        builder.AddComponentParameter(4, "DataLabel", "Stacja robocza");
        builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(cell =>
            cell.AddContent(0, GetWorkstationName(bundle.WorkstationId))));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(6);
        builder.AddComponentParameter(7, "DataLabel", "Identyfikator paczki");
        builder.AddComponentParameter(8, "ChildContent", (RenderFragment)(cell =>
        {
            cell.OpenElement(0, "code");
            cell.AddContent(1, bundle.BundleId);
            cell.CloseElement();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(9);
        builder.AddComponentParameter(10, "DataLabel", "Rozmiar");
        builder.AddComponentParameter(11, "ChildContent", (RenderFragment)(cell =>
            cell.AddContent(0, FormatSize(bundle.SizeBytes))));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(12);
        builder.AddComponentParameter(13, "DataLabel", "Pobierz");
        builder.AddComponentParameter(14, "Style", "text-align:right");
        builder.AddComponentParameter(15, "ChildContent", (RenderFragment)(cell =>
        {
            cell.OpenComponent<MudButton>(0);
            cell.AddComponentParameter(1, "Variant", Variant.Text);
            cell.AddComponentParameter(2, "Color", Color.Primary);
            cell.AddComponentParameter(3, "StartIcon", Icons.Material.Filled.Download);
            // The button is a plain link to the download endpoint and opens it in a new tab.
            cell.AddComponentParameter(4, "Href", DownloadUrl(bundle));
            cell.AddComponentParameter(5, "Target", "_blank");
            cell.AddComponentParameter(6, "ChildContent", (RenderFragment)(button => button.AddContent(0, "Pobierz")));
            cell.CloseComponent();
        }));
        builder.CloseComponent();
    };

    private void BuildNoRecords(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudText>(0);
        builder.AddComponentParameter(1, "ChildContent", (RenderFragment)(text => text.AddContent(0, "Brak paczek diagnostycznych.")));
        builder.CloseComponent();
    }

    private void BuildPager(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudTablePager>(0);
        // The placeholders in braces are filled in by MudTablePager with the visible range and the
        // total row count.
        builder.AddComponentParameter(1, "InfoFormat", "{first_item}-{last_item} z {all_items}");
        builder.AddComponentParameter(2, "RowsPerPageString", "Ilość wierszy:");
        builder.AddComponentParameter(3, "HorizontalAlignment", HorizontalAlignment.End);
        builder.CloseComponent();
    }
}
