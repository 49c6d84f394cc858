/*
 * Reads the settings for non-VAT positions by calling a stored procedure through the shared
 * DapperRepository. The procedure takes no parameters, and its row maps onto
 * NonVatPositionSettings.
 */
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Shared.WellKnown;
using static Lorvomex.Detal.Server.Shared.WellKnown.LorvomexEnums;

namespace Lorvomex.Detal.Server.Domain.Common.Repositories;

public class CommonRepository : ICommonRepository
{
    private readonly DapperRepository dapperRepository;

    public CommonRepository(DapperRepository dapperRepository)
    {
        this.dapperRepository = dapperRepository;
    }

    /// <summary>
    /// Awaits the procedure call and passes on whatever the repository maps from its result.
    /// </summary>
    public async Task<NonVatPositionSettings> RetrieveNonVatPositionSettings()
    {
        return await dapperRepository.ExecuteProcedureAsync<NonVatPositionSettings>(
            "pos.RetrieveVatNpSettings"
        );
    }
}
