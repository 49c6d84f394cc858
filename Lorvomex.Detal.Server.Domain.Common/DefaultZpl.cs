/*
 * Builds six ZPL label templates once, when the type is first used: three sizes, each with and
 * without a unit-price line.
 */
namespace Lorvomex.Detal.Server.Domain.Common;

/// <summary>
/// Domyślne etykiety ZPL (203 dpi) instalowane w tabeli Labels.
/// Znaczniki @(...) wypełnia klient przy wydruku (ZplPrepareService).
/// </summary>
public static class DefaultZpl
{
    public static readonly string _50x30_1 = Build(50, 30, true);
    public static readonly string _50x30_2 = Build(50, 30, false);
    public static readonly string _50x40_1 = Build(50, 40, true);
    public static readonly string _50x40_2 = Build(50, 40, false);
    public static readonly string _80x40_1 = Build(80, 40, true);
    public static readonly string _80x40_2 = Build(80, 40, false);

    private static string Build(int widthMm, int heightMm, bool withUnitPrices)
    {
        // Sizes are in millimetres at 8 dots per mm. Example for 50x30: width 400, height 240,
        // price font 240/5=48 and barcode height 240/6=40.
        int width = widthMm * 8, height = heightMm * 8, price = height / 5, barcode = height / 6;
        // Lines are placed upward from the barcode. For 50x30 the unit-price line sits at
        // y=240-40-70=130, the lowest-price line at 155 and the barcode at 180.
        var unitPrices = withUnitPrices
            ? $"^FO10,{height - barcode - 70}^A0N,20,20^FDCena za kg: @(PricePerKg) zl, za l: @(PricePerLiter) zl^FS\n"
            : string.Empty;
        // ^CI28 selects UTF-8 text, and ^FB wraps the name into at most 2 lines that are width
        // minus 20 dots wide.
        return "^XA\n^CI28\n" +
               $"^PW{width}\n^LL{height}\n" +
               $"^FO10,10^A0N,26,26^FB{width - 20},2,0,L^FD@(Name)^FS\n" +
               $"^FO10,70^A0N,{price},{price}^FD@(CurrentGrossPrice) zl/@(UnitOfMeasurement)^FS\n" +
               unitPrices +
               $"^FO10,{height - barcode - 45}^A0N,18,18^FDNajnizsza cena z 30 dni: @(CheapestMonthPrice) zl^FS\n" +
               $"^FO10,{height - barcode - 20}^BY2^BCN,{barcode},N,N,N^FD@(Barcode)^FS\n" +
               "^XZ";
    }
}
