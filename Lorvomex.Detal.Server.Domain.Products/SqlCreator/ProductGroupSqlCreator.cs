/*
 * Schema steps for the ProductGroups table, keyed by module database version. Version 1 creates
 * the table. Version 5 migrates it to migration version 2, then regenerates its procedures,
 * including one keyed on ElementId as an int.
 */
using System.Data;
using Lorvomex.Detal.DataAccess.Definitions;
using Lorvomex.Detal.DataAccess.Services;
using Lorvomex.Detal.Server.Domain.Products.TableDefinitions;

namespace Lorvomex.Detal.Server.Domain.Products.SqlCreator;


public class ProductGroupSqlCreator : SqlCreatorDefinition, ISqlCreatorDefinition
{
    private readonly IProcedureCreator procedureCreator;
    private readonly ITableCreator tableCreator;

    public ProductGroupSqlCreator(
        IProcedureCreator procedureCreator,
        ITableCreator tableCreator)
    {
        this.procedureCreator = procedureCreator;
        this.tableCreator = tableCreator;

        AddForVersion(1, ForVersion_1);
        AddForVersion(5, ForVersion_5);
    }

    private void ForVersion_1()
    {
        tableCreator.CreateTable(TableDefinition);
    }

    private void ForVersion_5()
    {
        tableCreator.MigrateTable(TableDefinition, 2);
        // Procedures are altered after MigrateTable so that they are regenerated against the table
        // with its version-2 columns.
        procedureCreator.AlterProcedureDefinition(TableDefinition.Name, TableDefinition.Schema, skipScreenData:false);
        procedureCreator.AlterProcedureDefinitionOneKey(TableDefinition.Name, TableDefinition.Schema, "ElementId", SqlDbType.Int);
    }
}
