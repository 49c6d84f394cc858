/*
 * Describes the contractor module's SQL resources to the data access layer: a namespace for SQL
 * files, a fixed module Guid, a description and a database version number. The base class receives
 * only the table definition container.
 */
using Lorvomex.Detal.DataAccess.Definitions;
using Lorvomex.Detal.DataAccess.Providers;
using Lorvomex.Detal.DataAccess.Services;

namespace Lorvomex.Detal.Server.Domain.Contractors;

public class SqlModule : SqlModuleDefinition, ISqlModuleDefinition
{
    public SqlModule(ITableDefinitionContainer tableDefinitionContainer, IProcedureCreator procedureCreator, ITableCreator tableCreator)
        : base(tableDefinitionContainer)
    {
    }

    public string SqlFilesNamespace => "Lorvomex.Detal.Server.Domain.Contractors.Sql";

    /// <summary>
    /// A new Guid is built on each read, but the value is always the same.
    /// </summary>
    public Guid ModuleGuid => new Guid("13368EAC-92DC-4595-8053-BE1FBA2A6719");

    public string ModuleDescription => "Moduł kontrahentów";

    public int DbVersion => 7;
}
