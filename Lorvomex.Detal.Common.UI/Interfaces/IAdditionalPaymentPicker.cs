/*
 * Lets the user pick an additional payment method asynchronously.
 */
using Lorvomex.Detal.Common.Application.Models;

namespace Lorvomex.Detal.Common.UI.Interfaces;
public interface IAdditionalPaymentPicker
{
    Task<AdditionalPaymentMethod> PickAdditionalPayment();
}
