/*
 * Renders a licence banner fixed at the bottom right from the injected licence service. It shows
 * an error-themed paper when the licence is not valid, a warning-themed paper when it is valid but
 * IsTest reports true, and nothing otherwise. Both checks are read again on every render. With no
 * service injected, the licence counts as invalid.
 */
using Lorvomex.Detal.Server.Infrastructure.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using Lorvomex.Detal.Server.WebApi.BlazorServices;

namespace Lorvomex.Detal.Server.WebApi.Pages.Shared;

public class LicenceMonit : ComponentBase
{
    private const string PaperStyle = "position:fixed;right:0;bottom:0";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The invalid case returns early, so the two banners never appear together. A missing
        // service also lands here, because IsValid falls back to false.
        if (!IsValid)
        {
            RenderFragment noLicenceText = text =>
            {
                text.OpenComponent<MudText>(5);
                text.AddAttribute(6, "ChildContent", (RenderFragment)(inner => inner.AddContent(7, "Brak aktywnej licencji!")));
                text.CloseComponent();
            };

            builder.OpenComponent<MudPaper>(0);
            builder.AddComponentParameter(1, "Class", "pa-4 ma-4 z-30 mud-theme-error");
            builder.AddComponentParameter(2, "Elevation", 25);
            builder.AddComponentParameter(3, "Style", PaperStyle);
            builder.AddAttribute(4, "ChildContent", noLicenceText);
            builder.CloseComponent();
            return;
        }

        // Sequence numbers 8 to 15 differ from the 0 to 7 used in the other branch, because
        // Blazor's diffing needs each number to mark one fixed place in the code.
        if (IsTest)
        {
            RenderFragment testLicenceText = text =>
            {
                text.OpenComponent<MudText>(13);
                text.AddAttribute(14, "ChildContent", (RenderFragment)(inner => inner.AddContent(15, "Licencja testowa")));
                text.CloseComponent();
            };

            builder.OpenComponent<MudPaper>(8);
            builder.AddComponentParameter(9, "Class", "pa-4 ma-4 z-30 mud-theme-warning");
            builder.AddComponentParameter(10, "Elevation", 25);
            builder.AddComponentParameter(11, "Style", PaperStyle);
            builder.AddAttribute(12, "ChildContent", testLicenceText);
            builder.CloseComponent();
        }
    }

    [Inject]
    protected ILicenceService? LicenceService { get; set; }

    public bool IsValid => LicenceService?.IsValid() ?? false;

    public bool IsTest => LicenceService?.IsTest() ?? true;
    [Inject]
    private DefaultDialogService DefaultDialogService { get; set; }
}
