/*
 * Razor Pages model whose GET handler is empty, so it adds no page data.
 */
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace Lorvomex.Detal.Server.WebApi.Pages;

public class _HostModel : PageModel
{
    public void OnGet()
    {

    }
}
