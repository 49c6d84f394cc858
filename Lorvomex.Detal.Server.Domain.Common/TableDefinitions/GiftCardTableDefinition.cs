/*
 * Maps the GiftCard entity, an Id with a product and a decimal value, to pos.GiftCards and
 * declares the migration that creates that table. GiftCardReleases refers to this table by a
 * foreign key on Id.
 */
using Lorvomex.Detal.DataAccess.Definitions;
using Lorvomex.Detal.Server.Domain.Common.Entities;
using Lorvomex.Detal.DataAccess.Extensions;
using System.Data;


namespace Lorvomex.Detal.Server.Domain.Common.TableDefinitions;

/// <summary>
/// Server side definition for GiftCards table in "pos" schema.
/// </summary>
internal class GiftCardTableDefinition : TableDefinition<GiftCard>, ITableDefinition
{
    /// <inheritdoc/>
    public string Schema => "pos";

    /// <inheritdoc/>
    public string Name => "GiftCards";

    public GiftCardTableDefinition()
    {
        AddDescription(s => s.Id, SqlDbType.Int).AsIdentifier();
        AddDescription(s => s.ProductId, SqlDbType.Int);
        AddDescription(s => s.Value, SqlDbType.Decimal);
    }

    /// <summary>
    /// Migration used to create database table.
    /// </summary>
    public class InitMigration : MigrationDefinition<GiftCard>, IMigrationDefinition
    {
        public InitMigration()
        {
            AsInitial();
            // No Id column is created explicitly here, although the constructor describes one.
            // This call passes the AppUsers table, the UserId column and the pos schema to the
            // base class's default columns.
            CreateDefaultColumns("AppUsers", "UserId", "pos");
            CreateColumn(s => s.ProductId, SqlDbType.Int);
            // Size 18, 2 matches the Value columns of GiftCardReleases and GiftCardTransactions.
            CreateColumn(s => s.Value, SqlDbType.Decimal).SetSize(18, 2);
        }
    }
}
