/*
 * Payment choices: cancel, card or Blik.
 */
namespace Lorvomex.Detal.Common.UI.Models;

public enum PaymentOption
{
    Cancel,
    Card,
    Blik
}
