/*
 * Maps the GiftCardTransaction entity to pos.GiftCardTransactions and declares the migration that
 * creates that table. Each transaction row holds a value, who made it and when, and links to a
 * gift card release. The links run from transactions to releases and from releases to gift cards.
 */
using Lorvomex.Detal.DataAccess.Definitions;
using Lorvomex.Detal.Server.Domain.Common.Entities;
using Lorvomex.Detal.DataAccess.Extensions;
using System.Data;
using System.Numerics;


namespace Lorvomex.Detal.Server.Domain.Common.TableDefinitions;

/// <summary>
/// Server side definition for GiftCardTransactions table in "pos" schema.
/// </summary>
internal class GiftCardTransactionTableDefinition : TableDefinition<GiftCardTransaction>, ITableDefinition
{
    /// <inheritdoc/>
    public string Schema => "pos";

    /// <inheritdoc/>
    public string Name => "GiftCardTransactions";

    public GiftCardTransactionTableDefinition()
    {
        AddDescription(s => s.Id, SqlDbType.Int).AsIdentifier();
        AddDescription(s => s.GiftCardReleaseId, SqlDbType.Int);
        AddDescription(s => s.Value, SqlDbType.Decimal);
        AddDescription(s => s.TransactionBy, SqlDbType.Int);
        AddDescription(s => s.TransactionDate, SqlDbType.DateTime);
    }

    /// <summary>
    /// Migration used to create database table.
    /// </summary>
    public class InitMigration : MigrationDefinition<GiftCardTransaction>, IMigrationDefinition
    {
        public InitMigration()
        {
            AsInitial();


            // As in GiftCardReleases, there is no CreateDefaultColumns call, so Id is created here
            // explicitly with AsIdentifier.
            CreateColumn(s => s.Id, SqlDbType.Int).AsIdentifier();
            // The foreign key to pos.GiftCardReleases.Id means a transaction can reference only an
            // existing release, and GiftCardReleases has to be created first.
            CreateColumn(s => s.GiftCardReleaseId, SqlDbType.Int).SetForeignKey("GiftCardReleases", "Id", "pos");
            CreateColumn(s => s.Value, SqlDbType.Decimal).SetSize(18, 2);
            CreateColumn(s => s.TransactionBy, SqlDbType.Int);
            CreateColumn(s => s.TransactionDate, SqlDbType.DateTime);


        }
    }
}
