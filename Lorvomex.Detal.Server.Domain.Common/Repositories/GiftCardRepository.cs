/*
 * Looks up a gift card's balance by its card number, using a stored procedure run through
 * DapperRepository.
 */
using Lorvomex.Detal.DataAccess.Extensions;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Domain.Common.Data;

namespace Lorvomex.Detal.Server.Domain.Common.Repositories;

public class GiftCardRepository : IGiftCardRepository
{
    private readonly DapperRepository dapperRepository;

    public GiftCardRepository(DapperRepository dapperRepository)
    {
        this.dapperRepository = dapperRepository;
    }

    public Task<RetrieveGiftCardBalanceDto> GetBalanceByCardNumber(string cardNumber) => dapperRepository.ExecuteProcedureAsync<RetrieveGiftCardBalanceDto>(
        "pos.GiftCards_CheckBalanceByCardNumber",
        new List<System.Data.SqlClient.SqlParameter>()
            .AddParameter("@CardNumber", System.Data.SqlDbType.NVarChar, cardNumber)
    );
}
