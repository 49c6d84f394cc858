/*
 * Schema step for the AdyenTerminalRequest table, registered under database version 8. It first
 * creates the table and then alters the procedures for that table's name and schema.
 * TableDefinition is inherited from SqlCreatorDefinition, and SqlModule pairs this creator with
 * AdyenTerminalRequestTable.
 */
using Lorvomex.Detal.DataAccess.Definitions;
using Lorvomex.Detal.DataAccess.Services;
using Lorvomex.Detal.Server.Domain.Payments.Entities;
using Lorvomex.Detal.Server.Domain.Payments.TableDefinitions;

namespace Lorvomex.Detal.Server.Domain.Payments.SqlCreators;

public class AdyenTerminalRequestSqlCreator : SqlCreatorDefinition, ISqlCreatorDefinition
{
    private readonly IProcedureCreator procedureCreator;
    private readonly ITableCreator tableCreator;

    public AdyenTerminalRequestSqlCreator(IProcedureCreator procedureCreator, ITableCreator tableCreator)
    {
        this.procedureCreator = procedureCreator;
        this.tableCreator = tableCreator;
    
        AddForVersion(8, ForVersion_8);
    }

    private void ForVersion_8()
    {
        // The table is created before the procedures are altered, since they are looked up by this
        // table's name and schema.
        tableCreator.CreateTable(TableDefinition);
        procedureCreator.AlterProcedureDefinition(TableDefinition.Name, TableDefinition.Schema);
    }
}
