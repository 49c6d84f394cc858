/*
 * Renders a Blazor page, built in code from MudBlazor components, that lists every known
 * permission for one user in a grouped, searchable table and lets the viewer tick or untick access
 * and save it. When parameters are set, it fetches the user name and calls LoadData, which
 * rebuilds UserPermissions by merging the full permission list with the user's stored grants.
 * Edit, Undo and Save switch isEditing and reload the list. The checkboxes write straight into the
 * PermissionModel objects in that list, so the list itself holds unsaved changes until Save or a
 * reload. Save sends the whole list through the mediator and, when the edited user is the
 * signed-in user, asks first and logs out after a successful save.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Lorvomex.Detal.Server.Application.Features.Auth.Commands;
using Lorvomex.Detal.Server.Application.Features.Auth.Queries;
using Lorvomex.Detal.Server.Auth.Attributes;
using Lorvomex.Detal.Server.Auth.Permissions;
using Lorvomex.Detal.Server.Auth.Services;
using Lorvomex.Detal.Server.Shared.WellKnown;
using Lorvomex.Detal.Server.WebApi.BlazorServices;
using Lorvomex.Detal.Server.WebApi.Pages.Shared;
using Lorvomex.Detal.Server.WebApi.Pages.Users.Models;

namespace Lorvomex.Detal.Server.WebApi.Pages.Users;

[CookieAuthorize(Permission.Users)]
[Layout(typeof(MainLayout))]
[Route("/Users/Permissions/{UserId:int}")]
public class Permissions : ComponentBase
{
    /// <summary>
    /// SVG path markup handed to MudButton StartIcon and to the search field's AdornmentIcon.
    /// </summary>
    private const string SaveIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17 3H5c-1.11 0-2 .9-2 2v14c0 1.1.89 2 2 2h14c1.1 0 2-.9 2-2V7l-4-4zm-5 16c-1.66 0-3-1.34-3-3s1.34-3 3-3 3 1.34 3 3-1.34 3-3 3zm3-10H5V5h10v4z\"/>";
    private const string UndoIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12.5 8c-2.65 0-5.05.99-6.9 2.6L2 7v9h9l-3.62-3.62c1.39-1.16 3.16-1.88 5.12-1.88 3.54 0 6.55 2.31 7.6 5.5l2.37-.78C21.08 11.03 17.15 8 12.5 8z\"/>";
    private const string EditIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 17.25V21h3.75L17.81 9.94l-3.75-3.75L3 17.25zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>";
    private const string SearchIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M15.5 14h-.79l-.28-.27C15.41 12.59 16 11.11 16 9.5 16 5.91 13.09 3 9.5 3S3 5.91 3 9.5 5.91 16 9.5 16c1.61 0 3.09-.59 4.23-1.57l.27.28v.79l5 4.99L20.49 19l-4.99-5zm-6 0C7.01 14 5 11.99 5 9.5S7.01 5 9.5 5 14 7.01 14 9.5 11.99 14 9.5 14z\"/>";

    [Inject] protected MediatR.IMediator Mediator { get; private set; } = null!;
    [Inject] protected IPermissionUtils PermissionUtils { get; private set; } = null!;
    [Inject] protected ICurrentAppUserService CurrentAppUserService { get; private set; } = null!;
    [Inject] protected NavigationManager NavigationManager { get; private set; } = null!;
    [Inject] protected ISnackbar Snackbar { get; private set; } = null!;
    [Inject] protected IDialogService DialogService { get; private set; } = null!;
    [Parameter] public int UserId { get; set; }

    /// <summary>
    /// One list instance for the page's lifetime: LoadData clears and refills it in place, the
    /// table receives it as Items, and checkbox edits mutate its elements.
    /// </summary>
    protected List<PermissionModel> UserPermissions { get; set; }

    private bool isLoading = true;
    private string? userName;
    private string? filterContent;
    private bool isEditing;

    /// <summary>
    /// Groups rows by PermissionModel.Group, and every group starts expanded; the group header
    /// renders group.Key.
    /// </summary>
    private TableGroupDefinition<PermissionModel> groupDefinition = new()
    {
        Indentation = false,
        Expandable = true,
        IsInitiallyExpanded = true,
        Selector = e => e.Group
    };

    public Permissions()
    {
        UserPermissions = new List<PermissionModel>();
    }

    /// <summary>
    /// Runs on first load and again whenever UserId changes; userName is only assigned on success,
    /// so a failed query leaves the previous value, which is null on first load.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        var user = await Mediator.Send(new RetrieveUserQuery(UserId));
        if (user.IsSuccess) userName = user.Data.UserName;
        await LoadData();
    }

    private async Task LoadData()
    {
        // Drives the table's Loading parameter while the permission query is awaited.
        isLoading = true;

        UserPermissions.Clear();
        var allPermissions = PermissionUtils.AllPermissions();

        var response = await Mediator.Send(new RetrieveUserPermissionQuery(UserId));
        foreach (var permission in allPermissions)
        {
            // A permission is ticked only if the query succeeded and its first entry with the same
            // Permission has HasAccess true. For example, with all permissions A, B, C and a
            // response of A true and B false, only A is ticked; C is absent and stays unticked,
            // and a failed query leaves every row unticked.
            var add = response.IsSuccess && response.Data.Permissions.FirstOrDefault(x =>
                x.Permission == permission.Permission)?.HasAccess == true;
            UserPermissions.Add(new PermissionModel
            {
                Permission = permission.Permission,
                Name = permission.PermissionName,
                Group = permission.GroupName,
                HasAccess = add
            });
        }

        isLoading = false;
    }

    private bool Filter(PermissionModel model)
    {
        // An empty or whitespace search shows every row; otherwise the row matches if its Name or
        // its ToString text contains the search text, ignoring case.
        if (string.IsNullOrWhiteSpace(filterContent)) return true;
        return model.Name.Contains(filterContent, StringComparison.InvariantCultureIgnoreCase) ||
               model.ToString().Contains(filterContent, StringComparison.InvariantCultureIgnoreCase);
    }

    private async Task Edit()
    {
        // Reloads stored values before unlocking the checkboxes, so editing starts from the server
        // state.
        await LoadData();
        isEditing = true;
        StateHasChanged();
    }

    private async Task Undo()
    {
        // Discards unsaved toggles by reloading, because the checkboxes have already written them
        // into the models.
        isEditing = false;
        await LoadData();
        StateHasChanged();
    }
    
    private async Task Save()
    {
        // Editing one's own permissions needs confirmation; ShowMessageBox returns a nullable
        // bool, so closing the dialog gives null and aborts just like choosing the negative
        // button.
        if (CurrentAppUserService.User()?.Id == UserId)
        {
            var ok = await DialogService.ShowMessageBox("Zmiana uprawnień",
            "Po zmianie uprawnień nastąpi wylogowanie. Czy chcesz kontynuować?", "Tak", "Nie");
            if (ok != true) return;
        }

        // Sends every permission with its current HasAccess, not only the ones that changed.
        var response = await Mediator.Send(new UpdateUserPermissionsCommand(
            UserId,
            UserPermissions.Select(x => new UpdateUserPermissionsCommand.AppUserPermission(x.Permission)
            {
                HasAccess = x.HasAccess
            }).ToList()));

        // On failure the page still leaves edit mode and reloads below, so the table falls back to
        // the stored state.
        if (!response.IsSuccess)
            Snackbar.Add("Wystąpił błąd podczas zapisu uprawnień", Severity.Error);

        isEditing = false;
        await LoadData();
        StateHasChanged();
        // After a successful self-edit the browser does a full-page navigation (forceLoad true) to
        // the logout route instead of showing the success message.
        if (response.IsSuccess && CurrentAppUserService.User()?.Id == UserId)
            NavigationManager.NavigateTo("/Profile/Logout", true);
        else if (response.IsSuccess) Snackbar.Add("Pomyślnie zapisano uprawnienia", Severity.Success);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed per call site so Blazor can diff renders; the toolbar uses 0
        // to 3 and the table 10 to 22.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex flex-wrap mt-4");
        builder.OpenComponent<MudToolBar>(2);
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)RenderEditToolBar);
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenComponent<MudTable<PermissionModel>>(10);
        builder.AddComponentParameter(11, "Items", UserPermissions);
        builder.AddComponentParameter(12, "Dense", false);
        builder.AddComponentParameter(13, "Hover", true);
        builder.AddComponentParameter(14, "Striped", true);
        builder.AddComponentParameter(15, "Loading", isLoading);
        builder.AddComponentParameter(16, "GroupBy", groupDefinition);
        builder.AddComponentParameter(17, "Filter", new Func<PermissionModel, bool>(Filter));
        builder.AddComponentParameter(18, "ToolBarContent", (RenderFragment)RenderTableToolBar);
        // Three column definitions, the first fixed at 60px, matching the colspan of 3 used by the
        // group header.
        builder.AddComponentParameter(19, "ColGroup", (RenderFragment)(cols =>
            cols.AddMarkupContent(0, "<col style=\"width: 60px;\">\r\n        <col>\r\n        <col>")));
        builder.AddComponentParameter(20, "GroupHeaderTemplate",
            (RenderFragment<TableGroupData<object, PermissionModel>>)(group => header => RenderGroupHeader(header, group)));
        builder.AddComponentParameter(21, "HeaderContent", (RenderFragment)RenderHeader);
        builder.AddComponentParameter(22, "RowTemplate",
            (RenderFragment<PermissionModel>)(model => row => RenderRow(row, model)));
        builder.CloseComponent();
    }

    private void RenderEditToolBar(RenderTreeBuilder builder)
    {
        if (isEditing)
        {
            // Blocks start 10 apart because each RenderButton call uses five sequence numbers,
            // from sequence to sequence + 4.
            RenderButton(builder, 0, SaveIcon, Save, "Zapisz");
            RenderButton(builder, 10, UndoIcon, Undo, "Anuluj");
            return;
        }

        RenderButton(builder, 20, EditIcon, Edit, "Edytuj");
    }

    /// <summary>
    /// Uses sequence to sequence + 4, so callers must space their starting numbers by at least
    /// five.
    /// </summary>
    private void RenderButton(RenderTreeBuilder builder, int sequence, string icon, Func<Task> onClick, string text)
    {
        builder.OpenComponent<MudButton>(sequence);
        builder.AddComponentParameter(sequence + 1, "Color", Color.Primary);
        builder.AddComponentParameter(sequence + 2, "StartIcon", icon);
        // Creating the callback with this as receiver makes the component re-render after the
        // awaited handler completes.
        builder.AddComponentParameter(sequence + 3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        builder.AddComponentParameter(sequence + 4, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
        builder.CloseComponent();
    }

    private void RenderTableToolBar(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudText>(0);
        builder.AddComponentParameter(1, "Typo", Typo.h6);
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(content =>
        {
            content.AddMarkupContent(0, "Uprawnienia użytkownika ");
            content.AddContent(1, userName);
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudSpacer>(3);
        builder.CloseComponent();

        builder.OpenComponent<MudTextField<string>>(4);
        builder.AddComponentParameter(5, "Placeholder", "Szukaj");
        // Immediate updates filterContent on every keystroke; the ValueChanged callback re-renders
        // the page and the table re-applies Filter.
        builder.AddComponentParameter(6, "Immediate", true);
        builder.AddComponentParameter(7, "Adornment", Adornment.Start);
        builder.AddComponentParameter(8, "AdornmentIcon", SearchIcon);
        builder.AddComponentParameter(9, "IconSize", Size.Medium);
        builder.AddComponentParameter(10, "Class", "mt-0");
        // The field shows filterContent and reports changes through ValueChanged, which writes it
        // back.
        builder.AddComponentParameter(11, "Value", filterContent);
        builder.AddComponentParameter(12, "ValueChanged",
            EventCallback.Factory.Create<string>(this, value => { filterContent = value; }));
        builder.CloseComponent();
    }

    private void RenderGroupHeader(RenderTreeBuilder builder, TableGroupData<object, PermissionModel> group)
    {
        builder.OpenComponent<MudTh>(0);
        // Spans the three columns declared in ColGroup.
        builder.AddComponentParameter(1, "colspan", "3");
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(content => content.AddContent(0, $"{group.Key}")));
        builder.CloseComponent();
    }

    private void RenderHeader(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudTh>(0);
        builder.AddComponentParameter(1, "ChildContent", (RenderFragment)(content => content.AddContent(0, "Nazwa")));
        builder.CloseComponent();

        builder.OpenComponent<MudTh>(2);
        // Added as markup rather than text.
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(0, "Dostęp")));
        builder.CloseComponent();
    }

    private void RenderRow(RenderTreeBuilder builder, PermissionModel model)
    {
        builder.OpenComponent<MudTd>(0);
        builder.AddComponentParameter(1, "DataLabel", "Nazwa");
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(content => content.AddContent(0, model.Name)));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(3);
        builder.AddComponentParameter(4, "DataLabel", "Aktywny");
        builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudCheckBox<bool>>(0);
            // The checkboxes stay locked unless Edit has switched the page into edit mode.
            content.AddComponentParameter(1, "ReadOnly", !isEditing);
            content.AddComponentParameter(2, "Value", model.HasAccess);
            content.AddComponentParameter(3, "ValueChanged",
                EventCallback.Factory.Create<bool>(this, value => { model.HasAccess = value; }));
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }
    
    [Inject] private DefaultDialogService DefaultDialogService { get; set; } = null!;
}
