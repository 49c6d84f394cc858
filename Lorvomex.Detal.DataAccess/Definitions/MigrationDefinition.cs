/*
 * Collects an ordered list of column migration steps (create, alter, drop) that a derived class
 * builds in its constructor, along with a version number. MigrationEntities exposes the list. Each
 * protected builder method wraps a new step, appends it through AddMigrationEntity and returns it
 * with its own type, so the extension methods can chain further settings onto it. Calling
 * AsInitial marks the definition as the first one, sets Version to 1 and limits later additions to
 * column creation.
 */
using Lorvomex.Detal.DataAccess.Abstractions;
using Lorvomex.Detal.DataAccess.Extensions;
using Lorvomex.Detal.DataAccess.Migrations;
using System.Data;

namespace Lorvomex.Detal.DataAccess.Definitions;

public abstract class MigrationDefinition
{
    public int Version { get; private set; }
    public bool IsInitial { get; private set; }
    public IReadOnlyCollection<IMigrationEntity> MigrationEntities => migrationEntities;

    /// <summary>
    /// Keeps insertion order, so steps are listed in the order the constructor added them.
    /// </summary>
    List<IMigrationEntity> migrationEntities;

    public MigrationDefinition()
    {
        migrationEntities = new List<IMigrationEntity>();
    }

    protected CreateColumn CreateColumn(string columnName, SqlDbType dbType)
        => (CreateColumn)AddMigrationEntity(new CreateColumn(columnName, dbType));

    /// <summary>
    /// Zmiana definicji kolumny
    /// </summary>
    /// <param name="columnName">Nazwa kolumny</param>
    /// <param name="dbType">Zmiana typu kolumny</param>
    /// <param name="isNullable">Zmiana nullowalności kolumny</param>
    protected AlterColumn AlterColumn(string columnName,SqlDbType dbType, bool isNullable = false)
        => (AlterColumn)AddMigrationEntity( new AlterColumn(columnName, dbType, isNullable));

    protected DropColumn DropColumn(string columnName)
        => (DropColumn)AddMigrationEntity(new DropColumn(columnName));

    private IMigrationEntity AddMigrationEntity(IMigrationEntity migrationEntity)
    {
        if (migrationEntity is null)
            throw new ArgumentNullException(nameof(migrationEntity));

        // The check runs when a step is added, so AsInitial must be called before any step is
        // added; steps added earlier are not rejected afterwards.
        if (IsInitial && migrationEntity is not Migrations.CreateColumn)
            throw new Exception();

        migrationEntities.Add(migrationEntity);

        return migrationEntity;
    }

    /// <summary>
    /// Both overloads add the same five columns; this one adds no foreign keys, and CreatedAt
    /// defaults to GetDate().
    /// </summary>
    protected void CreateDefaultColumns()
    {
        CreateColumn("Id", SqlDbType.Int).AsIdentifier();
        CreateColumn("CreatedBy", SqlDbType.Int).AsNullable();
        CreateColumn("CreatedAt", SqlDbType.DateTime).AsNullable().SetDefaultValue("GetDate()");
        CreateColumn("ModifiedBy", SqlDbType.Int).AsNullable();
        CreateColumn("ModifiedAt", SqlDbType.DateTime).AsNullable();
    }

    /// <summary>
    /// CreatedBy and ModifiedBy also get foreign keys to the given users table column; a blank
    /// table or column name makes SetForeignKey throw.
    /// </summary>
    protected void CreateDefaultColumns(string usersTableName, string usersColumnName, string? usersTableScheme = null)
    {
        CreateColumn("Id", SqlDbType.Int).AsIdentifier();
        CreateColumn("CreatedBy", SqlDbType.Int).AsNullable().SetForeignKey(usersTableName, usersColumnName, usersTableScheme);
        CreateColumn("CreatedAt", SqlDbType.DateTime).AsNullable().SetDefaultValue("GetDate()");
        CreateColumn("ModifiedBy", SqlDbType.Int).AsNullable().SetForeignKey(usersTableName, usersColumnName, usersTableScheme);
        CreateColumn("ModifiedAt", SqlDbType.DateTime).AsNullable();
    }

    protected void SetVersion(int version)
    {
        Version = version;
    }

    protected void AsInitial()
    {
        IsInitial = true;
        Version = 1;
    }
}
