/*
 * Declares the payments database module: the namespace of its SQL files, a fixed module id, a
 * description and database version 9. The constructor pairs each table definition with its creator
 * and initial migration. The creators register steps for versions 1 and 8, both at or below
 * DbVersion.
 */
using Lorvomex.Detal.DataAccess.Definitions;
using Lorvomex.Detal.DataAccess.Providers;
using Lorvomex.Detal.DataAccess.Services;
using Lorvomex.Detal.Server.Domain.Payments.SqlCreators;
using Lorvomex.Detal.Server.Domain.Payments.TableDefinitions;
using System;

namespace Lorvomex.Detal.Server.Domain.Payments;

public class SqlModule : SqlModuleDefinition, ISqlModuleDefinition
{
    public string SqlFilesNamespace => "Lorvomex.Detal.Server.Domain.Payments.Sql";
    /// <summary>
    /// The Guid is parsed from a constant string on each read, so every access returns the same
    /// value.
    /// </summary>
    public Guid ModuleGuid => new("5E525337-3F48-4BD9-89FD-F4D9B26CE62E");
    public string ModuleDescription => "Moduł płatności";
    public int DbVersion => 9;
        
    public SqlModule(ITableDefinitionContainer tableDefinitionContainer, IProcedureCreator procedureCreator, ITableCreator tableCreator) : base(tableDefinitionContainer)
    {
        // Each chain links one table definition to its creator and migration, so a new table needs
        // its own CustomizeTable chain here.
        CustomizeTable(new PaymentHistoryTable())
            .AddCreator(new PaymentHistorySqlCreator(procedureCreator, tableCreator))
            .AddMigration(new PaymentHistoryTable.InitMigration());

        CustomizeTable(new AdyenTerminalRequestTable())
            .AddCreator(new AdyenTerminalRequestSqlCreator(procedureCreator, tableCreator))
            .AddMigration(new AdyenTerminalRequestTable.InitMigration());
    }
}
