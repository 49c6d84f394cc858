/*
 * Asynchronously asks for a gift card number or a client card number, returned as strings.
 */
namespace Lorvomex.Detal.Common.UI.Services
{
    public interface ICardScannerDialogService
    {
        Task<string> GetGiftCardNumberAsync();
        Task<string> GetClientCardNumberAsync();
    }
}
