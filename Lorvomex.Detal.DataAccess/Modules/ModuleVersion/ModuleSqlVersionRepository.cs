/*
 * Reads and writes the stored schema version of a module, keyed by the module's Guid, through
 * DapperRepository. Lookups call a stored procedure whose name is built from the table definition
 * registered for ModuleSqlVersion. Saving reuses the existing row when one is found, otherwise it
 * creates a new entity, and passes it to InsertOrUpdate.
 */
using Lorvomex.Detal.DataAccess.Providers;
using Lorvomex.Detal.DataAccess.Repositories;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace Lorvomex.Detal.DataAccess.Modules.ModuleVersion;

public class ModuleSqlVersionRepository : IModuleSqlVersionRepository
{
    private readonly DapperRepository dapperRepository;
    private readonly ITableDefinitionContainer tableDefinitionsContainer;

    public ModuleSqlVersionRepository(DapperRepository dapperRepository, ITableDefinitionContainer tableDefinitionsContainer)
    {
        this.dapperRepository = dapperRepository;
        this.tableDefinitionsContainer = tableDefinitionsContainer;
    }
    

    public int RetrieveVersionByGuid(Guid guid)
    {
        var entity = RetrieveModuleSqlVersion(guid);

        // No row, or a lookup turned into null by the exception filter below, gives version 0.
        return entity?.ModuleVersion ?? 0;
    }

    public void SaveDbVersion(Guid guid, int version, string description)
    {
        var entity = RetrieveModuleSqlVersion(guid) ?? new ModuleSqlVersion();

        entity.ModuleGuid = guid;
        entity.ModuleDescription = description;
        entity.ModuleVersion = version;

        dapperRepository.InsertOrUpdate(entity);
    }
    private ModuleSqlVersion? RetrieveModuleSqlVersion(Guid guid)
    {
        try{
            var tableDef = tableDefinitionsContainer.Get<ModuleSqlVersion>();

            var parameters = new List<SqlParameter>();

            parameters.Add(new SqlParameter("@ModuleGuid", System.Data.SqlDbType.UniqueIdentifier)
            {
                Value = guid
            });

            // For ModuleSqlVersionTable this gives dbo.POS_ModuleSqlVersions_RetrieveByModuleGuid.
            var procName = $"{tableDef.Schema}.{tableDef.Name}_RetrieveByModuleGuid";

            return dapperRepository.Retrieve<ModuleSqlVersion?>(procName, parameters);
        } catch (SqlException e) when (e.Number == 2812)
        {
            return null;
        }
    }
}
