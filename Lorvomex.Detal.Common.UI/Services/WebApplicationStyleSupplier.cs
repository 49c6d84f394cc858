/*
 * Builds the MudBlazor theme once in the constructor and exposes it with two footer colors.
 * Typography defaults to the nested Quicksand style, with Arial and sans-serif as fallbacks, and
 * headings H1–H5 plus both body styles use weight 500. The light palette sets brand colors.
 * Primary and TextSecondary share the value returned by FooterLoginColor, and Tertiary and Error
 * share one value.
 */
using Lorvomex.Detal.Common.UI.Interfaces;
using MudBlazor;

namespace Lorvomex.Detal.Common.UI.Services;

public class WebApplicationStyleSupplier : IWebApplicationStyleSupplier
{
    /// <summary>
    /// Replaces the default MudBlazor typography. The font list falls back in order when a font is
    /// unavailable.
    /// </summary>
    public class Quicksand : Default
    {
        public Quicksand()
        {
            FontFamily = new[] { "Quicksand", "Arial", "sans-serif" };
            FontSize = ".875rem";
            FontWeight = 500;
            LineHeight = 1.43;
            LetterSpacing = ".01071em";
        }
    }

    private readonly MudTheme mudBlazorTheme;
    /// <summary>
    /// The same theme instance is returned on every access, so changes made through it are seen by
    /// all callers.
    /// </summary>
    public MudTheme MudBlazorTheme => mudBlazorTheme;

    public string FooterLoginColor => "#423980";
    public string FooterStandardColor => "#9D9D9E";

    public WebApplicationStyleSupplier()
    {
        // Only the light palette is set, so any other palette keeps MudBlazor's defaults.
        mudBlazorTheme = new MudTheme
        {
            Typography = new Typography
            {
                Default = new Quicksand(),
                H1 = new H1 { FontWeight = 500 },
                H2 = new H2 { FontWeight = 500 },
                H3 = new H3 { FontWeight = 500 },
                H4 = new H4 { FontWeight = 500 },
                H5 = new H5 { FontWeight = 500 },
                Body1 = new Body1 { FontWeight = 500 },
                Body2 = new Body2 { FontWeight = 500 },
            },
            PaletteLight = new PaletteLight()
            { 
                Primary = "#423980",
                Secondary = "#3F88C5",
                Tertiary = "#DA3E52",
                Error = "#DA3E52",
                Warning = "#F99500",
                Success = "#00DC00",
                TextPrimary = "#3F88C5",
                TextSecondary = "#423980",
                Dark = "#2E294E",
                Info = "#808080"
            }
        };
    }
}
