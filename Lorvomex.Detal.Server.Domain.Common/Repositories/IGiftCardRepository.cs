/*
 * Declares an asynchronous lookup that takes a card number string and yields its balance DTO.
 */
using System.Threading.Tasks;
using Lorvomex.Detal.Server.Domain.Common.Data;

namespace Lorvomex.Detal.Server.Domain.Common.Repositories
{
    public interface IGiftCardRepository
    {
        Task<RetrieveGiftCardBalanceDto> GetBalanceByCardNumber(string cardNumber);
    }
}
