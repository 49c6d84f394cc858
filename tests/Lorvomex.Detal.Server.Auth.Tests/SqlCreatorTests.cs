/*
 * Checks the SQL text and parameters that table and procedure creators send to the Dapper
 * repository, with no database involved. RecordingRepository is a DispatchProxy standing in for
 * IDapperRepository. It appends every call to Calls as its first argument's text plus its
 * SqlParameter list, so tests can read back what would have run and in what order. Each test
 * creates a fresh proxy, drives TableCreator, ProcedureCreator or a whole SqlModule against it,
 * then asserts on statement prefixes, column fragments, procedure name slices and parameter
 * values.
 */
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using Lorvomex.Detal.DataAccess.Definitions;
using Lorvomex.Detal.DataAccess.Modules.ModuleVersion;
using Lorvomex.Detal.DataAccess.Providers;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.DataAccess.Services;
using Lorvomex.Detal.Server.Auth;
using Xunit;

namespace Lorvomex.Detal.Server.Auth.Tests;

// Repozytorium zapisujące polecenia zamiast wysyłać je do SQL Server (bazy tu nie ma).
public class RecordingRepository : DispatchProxy
{
    /// <summary>
    /// One entry per intercepted call, kept in call order; tests clear it between phases to assert
    /// a fresh sequence.
    /// </summary>
    public List<(string Text, List<SqlParameter> Params)> Calls { get; } = new();

    /// <summary>
    /// Handles every interface method the same way. args[0] is cast to string as the command text,
    /// and args[1] is copied to a list when it is a SqlParameter sequence, otherwise an empty list
    /// is stored. Null is returned whatever the method's return type.
    /// </summary>
    protected override object? Invoke(MethodInfo? method, object?[]? args)
    {
        Calls.Add(((string)args![0]!, (args[1] as IEnumerable<SqlParameter>)?.ToList() ?? new()));
        return null;
    }

    /// <summary>
    /// DispatchProxy.Create returns an instance of a generated type derived from
    /// RecordingRepository, so the same object serves as the repository and, after the cast through
    /// object, as the log.
    /// </summary>
    public static (IDapperRepository Repo, RecordingRepository Log) Create()
    {
        var repo = DispatchProxy.Create<IDapperRepository, RecordingRepository>();
        return (repo, (RecordingRepository)(object)repo);
    }
}

public class SqlCreatorTests
{
    /// <summary>
    /// Single throws when the name is missing or repeated, so a lookup also asserts that the
    /// parameter appears exactly once; the value is compared as text.
    /// </summary>
    private static string Param(List<SqlParameter> ps, string name) => ps.Single(p => p.ParameterName == name).Value!.ToString()!;

    [Fact]
    public void Version_table_is_created_with_columns_types_and_primary_key()
    {
        var (repo, log) = RecordingRepository.Create();
        var table = new ModuleSqlVersionTable();
        table.AddMigration(new ModuleSqlVersionTable.InitMigration());

        new TableCreator(repo).CreateTable(table);

        // Assert.Single fails unless CreateTable issued exactly one statement for the whole table.
        var sql = Assert.Single(log.Calls).Text;
        Assert.StartsWith("CREATE TABLE [dbo].[POS_ModuleSqlVersions](", sql);
        Assert.Contains("[Id] [Int] IDENTITY(1,1) NOT NULL,", sql);
        Assert.Contains("[CreatedBy] [Int] NULL,", sql);
        Assert.Contains("[CreatedAt] [DateTime] NULL DEFAULT(GetDate()),", sql);
        Assert.Contains("[ModuleGuid] [UniqueIdentifier] NOT NULL,", sql);
        Assert.Contains("[ModuleDescription] [NVarChar](MAX) NOT NULL,", sql);
        Assert.Contains("CONSTRAINT[PK_POS_ModuleSqlVersions] PRIMARY KEY CLUSTERED", sql);
    }

    [Fact]
    public void Auth_module_versions_create_tables_keys_migrations_and_procedures_in_order()
    {
        var (repo, log) = RecordingRepository.Create();
        // Both creators share one recording repository, so all statements of the module land in
        // one ordered log.
        var module = new SqlModule(new TableDefinitionContainer(), new ProcedureCreator(repo), new TableCreator(repo));

        // Tak jak DbCreator: kolejne wersje modułu, twórcy przypisani do wersji.
        for (var version = 1; version <= module.DbVersion; version++)
            foreach (var creator in module.Creators.Where(c => c.DbVersions.Contains(version)))
            {
                // Within a version, each creator runs RunOutOfScope before RunInScope, and every
                // creator of one version finishes before the next version starts.
                creator.RunOutOfScope(version);
                creator.RunInScope(version);
            }

        var texts = log.Calls.Select(c => c.Text).ToList();
        // FindIndex yields -1 when no statement starts with the prefix; indexing texts with -1 in
        // the asserts below then throws, so a missing CREATE still fails the test.
        int Index(string start) => texts.FindIndex(t => t.StartsWith(start));
        // RefreshTokens references AppUsers(UserId) by foreign key, so AppUsers must be created
        // first.
        Assert.True(Index("CREATE TABLE [pos].[AppUsers]") < Index("CREATE TABLE [pos].[RefreshTokens]"));
        Assert.Contains("[UserId] [Int] NOT NULL UNIQUE,", texts[Index("CREATE TABLE [pos].[AppUsers]")]);
        Assert.Contains("[UserId] [Int] NOT NULL FOREIGN KEY REFERENCES [pos].[AppUsers](UserId),", texts[Index("CREATE TABLE [pos].[RefreshTokens]")]);
        Assert.Contains(texts, t => t.StartsWith("ALTER TABLE [pos].[RefreshTokens]") && t.Contains("ALTER COLUMN [Sid] [UniqueIdentifier] NULL"));

        var twoKeys = log.Calls.Where(c => c.Text.EndsWith("ByTwoKeys") && Param(c.Params, "@TableName") == "pos.RefreshTokens").ToList();
        // The slice drops a fixed 31-character prefix and the 9-character "ByTwoKeys" suffix,
        // leaving only the operation name in the order it was emitted.
        Assert.Equal(new[] { "Retrieve", "Update", "Insert", "Delete" }, twoKeys.Select(c => c.Text[31..^9]));
        Assert.Equal("UniqueIdentifier", Param(twoKeys[0].Params, "@secKeyType"));
        Assert.Equal("=", Param(twoKeys[0].Params, "@firstKeyComparisonType"));
        Assert.DoesNotContain(twoKeys[2].Params, p => p.ParameterName == "@firstKeyType"); // Insert bez typów i porównań
    }

    [Fact]
    public void Read_only_tables_get_only_retrieve_procedures()
    {
        var (repo, log) = RecordingRepository.Create();
        var creator = new ProcedureCreator(repo);

        // With readOnly the table-level call yields only CountRows, Retrieve and RetrieveAll, and
        // the one-key call adds only RetrieveByOtherField.
        creator.AlterProcedureDefinition("Labels", "pos", readOnly: true);
        creator.AlterProcedureDefinitionOneKey("Labels", "pos", "Code", "nvarchar(50)", readOnly: true);
        Assert.Equal(new[] { "CountRows", "Retrieve", "RetrieveAll", "RetrieveByOtherField" }, log.Calls.Select(c => c.Text[31..]));

        log.Calls.Clear();
        creator.AlterProcedureDefinition("Labels", "pos", excludeInsertIdReturn: true);
        // Without readOnly all six procedures are emitted; Calls[2] is the Insert, the one that
        // carries @excludeInsertIdReturn.
        Assert.Equal(new[] { "CountRows", "Update", "Insert", "Delete", "Retrieve", "RetrieveAll" }, log.Calls.Select(c => c.Text[31..]));
        // @TableName joins schema and table as "pos.Labels".
        Assert.Equal("pos.Labels", Param(log.Calls[0].Params, "@TableName"));
        Assert.Contains(log.Calls[2].Params, p => p.ParameterName == "@excludeInsertIdReturn");
    }
}
