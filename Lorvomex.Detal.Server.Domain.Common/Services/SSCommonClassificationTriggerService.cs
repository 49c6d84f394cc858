/*
 * Creates SQL triggers that copy changes from a table into a companion history table, whose name
 * is the table name followed by Rep. Each method asks stored procedures for column lists and SET
 * fragments, builds SQL text from them, fills a format template read from the embedded Scripts
 * resource, and runs the result as one command. The insert and update triggers both build the same
 * UPDATE statement, which joins the table to the inserted pseudo-table on ElementId; the delete
 * trigger instead passes a declared @ElementId variable. The methods share no state beyond the
 * repository, and each one reads the Rep table's columns as they stand when it is called.
 */
using Lorvomex.Detal.DataAccess.Extensions;
using Lorvomex.Detal.DataAccess.Repositories;
using System.Globalization;
using System.Resources;

namespace Lorvomex.Detal.Server.Domain.Common.Services;


public class SSCommonClassificationTriggerService
{
    private readonly DapperRepository dapperRepository;

    public SSCommonClassificationTriggerService(DapperRepository dapperRepository)
    {
        this.dapperRepository = dapperRepository;
    }

    /// <summary>
    /// The template named PrepareHistoryTriggerInsertStmnt receives the table name, both qualified
    /// names, the history column list twice, the number 2, and the UPDATE statement, in that order.
    /// </summary>
    public void CreateTriggerInsert(string tableName, string schema)
    {
        var resourceManager = new ResourceManager("Lorvomex.Detal.Server.Domain.Common.Sql._001.Scripts", this.GetType().Assembly);

        // With schema "dbo" and table "Colors", this gives dbo.[Colors], and the next line gives
        // dbo.[ColorsRep]. The schema itself is not bracketed.
        var schemaAndTable = schema + ".[" + tableName + "]";

        var historySchemaAndTableName = schema + ".[" + tableName + "Rep]";

        // The column list comes from the Rep table, not from the base table, with the names joined
        // by ", ".
        var columnStatement = string.Join(", ", dapperRepository.RetrieveList<string>("pos.GetColumnsSet", new List<System.Data.SqlClient.SqlParameter>()
            .AddParameter("@TableName", System.Data.SqlDbType.NVarChar, tableName + "Rep")
            .AddParameter("@SchemaName", System.Data.SqlDbType.NVarChar, schema)));

        // The same list fills two template slots, {3} and {4}.
        var columnStatementJoin = columnStatement;
        var statement = "UPDATE " + schemaAndTable + Environment.NewLine + "\tSET ";
        // Each fragment returned by the procedure goes on its own indented line after SET.
        statement += string.Join(Environment.NewLine + "\t\t", dapperRepository.RetrieveList<string>("pos.GetUpdateDictValuesStmt", new List<System.Data.SqlClient.SqlParameter>()
            .AddParameter("@TableName", System.Data.SqlDbType.NVarChar, tableName)
            .AddParameter("@SchemaName", System.Data.SqlDbType.NVarChar, schema)));

        // Trimming strips commas only from the ends of the whole statement, which starts with
        // UPDATE. So if the last fragment ends in a comma it is dropped, while the commas between
        // fragments stay.
        statement = statement.Trim(',');
        statement += Environment.NewLine;
        // The base table is aliased as the table name plus 0, for example Colors0, and is joined
        // to inserted on ElementId. The fragments from GetUpdateDictValuesStmt are expected to use
        // these aliases.
        statement += $"\t FROM {schemaAndTable} as {tableName}0 INNER JOIN inserted as inserted1 ON (inserted1.[ElementId]={tableName}0.[ElementId]) ;";

        using (ResourceSet resourceSet = resourceManager.GetResourceSet(CultureInfo.CurrentCulture, true, true))
        {
            // string.Format fills the template's numbered placeholders; a template that uses a
            // placeholder index beyond the seven arguments given would make Format throw.
            dapperRepository.ExecuteCommand(string.Format(
                resourceManager.GetString("PrepareHistoryTriggerInsertStmnt"),
                tableName,
                schemaAndTable,
                historySchemaAndTableName,
                columnStatementJoin,
                columnStatement,
                2,
                statement), null);
        }
    }

    /// <summary>
    /// Builds the update trigger. It adds a separate list of update columns and a FROM/JOIN clause
    /// to the same pieces that the insert trigger uses.
    /// </summary>
    public void CreateTriggerUpdate(string tableName, string schema)
    {
        var resourceManager = new ResourceManager("Lorvomex.Detal.Server.Domain.Common.Sql._001.Scripts", this.GetType().Assembly);
        
        var schemaAndTable = schema + ".[" + tableName + "]";

        var historySchemaAndTableName = schema + ".[" + tableName + "Rep]";

        // Only this parameter maps a null table name to an empty string; the string concatenations
        // in this method already turn null into an empty string on their own.
        var columnStatementUpdate = string.Join(", ",
                                    dapperRepository.RetrieveList<string>("pos.GetColumnsSetUpdate",
                                    new List<System.Data.SqlClient.SqlParameter>()
                                        .AddParameter("@TableName", System.Data.SqlDbType.NVarChar, (tableName ?? ""))
                                        .AddParameter("@SchemaName", System.Data.SqlDbType.NVarChar, schema)));

        var columnStatement = string.Join(", ",
                              dapperRepository.RetrieveList<string>("pos.GetColumnsSet",
                              new List<System.Data.SqlClient.SqlParameter>()
                                .AddParameter("@TableName", System.Data.SqlDbType.NVarChar, tableName + "Rep")
                                .AddParameter("@SchemaName", System.Data.SqlDbType.NVarChar, schema)));

        // This is the FROM clause of the main UPDATE without its closing semicolon, passed as its
        // own placeholder {5}.
        string columnStatementHistoryJoin = $"\t FROM {schemaAndTable} as {tableName}0 INNER JOIN inserted as inserted1 ON (inserted1.[ElementId]={tableName}0.[ElementId]) ";
        string statement = "UPDATE " + schemaAndTable + Environment.NewLine + "\tSET ";
        statement += string.Join(Environment.NewLine + "\t\t",
                     dapperRepository.RetrieveList<string>("pos.GetUpdateDictValuesStmt",
                     new List<System.Data.SqlClient.SqlParameter>()
                        .AddParameter("@TableName", System.Data.SqlDbType.NVarChar, tableName)
                        .AddParameter("@SchemaName", System.Data.SqlDbType.NVarChar, schema)));

        statement = statement.Trim(',');
        statement += Environment.NewLine;
        statement += $"\t FROM {schemaAndTable} as {tableName}0 INNER JOIN inserted as inserted1 ON (inserted1.[ElementId]={tableName}0.[ElementId]) ;";

        using (ResourceSet resourceSet = resourceManager.GetResourceSet(CultureInfo.CurrentCulture, true, true))
        {
            // The placeholders are filled in this order: the table name, both qualified names, the
            // Rep columns, the update columns, the join clause, 3, an empty string, and the UPDATE
            // statement.
            dapperRepository.ExecuteCommand(
                string.Format(resourceManager.GetString("PrepareHistoryTriggerUpdateStmnt"), 
                tableName,
                schemaAndTable,
                historySchemaAndTableName, 
                columnStatement, 
                columnStatementUpdate, 
                columnStatementHistoryJoin, 
                3,
                string.Empty, 
                statement), null);
        }
    }  

    /// <summary>
    /// Builds the delete trigger. Instead of an UPDATE, it works with an ElementId held in a
    /// declared variable.
    /// </summary>
    public void CreateTriggerDelete(string tableName, string schema)
    {
        var resourceManager = new ResourceManager("Lorvomex.Detal.Server.Domain.Common.Sql._001.Scripts", this.GetType().Assembly);
        
        var schemaAndTable = schema + ".[" + tableName + "]";

        var historySchemaAndTableName = schema + ".[" + tableName + "Rep]";

        // Joins on the ElementId column under the alias d.
        var columnStatemenJoin = "d.[ElementId]";

        string query1 = string.Empty;
        // This list leaves out ElementId, which the template gets separately as "[ElementId], ". A
        // comma is appended so that more columns can follow it in the template.
        string columnStatement = string.Join(", ", dapperRepository.RetrieveList<string>("pos.GetColumnsSetWithoutElementId", new List<System.Data.SqlClient.SqlParameter>()
            .AddParameter("@TableName", System.Data.SqlDbType.NVarChar, (tableName + "Rep"))
            .AddParameter("@SchemaName", System.Data.SqlDbType.NVarChar, schema))) + ",";

        string actionColumnCode = "[ElementId], ";

        string valueSet = "@ElementId";

        string actionColumnName = "Guid";

        string declareStmnt = "DECLARE @ElementId int;";

        using (ResourceSet resourceSet = resourceManager.GetResourceSet(CultureInfo.CurrentCulture, true, true))
        {
            // The placeholders are filled in this order: the table name, the qualified table name,
            // the DECLARE statement, the join column, "Guid", an empty string, the history table,
            // the column list, the ElementId column text, 1, and @ElementId.
            dapperRepository.ExecuteCommand(
        string.Format(resourceManager.GetString("PrepareHistoryTriggerDeleteStmnt"), 
        tableName, 
        schemaAndTable, 
        declareStmnt, 
        columnStatemenJoin, 
        actionColumnName, 
        query1, 
        historySchemaAndTableName, 
        columnStatement, 
        actionColumnCode,
        1, 
        valueSet), null);
        }
    }
}
