/*
 * Shows a MudBlazor dialog whose main text is picked from the Error code, with an optional
 * expandable list of detail messages and an Ok button. The render tree is built by hand:
 * BuildRenderTree passes two fragments to MudDialog, the content fragment adds the details panel
 * only when there are messages, and the action fragment wires the button to Ok. The dialog host
 * must supply the MudDialog cascading parameter before Ok runs.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Lorvomex.Detal.Server.WebApi.BlazorServices;
using Lorvomex.Detal.Server.Application.Features;

namespace Lorvomex.Detal.Server.WebApi.Pages.Setup;

public class SetupError : ComponentBase
{
    [Parameter]
    public int Error { get; set; }

    [Parameter]
    public IReadOnlyList<string> Messages { get; set; }

    [CascadingParameter]
    public MudDialogInstance MudDialog { get; set; } = default!;

    [Inject]
    private DefaultDialogService DefaultDialogService { get; set; } = default!;

    /// <summary>
    /// Any code not listed, including the default 0 when Error is never set, falls through to the
    /// generic text.
    /// </summary>
    protected string Message => Error switch
    {
        ErrorCode.AUTH_SERVER_NOT_INITIALIZED => "Usługa Lorvomex Detal Api nie została poprawnie zainicjonowana. Zweryfikuj dane dostępowe i przeprowadź aktualizację bazy danych.",
        ErrorCode.AUTH_SQL_NOT_RESPONDING => "Błąd połączenia z bazą danych. Zweryfikuj dane dostępowe i przeprowadź aktualizację bazy danych.",
        _ => "Nieznany błąd"
    };

    private void Ok()
    {
        // Returning DialogResult.Ok(true) lets whoever opened the dialog tell an Ok click apart
        // from a cancelled dialog.
        MudDialog.Close(DialogResult.Ok(true));
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddAttribute(1, "DialogContent", (RenderFragment)RenderDialogContent);
        // Sequence numbers run on across the helper methods (2–16 for content, 18–24 for actions)
        // and must stay fixed per call site so the renderer can diff reliably.
        builder.AddAttribute(17, "DialogActions", (RenderFragment)RenderDialogActions);
        builder.CloseComponent();
    }

    private void RenderDialogContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudText>(2);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(text => text.AddContent(4, Message)));
        builder.CloseComponent();

        // A null or empty list renders only the main message, with no details panel.
        if (Messages != null && Messages.Any())
        {
            builder.OpenComponent<MudExpansionPanels>(5);
            builder.AddComponentParameter(6, "Elevation", 0);
            builder.AddAttribute(7, "ChildContent", (RenderFragment)RenderDetailsPanel);
            builder.CloseComponent();
        }
    }

    private void RenderDetailsPanel(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudExpansionPanel>(8);
        builder.AddComponentParameter(9, "Text", "Szczegóły");
        builder.AddAttribute(10, "ChildContent", (RenderFragment)(panel =>
        {
            // Each message gets its own paper in list order, and foreach gives every lambda its
            // own msg.
            foreach (var msg in Messages)
            {
                panel.OpenComponent<MudPaper>(11);
                panel.AddComponentParameter(12, "Class", "pa-4");
                panel.AddAttribute(13, "ChildContent", (RenderFragment)(paper =>
                {
                    paper.OpenComponent<MudText>(14);
                    paper.AddAttribute(15, "ChildContent", (RenderFragment)(text => text.AddContent(16, msg)));
                    paper.CloseComponent();
                }));
                panel.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

    private void RenderDialogActions(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(18);
        builder.AddComponentParameter(19, "Class", "gap-4");
        builder.AddComponentParameter(20, "Color", Color.Primary);
        builder.AddComponentParameter(21, "Variant", Variant.Text);
        builder.AddComponentParameter(22, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Ok));
        builder.AddAttribute(23, "ChildContent", (RenderFragment)(button => button.AddContent(24, "Ok")));
        builder.CloseComponent();
    }
}
