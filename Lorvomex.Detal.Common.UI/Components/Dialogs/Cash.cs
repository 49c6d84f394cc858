/*
 * Cash amounts for a dialog. Each preset's value equals its amount, AnotherAmount is 0, FullAmount
 * is -1, and Custom shares the value 0 with AnotherAmount.
 */
using System.ComponentModel;
namespace Lorvomex.Detal.Common.UI.Components.Dialogs;

public enum Cash
{
    [Description("20")]
    Twenty = 20,
    [Description("50")]
    Fifty = 50,
    [Description("100")]
    Hundred = 100,
    [Description("150")]
    HundredAndFifty = 150,
    [Description("200")]
    TwoHundred = 200,
    [Description("Inna kwota")]
    AnotherAmount = 0,
    [Description("Pełna kwota")]
    FullAmount = -1,
    Custom = AnotherAmount
}
