/*
 * Schema step for the PaymentHistory table, registered under database version 1. It creates the
 * table and then alters the procedures matching that table's name and schema. TableDefinition is
 * inherited from SqlCreatorDefinition, and SqlModule attaches this creator to PaymentHistoryTable
 * through CustomizeTable.
 */
using Lorvomex.Detal.DataAccess.Definitions;
using Lorvomex.Detal.DataAccess.Services;
using Lorvomex.Detal.Server.Domain.Payments.Entities;
using Lorvomex.Detal.Server.Domain.Payments.TableDefinitions;

namespace Lorvomex.Detal.Server.Domain.Payments.SqlCreators;

public class PaymentHistorySqlCreator : SqlCreatorDefinition, ISqlCreatorDefinition
{
    private readonly IProcedureCreator procedureCreator;
    private readonly ITableCreator tableCreator;

    public PaymentHistorySqlCreator(IProcedureCreator procedureCreator, ITableCreator tableCreator)
    {
        this.procedureCreator = procedureCreator;
        this.tableCreator = tableCreator;
    
        AddForVersion(1, ForVersion_1);
    }

    private void ForVersion_1()
    {
        // The table comes first so that the procedure step finds it.
        tableCreator.CreateTable(TableDefinition);
        procedureCreator.AlterProcedureDefinition(TableDefinition.Name, TableDefinition.Schema);
    }
}
