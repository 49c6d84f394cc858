/*
 * Supplies the MudBlazor theme and two footer colour strings: one for login and one standard.
 */
using MudBlazor;
namespace Lorvomex.Detal.Common.UI.Interfaces
{
    public interface IWebApplicationStyleSupplier
    {
        MudTheme MudBlazorTheme { get; }
        string FooterLoginColor { get; }
        string FooterStandardColor { get; }
    }
}
