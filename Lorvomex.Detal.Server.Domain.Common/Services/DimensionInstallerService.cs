/*
 * Registers dimensions through two stored procedures. A dimension either draws its values from a
 * dictionary found by GUID, or has a plain value type taken from DictionaryType. The service keeps
 * no state beyond the repository.
 */
using Lorvomex.Detal.DataAccess.Extensions;
using Lorvomex.Detal.DataAccess.Repositories;

namespace Lorvomex.Detal.Server.Domain.Common.Services;

public class DimensionInstallerService
{
    private readonly DapperRepository dapperRepository;

    public DimensionInstallerService(DapperRepository dapperRepository)
    {
        this.dapperRepository = dapperRepository;
    }

    /// <summary>
    /// Creates a dimension whose values come from the dictionary with the given GUID. The new
    /// dimension gets the caller's own GUID.
    /// </summary>
    public void AddDimensionOfDictionaryType(string name, string symbol, Guid dictionaryGuid, Guid dimensionGuid)
    {
        dapperRepository.ExecuteProcedure("pos.AddDimensionOfDictionaryType", new List<System.Data.SqlClient.SqlParameter>()
            .AddParameter("@Name", System.Data.SqlDbType.NVarChar, name)
            .AddParameter("@Symbol", System.Data.SqlDbType.NVarChar, symbol)
            .AddParameter("@DictionaryGUID", System.Data.SqlDbType.UniqueIdentifier, dictionaryGuid)
            .AddParameter("@DimensionGUID", System.Data.SqlDbType.UniqueIdentifier, dimensionGuid)
        );
    }

    public void AddDimensionOfType(string name, 
        string symbol, 
        DictionaryType type, 
        Guid dimensionGuid)
    {
        dapperRepository.ExecuteProcedure("pos.AddDimensionOfType", new List<System.Data.SqlClient.SqlParameter>()
            .AddParameter("@Name", System.Data.SqlDbType.NVarChar, name)
            .AddParameter("@Symbol", System.Data.SqlDbType.NVarChar, symbol)
            .AddParameter("@Type", System.Data.SqlDbType.Int, type)
            .AddParameter("@DimensionGUID", System.Data.SqlDbType.UniqueIdentifier, dimensionGuid)
        );
    }

    public enum DictionaryType
    {
        String = 1,
        Int16 ,
        Int32 ,
        Int64 ,
        DateTime,
        Boolean,
        Decimal,
        Double,
    }
}
