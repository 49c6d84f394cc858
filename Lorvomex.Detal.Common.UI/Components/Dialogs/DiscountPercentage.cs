/*
 * Preset discount percentages from 5 to 50; each value equals its percentage, and its description
 * holds the same number.
 */
using System.ComponentModel;

namespace Lorvomex.Detal.Common.UI.Components.Dialogs
{
    public enum DiscountPercentage
    {
        [Description("5")] _5 = 5,
        [Description("10")] _10 = 10,
        [Description("15")] _15 = 15,
        [Description("20")] _20 = 20,
        [Description("30")] _30 = 30,
        [Description("50")] _50 = 50
    }
}
