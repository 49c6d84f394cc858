/*
 * Maps the WorkstationSettings entity to the pos.WorkstationSettings table and records how that
 * table's schema is built up over versioned migrations. The constructor registers the default
 * descriptions and then pairs each entity property with its SQL type. The nested migration classes
 * each create or alter columns: the first is marked initial, and the rest carry versions 2 through
 * 8. Every property described in the constructor gets its column from one of these migrations, so
 * the two lists must stay in step when a setting is added.
 */
using System.Data;
using Lorvomex.Detal.DataAccess.Definitions;
using Lorvomex.Detal.DataAccess.Extensions;
using Lorvomex.Detal.Server.Domain.Common.Entities;
using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Server.Domain.Common.TableDefinitions;

/// <summary>
/// Implements ITableDefinition through the Schema and Name properties, while the inherited
/// TableDefinition base collects the column descriptions built in the constructor.
/// </summary>
public class WorkstationSettingsTableDefinition : TableDefinition<WorkstationSettings>, ITableDefinition
{
    public string Schema => "pos";
    /// <summary>
    /// Because the name comes from nameof, the table is called "WorkstationSettings", and renaming
    /// the entity class would rename the table this definition points at.
    /// </summary>
    public string Name => nameof(WorkstationSettings);

    public WorkstationSettingsTableDefinition()
    {
        // The shared default descriptions are registered before the property-specific ones below.
        AddDefaultDescriptions();
        // Each call pairs a property selector with its SqlDbType. All of them are Int except
        // IssueWarehouseDocumentEnable, which is Bit. Adding a property here without a migration
        // that creates its column leaves the description with no column behind it.
        AddDescription(x => x.WorkstationId, SqlDbType.Int);
        AddDescription(x => x.WarehouseId, SqlDbType.Int);
        AddDescription(x => x.SalePriceTypeId, SqlDbType.Int);
        AddDescription(x => x.ReceiptDocumentTypeId, SqlDbType.Int);
        AddDescription(x => x.ReceiptDocumentSerieId, SqlDbType.Int);
        AddDescription(x => x.ReceiptDepartmentId, SqlDbType.Int);
        AddDescription(x => x.ReceiptPaymentRegistryId, SqlDbType.Int);
        AddDescription(x => x.ReceiptPaymentFormId, SqlDbType.Int);
        AddDescription(x => x.ReceiptKindId, SqlDbType.Int);
        AddDescription(x => x.ReceiptCatalogId, SqlDbType.Int);
        AddDescription(x => x.ReceiptMarkerId, SqlDbType.Int);
        AddDescription(x => x.InvoiceDocumentTypeId, SqlDbType.Int);
        AddDescription(x => x.InvoiceDocumentSerieId, SqlDbType.Int);
        AddDescription(x => x.InvoiceDepartmentId, SqlDbType.Int);
        AddDescription(x => x.InvoicePaymentRegistryId, SqlDbType.Int);
        AddDescription(x => x.InvoicePaymentFormId, SqlDbType.Int);
        AddDescription(x => x.InvoiceKindId, SqlDbType.Int);
        AddDescription(x => x.InvoiceCatalogId, SqlDbType.Int);
        AddDescription(x => x.InvoiceMarkerId, SqlDbType.Int);
        AddDescription(x => x.PaymentCashDocumentTypeId, SqlDbType.Int);
        AddDescription(x => x.PaymentCashDocumentSerieId, SqlDbType.Int);
        AddDescription(x => x.WithdrawalCashDocumentTypeId, SqlDbType.Int);
        AddDescription(x => x.WithdrawalCashDocumentSerieId, SqlDbType.Int);
        AddDescription(x => x.CashRegistryId, SqlDbType.Int);
        AddDescription(x => x.CashPaymentFormId, SqlDbType.Int);
        AddDescription(x => x.PaymentCardDocumentTypeId, SqlDbType.Int);
        AddDescription(x => x.PaymentCardDocumentSerieId, SqlDbType.Int);
        AddDescription(x => x.WithdrawalCardDocumentTypeId, SqlDbType.Int);
        AddDescription(x => x.WithdrawalCardDocumentSerieId, SqlDbType.Int);
        AddDescription(x => x.CardRegistryId, SqlDbType.Int);
        AddDescription(x => x.CardPaymentFormId, SqlDbType.Int);
        AddDescription(x => x.GiftCardRegistryId, SqlDbType.Int);
        AddDescription(x => x.GiftCardPaymentFormId, SqlDbType.Int);
        AddDescription(x => x.GiftCardPaymentDocumentTypeId, SqlDbType.Int);
        AddDescription(x => x.GiftCardPaymentDocumentSerieId, SqlDbType.Int);
        AddDescription(x => x.GiftCardWarehouseDocumentTypeId, SqlDbType.Int);
        AddDescription(x => x.GiftCardWarehouseDocumentSerieId, SqlDbType.Int);
        AddDescription(x => x.GiftCardWarehouseDocumentDepartmentId, SqlDbType.Int);
        AddDescription(x => x.StandaloneWarehouseDocumentTypeId, SqlDbType.Int);
        AddDescription(x => x.StandaloneWarehouseDocumentSerieId, SqlDbType.Int);
        AddDescription(x => x.StandaloneWarehouseDocumentDepartmentId, SqlDbType.Int);
        AddDescription(x => x.StandaloneWarehouseDocumentKindId, SqlDbType.Int);
        AddDescription(x => x.StandaloneWarehouseDocumentCatalogId, SqlDbType.Int);
        AddDescription(x => x.StandaloneWarehouseDocumentMarkerId, SqlDbType.Int);
        // Bit matches the type that IssueWarehouseMigration uses to create this column.
        AddDescription(x => x.IssueWarehouseDocumentEnable, SqlDbType.Bit);
        AddDescription(x => x.PaymentVoucherDocumentTypeId, SqlDbType.Int);
        AddDescription(x => x.PaymentVoucherDocumentSerieId, SqlDbType.Int);
        AddDescription(x => x.WithdrawalVoucherDocumentTypeId, SqlDbType.Int);
        AddDescription(x => x.WithdrawalVoucherDocumentSerieId, SqlDbType.Int);
        AddDescription(x => x.VoucherRegistryId, SqlDbType.Int);
    }

    /// <summary>
    /// The first migration creates the table, the workstation link, the warehouse column, and the
    /// receipt, cash and card document settings.
    /// </summary>
    public class InitMigration : MigrationDefinition<WorkstationSettings>, IMigrationDefinition
    {
        public InitMigration()
        {
            // Only this migration is marked initial; every other nested migration calls SetVersion
            // instead, with numbers 2 to 8 in the order they appear, so the next migration would
            // take 9.
            AsInitial();
            // Creates the default columns here so later migrations add only feature-specific ones.
            // The arguments name the AppUsers table, its UserId column and the pos schema.
            CreateDefaultColumns("AppUsers", "UserId", "pos");
            // WorkstationId is the only column in this migration that is not marked nullable and
            // the only one given a foreign key, so each settings row references a pos.Workstations
            // row by Id.
            CreateColumn(x => x.WorkstationId, SqlDbType.Int)
                .SetForeignKey("Workstations", "Id", "pos");

            // The receipt, cash and card settings are all nullable, so a row can be inserted with
            // just its workstation and default columns and filled in later.
            CreateColumn(x => x.ReceiptDocumentTypeId, SqlDbType.Int)
                .AsNullable();
            CreateColumn(x => x.ReceiptDocumentSerieId, SqlDbType.Int)
                .AsNullable();
            CreateColumn(x => x.WarehouseId, SqlDbType.Int)
                .AsNullable();
            CreateColumn(x => x.ReceiptDepartmentId, SqlDbType.Int)
                .AsNullable();
            CreateColumn(x => x.ReceiptPaymentRegistryId, SqlDbType.Int)
                .AsNullable();
            CreateColumn(x => x.ReceiptPaymentFormId, SqlDbType.Int)
                .AsNullable();
            CreateColumn(x => x.ReceiptKindId, SqlDbType.Int)
                .AsNullable();
            CreateColumn(x => x.ReceiptCatalogId, SqlDbType.Int)
                .AsNullable();
            CreateColumn(x => x.ReceiptMarkerId, SqlDbType.Int)
                .AsNullable();

            CreateColumn(x => x.PaymentCashDocumentTypeId, SqlDbType.Int)
                .AsNullable();
            CreateColumn(x => x.PaymentCashDocumentSerieId, SqlDbType.Int)
                .AsNullable();
            CreateColumn(x => x.WithdrawalCashDocumentTypeId, SqlDbType.Int)
                .AsNullable();
            CreateColumn(x => x.WithdrawalCashDocumentSerieId, SqlDbType.Int)
                .AsNullable();
            CreateColumn(x => x.CashRegistryId, SqlDbType.Int)
                .AsNullable();

            CreateColumn(x => x.PaymentCardDocumentTypeId, SqlDbType.Int)
                .AsNullable();
            CreateColumn(x => x.PaymentCardDocumentSerieId, SqlDbType.Int)
                .AsNullable();
            CreateColumn(x => x.WithdrawalCardDocumentTypeId, SqlDbType.Int)
                .AsNullable();
            CreateColumn(x => x.WithdrawalCardDocumentSerieId, SqlDbType.Int)
                .AsNullable();
            CreateColumn(x => x.CardRegistryId, SqlDbType.Int)
                .AsNullable();
        }
    }

    /// <summary>
    /// Version 2 renames a warehouse column and adds the invoice document settings, which mirror
    /// the receipt group apart from the payment form.
    /// </summary>
    public class InvoiceMigration : MigrationDefinition<WorkstationSettings>, IMigrationDefinition
    {
        public InvoiceMigration()
        {
            SetVersion(2);

            // The column is addressed by a literal name rather than a property selector because
            // the entity has no property under the old name; ChangeName gives it the name that the
            // WarehouseId description expects.
            AlterColumn("ReceiptWarehouseId", SqlDbType.Int, false)
                .ChangeName("WarehouseId");
            CreateColumn(x => x.InvoiceDocumentTypeId, SqlDbType.Int)
                .AsNullable();
            CreateColumn(x => x.InvoiceDocumentSerieId, SqlDbType.Int)
                .AsNullable();
            CreateColumn(x => x.InvoiceDepartmentId, SqlDbType.Int)
                .AsNullable();
            CreateColumn(x => x.InvoicePaymentRegistryId, SqlDbType.Int)
                .AsNullable();
            CreateColumn(x => x.InvoicePaymentFormId, SqlDbType.Int)
                .AsNullable();
            CreateColumn(x => x.InvoiceKindId, SqlDbType.Int)
                .AsNullable();
            CreateColumn(x => x.InvoiceCatalogId, SqlDbType.Int)
                .AsNullable();
            CreateColumn(x => x.InvoiceMarkerId, SqlDbType.Int)
                .AsNullable();
        }
    }

    /// <summary>
    /// Version 3 adds the voucher payment and withdrawal document type and series, plus the voucher
    /// registry. All of them are nullable.
    /// </summary>
    public class VoucherMigration : MigrationDefinition<WorkstationSettings>, IMigrationDefinition
    {
        public VoucherMigration()
        {
            SetVersion(3);

            CreateColumn(x => x.PaymentVoucherDocumentTypeId, SqlDbType.Int)
                .AsNullable();
            CreateColumn(x => x.PaymentVoucherDocumentSerieId, SqlDbType.Int)
                .AsNullable();
            CreateColumn(x => x.WithdrawalVoucherDocumentTypeId, SqlDbType.Int)
                .AsNullable();
            CreateColumn(x => x.WithdrawalVoucherDocumentSerieId, SqlDbType.Int)
                .AsNullable();
            CreateColumn(x => x.VoucherRegistryId, SqlDbType.Int)
                .AsNullable();
        }
    }

    /// <summary>
    /// Version 4 adds only the sale price type, nullable so existing rows need no value.
    /// </summary>
    public class SalePriceTypeMigration : MigrationDefinition<WorkstationSettings>, IMigrationDefinition
    {
        public SalePriceTypeMigration()
        {
            SetVersion(4);

            CreateColumn(x => x.SalePriceTypeId, SqlDbType.Int)
                .AsNullable();
        }
    }

    /// <summary>
    /// Version 5 adds the gift card registry and its payment and warehouse document settings. The
    /// gift card payment form column does not come until version 8.
    /// </summary>
    public class GiftCardMigration : MigrationDefinition<WorkstationSettings>, IMigrationDefinition
    {
        public GiftCardMigration()
        {
            SetVersion(5);

            // Registry
            CreateColumn(x => x.GiftCardRegistryId, SqlDbType.Int)
                .AsNullable();
            // Payment document
            CreateColumn(x => x.GiftCardPaymentDocumentTypeId, SqlDbType.Int)
                .AsNullable();
            CreateColumn(x => x.GiftCardPaymentDocumentSerieId, SqlDbType.Int)
                .AsNullable();
            // Warehouse document
            CreateColumn(x => x.GiftCardWarehouseDocumentTypeId, SqlDbType.Int)
                .AsNullable();
            CreateColumn(x => x.GiftCardWarehouseDocumentSerieId, SqlDbType.Int)
                .AsNullable();
            CreateColumn(x => x.GiftCardWarehouseDocumentDepartmentId, SqlDbType.Int)
                .AsNullable();
        }
    }

    /// <summary>
    /// Version 6 adds the single Bit setting described in the constructor.
    /// </summary>
    public class IssueWarehouseMigration : MigrationDefinition<WorkstationSettings>, IMigrationDefinition
    {
        public IssueWarehouseMigration()
        {
            SetVersion(6);

            // Unlike the columns added in the other versions, this one is not marked AsNullable.
            // Its default of "1", which a bit stores as true, gives rows that existed before this
            // version a value.
            CreateColumn(x => x.IssueWarehouseDocumentEnable, SqlDbType.Bit)
                .SetDefaultValue("1");
        }
    }

    /// <summary>
    /// Version 7 adds the standalone warehouse document settings, which follow the same type,
    /// series, department, kind, catalog and marker pattern as the receipt group.
    /// </summary>
    public class StandaloneWarehouseDocumentMigration : MigrationDefinition<WorkstationSettings>, IMigrationDefinition
    {
        public StandaloneWarehouseDocumentMigration()
        {
            SetVersion(7);

            CreateColumn(x => x.StandaloneWarehouseDocumentTypeId, SqlDbType.Int)
                .AsNullable();
            CreateColumn(x => x.StandaloneWarehouseDocumentSerieId, SqlDbType.Int)
                .AsNullable();
            CreateColumn(x => x.StandaloneWarehouseDocumentDepartmentId, SqlDbType.Int)
                .AsNullable();
            CreateColumn(x => x.StandaloneWarehouseDocumentKindId, SqlDbType.Int)
                .AsNullable();
            CreateColumn(x => x.StandaloneWarehouseDocumentCatalogId, SqlDbType.Int)
                .AsNullable();
            CreateColumn(x => x.StandaloneWarehouseDocumentMarkerId, SqlDbType.Int)
                .AsNullable();
        }
    }

    /// <summary>
    /// Version 8 adds the payment form ids for the cash, card and gift card groups together.
    /// Receipt and invoice already received theirs in the initial migration and version 2.
    /// </summary>
    public class PaymentFormsMigration : MigrationDefinition<WorkstationSettings>, IMigrationDefinition
    {
        public PaymentFormsMigration()
        {
            SetVersion(8);

            CreateColumn(x => x.CashPaymentFormId, SqlDbType.Int)
                .AsNullable();
            CreateColumn(x => x.CardPaymentFormId, SqlDbType.Int)
                .AsNullable();
            CreateColumn(x => x.GiftCardPaymentFormId, SqlDbType.Int)
                .AsNullable();
        }
    }
}
