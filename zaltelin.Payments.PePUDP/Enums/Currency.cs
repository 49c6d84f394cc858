 /*
  * Currencies keyed by their numeric currency codes; Description attributes carry localized
  * display names, which ToString ignores, printing member names such as PLN instead.
  */
 using System.ComponentModel;

namespace zaltelin.Payments.PePUDP.Enums
{
    public enum Currency
    {
        [Description("Zloty Polski")]
        PLN = 985,
        [Description("euro")]
        EUR = 978,
        [Description("Funt szterling")]
        GBP = 826,
        [Description("Dolar Amerykański")]
        USD = 840,
        [Description("Frank Szwajcarski")]
        CHF = 756
    }
}
