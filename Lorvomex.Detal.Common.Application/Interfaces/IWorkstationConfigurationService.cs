/*
 * Asynchronously checks the gift card setup, or the setup of an additional payment method
 * identified by an int.
 */
namespace Lorvomex.Detal.Common.Application.Interfaces;
public interface IWorkstationConfigurationService
{
    Task<bool> VerifyGiftCardConfiguration();
    Task<bool> VerifyAdditionalPaymentConfiguration(int additionalPaymentMethod);
}
