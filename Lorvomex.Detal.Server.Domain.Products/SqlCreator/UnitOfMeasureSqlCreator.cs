/*
 * Schema steps for the UnitsOfMeasure table. Version 7 creates the table and its procedures in one
 * step. Version 12 migrates the table to migration version 2 and regenerates the same procedures.
 * Both steps pass ElementId as an int single key.
 */
using System.Data;
using Lorvomex.Detal.DataAccess.Definitions;
using Lorvomex.Detal.DataAccess.Services;
using Lorvomex.Detal.Server.Domain.Products.TableDefinitions;

namespace Lorvomex.Detal.Server.Domain.Products.SqlCreator;

public class UnitOfMeasureSqlCreator : SqlCreatorDefinition, ISqlCreatorDefinition
{
    private readonly IProcedureCreator procedureCreator;
    private readonly ITableCreator tableCreator;

    public UnitOfMeasureSqlCreator(
        IProcedureCreator procedureCreator,
        ITableCreator tableCreator)
    {
        this.procedureCreator = procedureCreator;
        this.tableCreator = tableCreator;

        AddForVersion(7, ForVersion_7);
        AddForVersion(12, ForVersion_12);
    }

    private void ForVersion_7()
    {
        tableCreator.CreateTable(TableDefinition);
        procedureCreator.AlterProcedureDefinition(TableDefinition.Name, TableDefinition.Schema, skipScreenData:false);
        procedureCreator.AlterProcedureDefinitionOneKey(TableDefinition.Name, TableDefinition.Schema, "ElementId", SqlDbType.Int);
    }
    
    private void ForVersion_12()
    {
        // Migration version 2 is AddLiterConverterMigration, which adds IsVolumetric and
        // VolumetricConverter. The procedure calls that follow rebuild the procedures after those
        // columns exist.
        tableCreator.MigrateTable(TableDefinition, 2);
        procedureCreator.AlterProcedureDefinition(TableDefinition.Name, TableDefinition.Schema, skipScreenData:false);
        procedureCreator.AlterProcedureDefinitionOneKey(TableDefinition.Name, TableDefinition.Schema, "ElementId", SqlDbType.Int);
    }
}
