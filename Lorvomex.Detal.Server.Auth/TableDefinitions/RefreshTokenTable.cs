/*
 * Maps RefreshToken to pos.RefreshTokens. The constructor describes the current column types, and
 * the nested migrations build the table. InitMigration creates it with an identity Id, a UserId
 * foreign key to AppUsers and Sid as nvarchar(256), and ChangeSidTypeMigration later alters Sid to
 * uniqueidentifier.
 */
using Lorvomex.Detal.DataAccess.Definitions;
using Lorvomex.Detal.DataAccess.Extensions;
using Lorvomex.Detal.Server.Auth.Entities;
using System.Data;

namespace Lorvomex.Detal.Server.Auth.TableDefinitions;

public class RefreshTokenTable : TableDefinition<RefreshToken>, ITableDefinition
{
    public string Schema => "pos";

    public string Name => "RefreshTokens";

    public RefreshTokenTable()
    {
        base.AddDescription(s => s.Id, SqlDbType.Int).AsIdentifier();
        base.AddDescription(s => s.UserId, SqlDbType.Int);
        base.AddDescription(s => s.Token, SqlDbType.NVarChar);
        base.AddDescription(s => s.ExpireDateUtc, SqlDbType.DateTime);
        base.AddDescription(s => s.GenerateDateUtc, SqlDbType.DateTime);
        // Sid is described as uniqueidentifier, its type after ChangeSidTypeMigration, not the
        // nvarchar the initial migration created.
        base.AddDescription(s => s.Sid, SqlDbType.UniqueIdentifier);
    }

    public class InitMigration : MigrationDefinition<RefreshToken>, IMigrationDefinition
    {
        public InitMigration()
        {
            base.AsInitial();

            base.CreateColumn(s => s.Id, SqlDbType.Int).AsIdentifier();
            base.CreateColumn(s => s.UserId, SqlDbType.Int).SetForeignKey("AppUsers", "UserId");
            base.CreateColumn(s => s.Token, SqlDbType.NVarChar).SetSizeMax().AsNullable();
            base.CreateColumn(s => s.ExpireDateUtc, SqlDbType.DateTime);
            base.CreateColumn(s => s.GenerateDateUtc, SqlDbType.DateTime);
            base.CreateColumn(s => s.Sid, SqlDbType.NVarChar).SetSize(256).AsNullable();
        }
    }

    public class ChangeSidTypeMigration : MigrationDefinition<RefreshToken>, IMigrationDefinition
    {
        public ChangeSidTypeMigration()
        {
            // Existing nvarchar Sid values must parse as Guids, or SQL Server rejects the
            // conversion to uniqueidentifier.
            base.SetVersion(2);

            base.AlterColumn(s => s.Sid, SqlDbType.UniqueIdentifier, true);
        }
    }
}
