/*
 * Shows the current time by passing the element reference to the JavaScript function
 * CurrentTime.start after the first render.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace Lorvomex.Detal.Common.UI.Components
{
    public partial class CurrentTime
    {
        [Inject]
        IJSRuntime JS { get; set; }

        readonly DateTime initialDate = DateTime.Now;
        ElementReference currentTimeElement;

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Later renders return early, so the script starts once.
            if (!firstRender)
                return;

            await JS.InvokeVoidAsync("CurrentTime.start", currentTimeElement);
        }
    }
}
