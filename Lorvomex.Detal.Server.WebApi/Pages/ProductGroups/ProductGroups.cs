/*
 * Shows every product group as a card with its photo and lets the user add, edit, delete and
 * reorder groups. RefreshData loads all groups through the mediator into the photos list, which
 * ReorderElements sorts before each render. The add and edit buttons open the UploadProductGroup
 * dialog and reload the list unless the dialog is cancelled. Deleting asks for confirmation first,
 * then sends a command and reloads. Reordering changes the local Order at once, saves it, and
 * reloads from the server only if the save fails. BuildRenderTree draws the list by hand, calling
 * BuildGroupCard once per group and adding a trailing add tile.
 */
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Lorvomex.Detal.Server.Application.Features.Products.Commands;
using Lorvomex.Detal.Server.Application.Features.Products.Queries;
using Lorvomex.Detal.Server.Application.Features.Products.Responses;
using Lorvomex.Detal.Server.Auth.Attributes;
using Lorvomex.Detal.Server.Shared.WellKnown;
using Lorvomex.Detal.Server.WebApi.BlazorServices;

namespace Lorvomex.Detal.Server.WebApi.Pages.ProductGroups;

/// <summary>
/// The route is gated by the cookie authorization attribute with the product-group view permission.
/// </summary>
[CookieAuthorize(Permission.ProductGroups_View)]
[Route("/ProductGroups/")]
public class ProductGroups : ComponentBase
{
    [Inject] protected IMediator Mediator { get; private set; } = null!;
    [Inject] protected ISnackbar Snackbar { get; private set; } = null!;
    [Inject] protected IDialogService DialogService { get; private set; } = null!;
    /// <summary>
    /// This service is separate from MudBlazor's IDialogService and is used only for the delete
    /// confirmation.
    /// </summary>
    [Inject] private DefaultDialogService DefaultDialogService { get; set; } = null!;

    /// <summary>
    /// Holds the view models that are rendered. It is cleared and refilled by RefreshData, and
    /// replaced by a sorted copy in ReorderElements.
    /// </summary>
    private List<DictionaryPhotoProductGroup> photos = [];

    /// <summary>
    /// Loads the groups before the first render. RefreshData ends with ReorderElements, which also
    /// calls StateHasChanged.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await RefreshData();
    }

    /// <summary>
    /// Rebuilds the list from the server. If the query fails or returns no ProductGroups, the
    /// pattern does not match and the page shows an empty list.
    /// </summary>
    private async Task RefreshData()
    {
        // Clearing first means a failed query leaves no stale cards from an earlier load.
        photos.Clear();

        var response = await Mediator.Send(new RetrieveAllProductGroupsQuery());
        // The property pattern checks IsSuccess, checks that Data and ProductGroups are non-null,
        // and binds the collection, all in one test.
        if (response is { IsSuccess: true, Data.ProductGroups: var productGroups })
        {
            foreach (var productGroup in productGroups)
            {
                // The raw photo bytes become a base64 data URL with a JPEG media type, so MudImage
                // can show them without a separate request. A group with no photo gets a null
                // Image.
                photos.Add(new DictionaryPhotoProductGroup
                {
                    ElementId = productGroup.ErpId,
                    ProductGroupId = productGroup.AppId,
                    Name = productGroup.Name,
                    Order = productGroup.Order,
                    IsActive = productGroup.IsActive,
                    Description = productGroup.Description,
                    Image =
                        productGroup.Photo != null
                            ? "data:image/jpeg;base64," + Convert.ToBase64String(productGroup.Photo)
                            : null
                });
            }
        }

        // Sorts the freshly loaded list and triggers a re-render.
        ReorderElements();
    }

    /// <summary>
    /// Opens the upload dialog with no parameters, which creates a new group. The result is awaited
    /// so the list reloads only after the dialog closes without being cancelled.
    /// </summary>
    private async Task AddPhoto()
    {
        var dialog = await DialogService.Show<UploadProductGroup>(null, new DialogOptions
        {
            NoHeader = true,
            FullWidth = true,
            MaxWidth = MaxWidth.Medium
        }).Result;

        if (!dialog.Canceled)
        {
            await RefreshData();
        }
    }

    /// <summary>
    /// Opens the same dialog as AddPhoto, but passes the clicked view model under the parameter
    /// name Element.
    /// </summary>
    private async Task EditPhoto(DictionaryPhotoProductGroup item)
    {
        var dialog = await DialogService.Show<UploadProductGroup>(null, new DialogParameters
        {
            { "Element", item }
        }, new DialogOptions
        {
            NoHeader = true,
            FullWidth = true,
            MaxWidth = MaxWidth.Medium
        }).Result;

        if (!dialog.Canceled)
        {
            await RefreshData();
        }
    }

    /// <summary>
    /// Deletes a group after the user confirms. The group is identified by ElementId, which holds
    /// the ERP id.
    /// </summary>
    private async Task DeleteGroup(DictionaryPhotoProductGroup item)
    {
        var dialogResult = await DefaultDialogService.ShowDialog("Uwaga",
            $"Czy na pewno chcesz usunąć grupę towarów {item.Name}?", "Usuń", Color.Error);

        if (!dialogResult.Canceled)
        {
            // Runs only after confirmation, so cancelling the dialog sends nothing.
            var response = await Mediator.Send(new DeleteProductGroupCommand(item.ElementId));
            // On success the list is reloaded from the server. On failure only the error snackbar
            // is shown and the cards stay as they were.
            if (response.IsSuccess)
            {
                Snackbar.Add("Pomyślnie usunięto grupę towarów", Severity.Success);
                await RefreshData();
            }
            else
            {
                Snackbar.Add("Wystąpił błąd podczas zapisu grupy towarów", Severity.Error);
            }
        }
    }

    /// <summary>
    /// The list sorts by Order in descending order, so raising Order moves a card toward the front.
    /// For example, with active groups A (Order 2) and B (Order 3), moving A up gives both Order 3,
    /// and the name tie-break then puts A first. The code sets no upper limit.
    /// </summary>
    private async Task MoveGroupUp(DictionaryPhotoProductGroup item)
    {
        // The view model is changed before saving, so the card moves at once. UpdateOrder rolls
        // this back by reloading if the save fails.
        item.Order++;

        await UpdateOrder(item);
        ReorderElements();
    }

    /// <summary>
    /// Lowering Order moves a card toward the back. The guard stops Order at zero, so a group
    /// already at 0 is not changed and sends no command.
    /// </summary>
    private async Task MoveGroupDown(DictionaryPhotoProductGroup item)
    {
        if (item.Order <= 0)
        {
            return;
        }

        item.Order--;
        await UpdateOrder(item);
        ReorderElements();
    }

    /// <summary>
    /// Saves the new Order for one group. On failure it reloads the whole list, which replaces the
    /// locally changed item with the server's value. The caller's ReorderElements then sorts that
    /// reloaded list again.
    /// </summary>
    private async Task UpdateOrder(DictionaryPhotoProductGroup item)
    {
        var result = await Mediator.Send(new UpdateProductGroupOrderCommand(item.ElementId, item.Order));
        if (!result.IsSuccess)
        {
            Snackbar.Add("Wystąpił problem ze zmianą kolejności grupy towarowej", Severity.Error);
            await RefreshData();
        }
    }

    /// <summary>
    /// Replaces photos with a new sorted list. Active groups come first because true sorts above
    /// false in descending order. Within each block, higher Order comes first, and equal Orders are
    /// ordered by name.
    /// </summary>
    private void ReorderElements()
    {
        photos = photos.OrderByDescending(x => x.IsActive).ThenByDescending(x => x.Order).ThenBy(x => x.Name).ToList();
        // Needed because this method is also called after awaited work outside any event callback,
        // where no re-render would otherwise happen.
        StateHasChanged();
    }

    /// <summary>
    /// Builds the page by hand with RenderTreeBuilder. Each sequence number is a fixed constant for
    /// its place in the code, which Blazor uses to match nodes between renders. Group cards reuse
    /// one block of numbers for every item because they all come from the same code in
    /// BuildGroupCard.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // A valueless attribute in the form Blazor CSS isolation uses to scope stylesheet
        // selectors to this component.
        builder.AddAttribute(1, "b-x8o5lgwspt");
        builder.OpenComponent<MudCard>(2);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(cardBuilder =>
        {
            cardBuilder.OpenComponent<MudCardHeader>(4);
            cardBuilder.AddAttribute(5, "CardHeaderContent", (RenderFragment)(headerBuilder =>
            {
                headerBuilder.OpenComponent<MudText>(6);
                headerBuilder.AddComponentParameter(7, "Typo", Typo.h6);
                headerBuilder.AddAttribute(8, "ChildContent",
                    (RenderFragment)(textBuilder => textBuilder.AddMarkupContent(9, "Grupy towarów")));
                headerBuilder.CloseComponent();
            }));
            cardBuilder.CloseComponent();

            cardBuilder.OpenComponent<MudCardContent>(11);
            cardBuilder.AddAttribute(12, "ChildContent", (RenderFragment)(contentBuilder =>
            {
                contentBuilder.OpenComponent<MudPaper>(13);
                contentBuilder.AddComponentParameter(14, "Class", "d-flex flex-wrap justify-left align-center rounded-lg");
                contentBuilder.AddComponentParameter(15, "Elevation", 0);
                contentBuilder.AddAttribute(16, "ChildContent", (RenderFragment)(listBuilder =>
                {
                    // Cards appear in the order of photos, so the sort from ReorderElements
                    // decides the layout.
                    foreach (var item in photos)
                    {
                        BuildGroupCard(listBuilder, item);
                    }

                    // The add tile always comes after all the group cards, even when the list is
                    // empty.
                    listBuilder.OpenComponent<MudPaper>(99);
                    listBuilder.AddComponentParameter(100, "Elevation", 0);
                    listBuilder.AddComponentParameter(101, "Class", "d-flex flex-column justify-center align-center");
                    listBuilder.AddComponentParameter(102, "Height", "200px");
                    listBuilder.AddComponentParameter(103, "Width", "200px");
                    listBuilder.AddAttribute(104, "ChildContent", (RenderFragment)(addBuilder =>
                    {
                        addBuilder.OpenComponent<MudFab>(105);
                        addBuilder.AddComponentParameter(106, "Color", Color.Primary);
                        addBuilder.AddComponentParameter(107, "StartIcon", Icons.Material.Filled.Add);
                        // Because the callback is created with this component as its receiver, the
                        // page re-renders once AddPhoto completes.
                        addBuilder.AddComponentParameter(108, "OnClick",
                            EventCallback.Factory.Create<MouseEventArgs>(this, AddPhoto));
                        addBuilder.AddComponentParameter(109, "Size", Size.Large);
                        addBuilder.CloseComponent();
                    }));
                    listBuilder.CloseComponent();
                }));
                contentBuilder.CloseComponent();
            }));
            cardBuilder.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// Renders one group card. It has a header with the name, a tooltip and edit/delete buttons,
    /// then the photo, then an action bar with the up and down arrows around the current Order
    /// value.
    /// </summary>
    private void BuildGroupCard(RenderTreeBuilder builder, DictionaryPhotoProductGroup item)
    {
        builder.OpenComponent<MudCard>(17);
        builder.AddComponentParameter(18, "Class", "ma-1");
        builder.AddComponentParameter(19, "Outlined", true);
        builder.AddAttribute(20, "ChildContent", (RenderFragment)(cardBuilder =>
        {
            cardBuilder.OpenComponent<MudPaper>(21);
            cardBuilder.AddComponentParameter(22, "Square", true);
            cardBuilder.AddComponentParameter(23, "Elevation", 1);
            cardBuilder.AddComponentParameter(24, "Class", "mx-2 mt-2");
            cardBuilder.AddAttribute(25, "ChildContent", (RenderFragment)(paperBuilder =>
            {
                paperBuilder.OpenComponent<MudCardHeader>(26);
                paperBuilder.AddComponentParameter(27, "Class", "p-0");
                paperBuilder.AddAttribute(28, "CardHeaderContent", (RenderFragment)(headerBuilder =>
                {
                    headerBuilder.OpenComponent<MudTooltip>(29);
                    headerBuilder.AddAttribute(30, "ChildContent", (RenderFragment)(tooltipBuilder =>
                    {
                        tooltipBuilder.OpenComponent<MudText>(31);
                        // Inactive groups get an extra CSS class, and ReorderElements already
                        // places them after every active group.
                        tooltipBuilder.AddComponentParameter(32, "Class",
                            item.IsActive ? "group-text" : "group-text inactive-group");
                        tooltipBuilder.AddComponentParameter(33, "Typo", Typo.body1);
                        tooltipBuilder.AddAttribute(34, "ChildContent",
                            (RenderFragment)(textBuilder => textBuilder.AddContent(35, item.Name)));
                        tooltipBuilder.CloseComponent();
                    }));
                    // The tooltip shows the full name and the description, for cases where the
                    // header text may be cut short.
                    headerBuilder.AddAttribute(36, "TooltipContent", (RenderFragment)(tooltipBuilder =>
                    {
                        tooltipBuilder.OpenComponent<MudText>(37);
                        tooltipBuilder.AddComponentParameter(38, "Align", Align.Left);
                        tooltipBuilder.AddComponentParameter(39, "Typo", Typo.body1);
                        tooltipBuilder.AddAttribute(40, "ChildContent",
                            (RenderFragment)(textBuilder => textBuilder.AddContent(41, item.Name)));
                        tooltipBuilder.CloseComponent();

                        tooltipBuilder.OpenComponent<MudText>(43);
                        tooltipBuilder.AddComponentParameter(44, "Align", Align.Left);
                        tooltipBuilder.AddComponentParameter(45, "Typo", Typo.body2);
                        tooltipBuilder.AddAttribute(46, "ChildContent",
                            (RenderFragment)(textBuilder => textBuilder.AddContent(47, item.Description)));
                        tooltipBuilder.CloseComponent();
                    }));
                    headerBuilder.CloseComponent();

                    headerBuilder.OpenComponent<MudIconButton>(49);
                    // In a foreach loop each iteration has its own item variable, so each card's
                    // lambdas act on that card's own group.
                    headerBuilder.AddComponentParameter(50, "OnClick",
                        EventCallback.Factory.Create<MouseEventArgs>(this, () => EditPhoto(item)));
                    headerBuilder.AddComponentParameter(51, "Class", "float-right mt-2 mr-1");
                    headerBuilder.AddComponentParameter(52, "Icon", Icons.Material.Filled.Edit);
                    headerBuilder.AddComponentParameter(53, "Color", Color.Primary);
                    headerBuilder.AddComponentParameter(54, "Size", Size.Small);
                    headerBuilder.CloseComponent();

                    headerBuilder.OpenComponent<MudIconButton>(56);
                    headerBuilder.AddComponentParameter(57, "OnClick",
                        EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteGroup(item)));
                    headerBuilder.AddComponentParameter(58, "Class", "float-right mt-2");
                    headerBuilder.AddComponentParameter(59, "Icon", Icons.Material.Filled.Delete);
                    headerBuilder.AddComponentParameter(60, "Color", Color.Error);
                    headerBuilder.AddComponentParameter(61, "Size", Size.Small);
                    headerBuilder.CloseComponent();
                }));
                paperBuilder.CloseComponent();
            }));
            cardBuilder.CloseComponent();

            cardBuilder.OpenComponent<MudCardContent>(63);
            cardBuilder.AddComponentParameter(64, "Class", "px-2 pb-2 pt-2");
            cardBuilder.AddAttribute(65, "ChildContent", (RenderFragment)(imageBuilder =>
            {
                imageBuilder.OpenComponent<MudImage>(66);
                imageBuilder.AddComponentParameter(67, "ObjectFit", ObjectFit.Cover);
                // The casts to int? match the nullable type of MudImage's Width and Height
                // parameters. Passing a plain int would give a parameter of the wrong type.
                imageBuilder.AddComponentParameter(68, "Width", (int?)200);
                imageBuilder.AddComponentParameter(69, "Height", (int?)150);
                // This may be null when the group has no photo.
                imageBuilder.AddComponentParameter(70, "Src", item.Image);
                imageBuilder.AddComponentParameter(71, "Elevation", 1);
                imageBuilder.CloseComponent();
            }));
            cardBuilder.CloseComponent();

            cardBuilder.OpenComponent<MudPaper>(73);
            cardBuilder.AddComponentParameter(74, "Square", true);
            cardBuilder.AddComponentParameter(75, "Elevation", 1);
            cardBuilder.AddComponentParameter(76, "Class", "mx-2 mt-2 paper-actions");
            cardBuilder.AddAttribute(77, "ChildContent", (RenderFragment)(paperBuilder =>
            {
                paperBuilder.OpenComponent<MudCardActions>(78);
                paperBuilder.AddComponentParameter(79, "Class", "p-1");
                paperBuilder.AddAttribute(80, "ChildContent", (RenderFragment)(actionsBuilder =>
                {
                    // The up arrow raises Order and the down arrow lowers it, matching the
                    // descending sort.
                    actionsBuilder.OpenComponent<MudIconButton>(81);
                    actionsBuilder.AddComponentParameter(82, "OnClick",
                        EventCallback.Factory.Create<MouseEventArgs>(this, () => MoveGroupUp(item)));
                    actionsBuilder.AddComponentParameter(83, "Class", "");
                    actionsBuilder.AddComponentParameter(84, "Icon", Icons.Material.Filled.ArrowUpward);
                    actionsBuilder.AddComponentParameter(85, "Color", Color.Primary);
                    actionsBuilder.AddComponentParameter(86, "Size", Size.Small);
                    actionsBuilder.CloseComponent();

                    actionsBuilder.OpenComponent<MudText>(88);
                    actionsBuilder.AddComponentParameter(89, "Typo", Typo.body1);
                    actionsBuilder.AddAttribute(90, "ChildContent",
                        (RenderFragment)(textBuilder => textBuilder.AddContent(91, item.Order)));
                    actionsBuilder.CloseComponent();

                    actionsBuilder.OpenComponent<MudIconButton>(93);
                    actionsBuilder.AddComponentParameter(94, "OnClick",
                        EventCallback.Factory.Create<MouseEventArgs>(this, () => MoveGroupDown(item)));
                    actionsBuilder.AddComponentParameter(95, "Class", "");
                    actionsBuilder.AddComponentParameter(96, "Icon", Icons.Material.Filled.ArrowDownward);
                    actionsBuilder.AddComponentParameter(97, "Color", Color.Primary);
                    actionsBuilder.AddComponentParameter(98, "Size", Size.Small);
                    actionsBuilder.CloseComponent();
                }));
                paperBuilder.CloseComponent();
            }));
            cardBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }
}

/// <summary>
/// View model for one card, built from a query result in RefreshData and handed to the upload
/// dialog when editing.
/// </summary>
public class DictionaryPhotoProductGroup
{
    /// <summary>
    /// Holds a complete data URL ready for an img src, or null when there is no photo.
    /// </summary>
    public string? Image { get; set; }
    /// <summary>
    /// The null-forgiving default leaves Name and Description unset until RefreshData assigns them
    /// from the query result.
    /// </summary>
    public string Name { get; set; } = default!;
    public string Description { get; set; } = default!;
    /// <summary>
    /// Filled from the group's ErpId. This is the id sent by the delete and order commands.
    /// </summary>
    public int ElementId { get; set; }
    /// <summary>
    /// Filled from AppId and nullable, and nothing on this page reads it.
    /// </summary>
    public int? ProductGroupId { get; set; }
    /// <summary>
    /// Display position inside the active or inactive block, where higher values come first.
    /// MoveGroupDown keeps it from going below zero.
    /// </summary>
    public int Order { get; set; }
    public bool IsActive { get; set; }
}
