/*
 * Builds the application shell: the page title, the MudBlazor theme and the popover, dialog and
 * snackbar providers, the licence banner, then a layout with an app bar, a navigation drawer and
 * the routed page body. The drawer's open state lives in _drawerOpen. The app-bar menu button
 * flips it through DrawerToggle, and the drawer reports its own changes back through OpenChanged.
 * Each change re-renders this component, so the new value flows into the drawer. The app bar shows
 * a greeting and a profile menu to signed-in users and a login menu to everyone else.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Lorvomex.Detal.Server.WebApi.BlazorServices;

namespace Lorvomex.Detal.Server.WebApi.Pages.Shared;

public class MainLayout : LayoutComponentBase
{
    private const string Title = "Lorvomex Detal API";

    private const string MenuIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M3 18h18v-2H3v2zm0-5h18v-2H3v2zm0-7v2h18V6H3z\"/>";

    private const string UserIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 12c2.21 0 4-1.79 4-4s-1.79-4-4-4-4 1.79-4 4 1.79 4 4 4zm0 2c-2.67 0-8 1.34-8 4v2h16v-2c0-2.66-5.33-4-8-4z\"/>";

    private const string GuestIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 5.9c1.16 0 2.1.94 2.1 2.1s-.94 2.1-2.1 2.1S9.9 9.16 9.9 8s.94-2.1 2.1-2.1m0 9c2.97 0 6.1 1.46 6.1 2.1v1.1H5.9V17c0-.64 3.13-2.1 6.1-2.1M12 4C9.79 4 8 5.79 8 8s1.79 4 4 4 4-1.79 4-4-1.79-4-4-4zm0 9c-2.67 0-8 1.34-8 4v3h16v-3c0-2.66-5.33-4-8-4z\"/>";

    /// <summary>
    /// Starts as true, so the drawer is open on first render. It is the only value the drawer's
    /// Open parameter reads.
    /// </summary>
    private bool _drawerOpen = true;

    /// <summary>
    /// Only these light-palette colours are overridden, and everything else keeps MudBlazor
    /// defaults. The same instance is passed to MudThemeProvider on every render.
    /// </summary>
    private MudTheme defaultTheme = new MudTheme()
    {
        PaletteLight = new PaletteLight()
        {
            Primary = "#1E88E5",
            AppbarBackground = "#1E88E5",
            Background = Colors.Gray.Lighten5,
            DrawerBackground = "#FFF",
            DrawerText = "rgba(0,0,0, 0.7)",
            Success = "#007E33"
        }
    };

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, Title)));
        builder.CloseComponent();

        // The providers sit at the layout root, outside MudLayout, so that MudBlazor popovers,
        // dialogs and snackbars opened from any page have a host to render into. The app-bar menus
        // depend on the popover provider.
        builder.OpenComponent<MudThemeProvider>(4);
        builder.AddComponentParameter(5, "Theme", defaultTheme);
        builder.CloseComponent();

        builder.OpenComponent<MudPopoverProvider>(6);
        builder.CloseComponent();

        builder.OpenComponent<MudDialogProvider>(7);
        builder.CloseComponent();

        builder.OpenComponent<MudSnackbarProvider>(9);
        builder.CloseComponent();

        // LicenceMonit positions itself as fixed at the bottom right, so its place in this tree
        // does not change where it appears on screen.
        builder.OpenComponent<LicenceMonit>(11);
        builder.CloseComponent();

        builder.OpenElement(13, "div");
        builder.OpenComponent<MudLayout>(15);
        builder.AddAttribute(16, "ChildContent", (RenderFragment)(layout =>
        {
            layout.OpenComponent<MudAppBar>(17);
            layout.AddComponentParameter(18, "Elevation", 25);
            layout.AddAttribute(19, "ChildContent", (RenderFragment)RenderAppBar);
            layout.CloseComponent();

            layout.OpenComponent<MudDrawer>(74);
            layout.AddComponentParameter(75, "Elevation", 25);
            layout.AddComponentParameter(76, "ClipMode", DrawerClipMode.Always);
            layout.AddComponentParameter(77, "Class", "Drawer");
            // Open plus OpenChanged form a two-way binding. The callback writes the state the
            // drawer reports back into _drawerOpen. Without it, a close done by the drawer itself
            // would be undone by the next render passing the old value.
            layout.AddComponentParameter(78, "Open", _drawerOpen);
            layout.AddComponentParameter(79, "OpenChanged", EventCallback.Factory.Create<bool>(this, value => _drawerOpen = value));
            layout.AddAttribute(80, "ChildContent", (RenderFragment)(drawer =>
            {
                drawer.OpenComponent<NavMenu>(81);
                drawer.CloseComponent();
            }));
            layout.CloseComponent();

            layout.OpenComponent<MudMainContent>(83);
            layout.AddAttribute(84, "ChildContent", (RenderFragment)(main =>
            {
                main.OpenComponent<MudContainer>(85);
                main.AddComponentParameter(86, "MaxWidth", MaxWidth.Large);
                main.AddComponentParameter(87, "Class", "pt-6");
                // Body is the routed page content that the router hands to this layout.
                main.AddAttribute(88, "ChildContent", (RenderFragment)(container => container.AddContent(89, Body)));
                main.CloseComponent();
            }));
            layout.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// Renders the app-bar content in order: the title, a toolbar holding the drawer toggle, a
    /// spacer that pushes what follows to the right, and the AuthorizeView that picks the user menu
    /// or the guest menu.
    /// </summary>
    private void RenderAppBar(RenderTreeBuilder appBar)
    {
        appBar.OpenComponent<MudText>(20);
        appBar.AddComponentParameter(21, "Typo", Typo.h6);
        appBar.AddComponentParameter(22, "Class", "ml-4");
        appBar.AddAttribute(23, "ChildContent", (RenderFragment)(text => text.AddContent(24, Title)));
        appBar.CloseComponent();

        appBar.OpenComponent<MudToolBar>(26);
        appBar.AddComponentParameter(27, "Gutters", false);
        appBar.AddAttribute(28, "ChildContent", (RenderFragment)(toolBar =>
        {
            toolBar.OpenComponent<MudIconButton>(29);
            toolBar.AddComponentParameter(30, "Icon", MenuIcon);
            toolBar.AddComponentParameter(31, "Color", Color.Inherit);
            // The Action overload of Create ignores the MouseEventArgs. Passing this as the
            // receiver makes MainLayout re-render after DrawerToggle runs, which hands the flipped
            // _drawerOpen to the drawer.
            toolBar.AddComponentParameter(32, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, DrawerToggle));
            toolBar.AddComponentParameter(33, "Class", "ml-3");
            toolBar.CloseComponent();
        }));
        appBar.CloseComponent();

        appBar.OpenComponent<MudSpacer>(35);
        appBar.CloseComponent();

        appBar.OpenComponent<AuthorizeView>(37);
        // The Authorized template receives the current AuthenticationState as context. The
        // greeting appends the identity name, and a null name adds no text, leaving only the fixed
        // prefix.
        appBar.AddAttribute(38, "Authorized", (RenderFragment<AuthenticationState>)(context => authorized =>
        {
            authorized.OpenComponent<MudText>(39);
            authorized.AddAttribute(40, "ChildContent", (RenderFragment)(greeting =>
            {
                greeting.AddContent(41, "Witaj ");
                greeting.AddContent(42, context.User.Identity?.Name);
            }));
            authorized.CloseComponent();

            authorized.OpenComponent<MudMenu>(44);
            authorized.AddAttribute(45, "ActivatorContent", (RenderFragment)(activator =>
            {
                activator.OpenComponent<MudIconButton>(46);
                activator.AddComponentParameter(47, "Icon", UserIcon);
                activator.AddComponentParameter(48, "Color", Color.Inherit);
                activator.CloseComponent();
            }));
            authorized.AddAttribute(49, "ChildContent", (RenderFragment)(menu =>
            {
                menu.OpenComponent<MudMenuItem>(50);
                menu.AddComponentParameter(51, "Href", "/Profile/ChangePassword");
                // ForceLoad turns the navigation into a full browser page load instead of a route
                // change inside the Blazor app. The request therefore reaches the server, and the
                // page comes back freshly loaded with the resulting authentication state.
                menu.AddComponentParameter(52, "ForceLoad", true);
                // AddMarkupContent inserts the string as markup rather than escaped text. The
                // strings passed here are constants.
                menu.AddAttribute(53, "ChildContent", (RenderFragment)(item => item.AddMarkupContent(54, "Zmień hasło")));
                menu.CloseComponent();

                menu.OpenComponent<MudMenuItem>(56);
                menu.AddComponentParameter(57, "Href", "/Profile/Logout");
                menu.AddComponentParameter(58, "ForceLoad", true);
                menu.AddAttribute(59, "ChildContent", (RenderFragment)(item => item.AddMarkupContent(60, "Wyloguj się")));
                menu.CloseComponent();
            }));
            authorized.CloseComponent();
        }));
        // Shown when the user is not authenticated. It offers only the login item, which uses the
        // same full-page-load navigation as the profile items.
        appBar.AddAttribute(61, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => notAuthorized =>
        {
            notAuthorized.OpenComponent<MudMenu>(62);
            notAuthorized.AddAttribute(63, "ActivatorContent", (RenderFragment)(activator =>
            {
                activator.OpenComponent<MudIconButton>(64);
                activator.AddComponentParameter(65, "Icon", GuestIcon);
                activator.AddComponentParameter(66, "Color", Color.Inherit);
                activator.CloseComponent();
            }));
            notAuthorized.AddAttribute(67, "ChildContent", (RenderFragment)(menu =>
            {
                menu.OpenComponent<MudMenuItem>(68);
                menu.AddComponentParameter(69, "Href", "/Profile/Login");
                menu.AddComponentParameter(70, "ForceLoad", true);
                menu.AddAttribute(71, "ChildContent", (RenderFragment)(item => item.AddMarkupContent(72, "Zaloguj się")));
                menu.CloseComponent();
            }));
            notAuthorized.CloseComponent();
        }));
        appBar.CloseComponent();
    }

    /// <summary>
    /// Flips the drawer state without calling StateHasChanged. The event callback created in
    /// RenderAppBar re-renders this component after the method returns.
    /// </summary>
    private void DrawerToggle()
    {
        _drawerOpen = !_drawerOpen;
    }

    [Microsoft.AspNetCore.Components.Inject]
    private DefaultDialogService DefaultDialogService { get; set; }
}
