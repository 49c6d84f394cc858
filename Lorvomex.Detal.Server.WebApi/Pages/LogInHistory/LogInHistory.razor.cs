/*
 * Page restricted by CookieAuthorize to the Hr permission that lists user log-in events in a
 * MudTable for a chosen date range. Show sends RetrieveUserLogInHistoryQuery through MediatR and
 * maps each returned history entry into a LogInHistoryModel that holds display-ready strings. It
 * runs once on initialisation and again whenever the date range picker closes. Because
 * DateRangeChanged has already stored the new range by then, the reload uses it. Text search
 * happens in the table's Filter callback over the rows already loaded, without a new query.
 */
using MediatR;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Http;

using MudBlazor;

using Lorvomex.Detal.Server.Auth.Attributes;
using Lorvomex.Detal.Server.Shared.Utilty;
using Lorvomex.Detal.Server.Shared.WellKnown;
using Lorvomex.Detal.Server.WebApi.BlazorServices;
using Lorvomex.Detal.Server.WebApi.Pages.LogInHistory.Models;

namespace Lorvomex.Detal.Server.WebApi.Pages.LogInHistory;

[CookieAuthorize(Permission.Hr)]
[Route("/LogInHistory/")]
public class LogInHistory : ComponentBase
{
    [Inject]
    protected IMediator Mediator { get; private set; } = null!;

    [Inject]
    private DefaultDialogService DefaultDialogService { get; set; } = null!;

    /// <summary>
    /// Bound to the search box. With Immediate set, it changes on each keystroke, and Filter reads
    /// it while the table renders.
    /// </summary>
    private string filterContent = null!;

    protected IReadOnlyList<LogInHistoryModel> DataSource { get; set; } = null!;

    /// <summary>
    /// Drives the table's Loading indicator while Show awaits the query.
    /// </summary>
    private bool isLoading = false;

    protected DateRange DateRange { get; set; }

    /// <summary>
    /// The default range comes from the FirstDayOfWeek and LastDayOfWeek helpers applied to the
    /// current local time.
    /// </summary>
    public LogInHistory()
    {
	DateRange = new()
	{
	    Start = DateTime.Now.FirstDayOfWeek(),
	    End = DateTime.Now.LastDayOfWeek()
	};
    }

    protected override async Task OnInitializedAsync()
    {
	await Show();
    }

    /// <summary>
    /// A null, empty or whitespace search keeps every row. Otherwise a row stays if the text
    /// occurs, ignoring case under the invariant culture, in the user name or in the already
    /// translated type label. For example, 'karta' matches rows of the remote card type.
    /// </summary>
    private bool Filter(LogInHistoryModel model)
    {
	if (string.IsNullOrWhiteSpace(filterContent))
	    return true;

	return model.UserName.Contains(filterContent, StringComparison.InvariantCultureIgnoreCase)
	    || model.Type.Contains(filterContent, StringComparison.InvariantCultureIgnoreCase);
    }

    private async Task Show()
    {
	isLoading = true;

	// Start and End of a DateRange may be null, and a null bound is passed on as null. A present
	// bound is first passed through StartOfDay or EndOfDay.
	var result = await Mediator.Send(new Application.Features.Auth.Queries.RetrieveUserLogInHistoryQuery(DateRange.Start?.StartOfDay(), DateRange.End?.EndOfDay()));

	// A missing Data or Histories yields an empty list instead of null, so the table always
	// receives a list.
	DataSource = result.Data?.Histories?.Select(x => new LogInHistoryModel(x.UserName, x.LogInDateUtc, x.Type))?.ToList() ?? [];

	isLoading = false;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
	builder.OpenElement(0, "div");
	builder.AddAttribute(1, "class", "d-flex flex-wrap mt-4");
	builder.OpenComponent<MudToolBar>(2);
	builder.AddAttribute(3, "ChildContent", (RenderFragment)(toolBarBuilder =>
	{
	    toolBarBuilder.OpenComponent<MudGrid>(4);
	    toolBarBuilder.AddAttribute(5, "Spacing", 2);
	    toolBarBuilder.AddAttribute(6, "ChildContent", (RenderFragment)(gridBuilder =>
	    {
		gridBuilder.OpenComponent<MudItem>(7);
		gridBuilder.AddAttribute(8, "ChildContent", (RenderFragment)(itemBuilder =>
		{
		    itemBuilder.OpenComponent<MudDateRangePicker>(9);
		    itemBuilder.AddAttribute(10, "Label", "Zakres dat");
		    // Reloading on PickerClosed rather than on every DateRangeChanged runs the query once
		    // per use of the picker.
		    itemBuilder.AddAttribute(11, "PickerClosed", EventCallback.Factory.Create(this, Show));
		    itemBuilder.AddAttribute(12, "DateFormat", "yyyy-MM-dd");
		    itemBuilder.AddAttribute(13, "DateRange", DateRange);
		    itemBuilder.AddAttribute(14, "DateRangeChanged", EventCallback.Factory.Create<DateRange>(this, value => DateRange = value));
		    itemBuilder.CloseComponent();
		}));
		gridBuilder.CloseComponent();
	    }));
	    toolBarBuilder.CloseComponent();
	}));
	builder.CloseComponent();
	builder.CloseElement();

	builder.OpenComponent<MudTable<LogInHistoryModel>>(16);
	builder.AddAttribute(17, "Items", DataSource);
	builder.AddAttribute(18, "Dense", false);
	builder.AddAttribute(19, "Hover", true);
	builder.AddAttribute(20, "Striped", true);
	builder.AddAttribute(21, "Loading", isLoading);
	builder.AddAttribute(22, "Filter", new Func<LogInHistoryModel, bool>(Filter));
	builder.AddAttribute(23, "ToolBarContent", (RenderFragment)(toolBarBuilder =>
	{
	    toolBarBuilder.OpenComponent<MudText>(24);
	    toolBarBuilder.AddAttribute(25, "Typo", Typo.h6);
	    toolBarBuilder.AddAttribute(26, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddMarkupContent(27, "Historia logowań")));
	    toolBarBuilder.CloseComponent();
	    toolBarBuilder.OpenComponent<MudSpacer>(29);
	    toolBarBuilder.CloseComponent();
	    toolBarBuilder.OpenComponent<MudTextField<string>>(31);
	    toolBarBuilder.AddAttribute(32, "Placeholder", "Szukaj");
	    toolBarBuilder.AddAttribute(33, "Immediate", true);
	    toolBarBuilder.AddAttribute(34, "Adornment", Adornment.Start);
	    toolBarBuilder.AddAttribute(35, "AdornmentIcon", Icons.Material.Filled.Search);
	    toolBarBuilder.AddAttribute(36, "IconSize", Size.Medium);
	    toolBarBuilder.AddAttribute(37, "Class", "mb-0");
	    toolBarBuilder.AddAttribute(38, "Value", filterContent);
	    toolBarBuilder.AddAttribute(39, "ValueChanged", EventCallback.Factory.Create<string>(this, value => filterContent = value));
	    toolBarBuilder.CloseComponent();
	}));
	builder.AddAttribute(40, "HeaderContent", (RenderFragment)(headerBuilder =>
	{
	    headerBuilder.OpenComponent<MudTh>(41);
	    headerBuilder.AddAttribute(42, "ChildContent", (RenderFragment)(cellBuilder => cellBuilder.AddMarkupContent(43, "Użytkownik")));
	    headerBuilder.CloseComponent();
	    headerBuilder.OpenComponent<MudTh>(45);
	    headerBuilder.AddAttribute(46, "ChildContent", (RenderFragment)(cellBuilder =>
	    {
		cellBuilder.OpenComponent<MudTableSortLabel<LogInHistoryModel>>(47);
		// Sorting uses the formatted date string. Its yyyy-MM-dd HH:mm:ss pattern makes string
		// order match chronological order, and rows start newest first.
		cellBuilder.AddAttribute(48, "SortBy", new Func<LogInHistoryModel, object>(x => x.LogInDate));
		cellBuilder.AddAttribute(49, "InitialDirection", SortDirection.Descending);
		cellBuilder.AddAttribute(50, "ChildContent", (RenderFragment)(labelBuilder => labelBuilder.AddContent(51, "Data")));
		cellBuilder.CloseComponent();
	    }));
	    headerBuilder.CloseComponent();
	    headerBuilder.OpenComponent<MudTh>(53);
	    headerBuilder.AddAttribute(54, "ChildContent", (RenderFragment)(cellBuilder => cellBuilder.AddContent(55, "Rodzaj")));
	    headerBuilder.CloseComponent();
	}));
	builder.AddAttribute(56, "RowTemplate", (RenderFragment<LogInHistoryModel>)(context => rowBuilder =>
	{
	    rowBuilder.OpenComponent<MudTd>(57);
	    rowBuilder.AddAttribute(58, "DataLabel", "Użytkownik");
	    rowBuilder.AddAttribute(59, "ChildContent", (RenderFragment)(cellBuilder => cellBuilder.AddContent(60, context.UserName)));
	    rowBuilder.CloseComponent();
	    rowBuilder.OpenComponent<MudTd>(62);
	    rowBuilder.AddAttribute(63, "DataLabel", "Data");
	    // LogInDate is already a local-time string from the model, so it is rendered as is.
	    rowBuilder.AddAttribute(64, "ChildContent", (RenderFragment)(cellBuilder => cellBuilder.AddContent(65, context.LogInDate)));
	    rowBuilder.CloseComponent();
	    rowBuilder.OpenComponent<MudTd>(67);
	    rowBuilder.AddAttribute(68, "DataLabel", "Rodzaj");
	    rowBuilder.AddAttribute(69, "ChildContent", (RenderFragment)(cellBuilder => cellBuilder.AddContent(70, context.Type)));
	    rowBuilder.CloseComponent();
	}));
	builder.CloseComponent();
    }
}
