/*
 * Maps the GiftCardRelease entity to the pos.GiftCardReleases table and declares the migration
 * that creates that table. The constructor pairs each entity property with a SqlDbType for data
 * access. The nested InitMigration creates the matching columns, with their sizes and a foreign
 * key. Every column the constructor describes is also created by InitMigration, so the two lists
 * agree.
 */
using Lorvomex.Detal.DataAccess.Definitions;
using Lorvomex.Detal.Server.Domain.Common.Entities;
using Lorvomex.Detal.DataAccess.Extensions;
using System.Data;


namespace Lorvomex.Detal.Server.Domain.Common.TableDefinitions;

/// <summary>
/// Server side definition for GiftCardReleases table in "pos" schema.
/// </summary>
internal class GiftCardReleaseTableDefinition : TableDefinition<GiftCardRelease>, ITableDefinition
{
    /// <inheritdoc/>
    public string Schema => "pos";

    /// <inheritdoc/>
    public string Name => "GiftCardReleases";

    public GiftCardReleaseTableDefinition()
    {
        AddDescription(s => s.Id, SqlDbType.Int).AsIdentifier();
        AddDescription(s => s.GiftCardId, SqlDbType.Int);
        AddDescription(s => s.ProductId, SqlDbType.Int);
        AddDescription(s => s.CardNumber, SqlDbType.NVarChar);
        AddDescription(s => s.Value, SqlDbType.Decimal);
        AddDescription(s => s.ReleasedBy, SqlDbType.Int);
        AddDescription(s => s.ReleasedAt, SqlDbType.DateTime);
    }

    /// <summary>
    /// Migration used to create database table.
    /// </summary>
    public class InitMigration : MigrationDefinition<GiftCardRelease>, IMigrationDefinition
    {
        public InitMigration()
        {
            AsInitial();
            // Unlike GiftCards, this migration makes no CreateDefaultColumns call, so Id is
            // created here explicitly with AsIdentifier.
            CreateColumn(s => s.Id, SqlDbType.Int).AsIdentifier();
            // Each release row points at a pos.GiftCards row through this foreign key, so
            // GiftCards has to exist before this migration runs.
            CreateColumn(s => s.GiftCardId, SqlDbType.Int).SetForeignKey("GiftCards","Id","pos");                        
            CreateColumn(s => s.ProductId, SqlDbType.Int);
            CreateColumn(s => s.CardNumber, SqlDbType.NVarChar).SetSize(100);
            CreateColumn(s => s.Value, SqlDbType.Decimal).SetSize(18, 2);                                                
            CreateColumn(s => s.ReleasedBy, SqlDbType.Int);
            CreateColumn(s => s.ReleasedAt, SqlDbType.DateTime);

        }
    }
}
