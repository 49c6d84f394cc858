/*
 * Maps the WorkstationAdditionalPaymentMethodSettings entity to the pos table of the same name and
 * declares two migrations for it. Each row links one additional payment method to one workstation.
 * A row may also hold document type and serie ids for payments and for withdrawals, a registry id
 * and a payment form id. The constructor describes PaymentFormId, but only the version 2 migration
 * creates it, so description and table agree once both migrations have run.
 */
using Lorvomex.Detal.DataAccess.Definitions;
using Lorvomex.Detal.Server.Domain.Common.Entities;
using Lorvomex.Detal.DataAccess.Extensions;
using System.Data;

namespace Lorvomex.Detal.Server.Domain.Common.TableDefinitions;

public class WorkstationAdditionalPaymentMethodSettingsTableDefinition :
    TableDefinition<WorkstationAdditionalPaymentMethodSettings>,
    ITableDefinition
{
    public WorkstationAdditionalPaymentMethodSettingsTableDefinition()
    {
        AddDefaultDescriptions();

        AddDescription(x => x.AdditionalPaymentMethodId, SqlDbType.Int);

        AddDescription(x => x.WorkstationId, SqlDbType.Int);

        AddDescription(x => x.PaymentDocumentTypeId, SqlDbType.Int);

        AddDescription(x => x.PaymentDocumentSerieId, SqlDbType.Int);

        AddDescription(x => x.WithdrawalDocumentTypeId, SqlDbType.Int);

        AddDescription(x => x.WithdrawalDocumentSerieId, SqlDbType.Int);

        AddDescription(x => x.RegistryId, SqlDbType.Int);

        AddDescription(x => x.PaymentFormId, SqlDbType.Int);
    }
    public string Schema => "pos";
    public string Name => "WorkstationAdditionalPaymentMethodSettings";

    public class InitMigration : MigrationDefinition<WorkstationAdditionalPaymentMethodSettings>, IMigrationDefinition
    {
        public InitMigration()
        {
            AsInitial();
            CreateDefaultColumns("AppUsers", "UserId", "pos");

            // Only this column and WorkstationId carry foreign keys, and neither is marked
            // AsNullable. Every other id below is nullable and has no foreign key. A row therefore
            // needs an existing payment method and workstation, but may leave its document,
            // registry and payment form settings empty.
            CreateColumn(s => s.AdditionalPaymentMethodId, SqlDbType.Int).SetForeignKey("AdditionalPaymentMethods", "Id", "pos");
            CreateColumn(s => s.WorkstationId, SqlDbType.Int).SetForeignKey("Workstations", "Id", "pos");
            CreateColumn(s => s.PaymentDocumentTypeId, SqlDbType.Int).AsNullable();
            CreateColumn(s => s.PaymentDocumentSerieId, SqlDbType.Int).AsNullable();
            CreateColumn(s => s.WithdrawalDocumentTypeId, SqlDbType.Int).AsNullable();
            CreateColumn(s => s.WithdrawalDocumentSerieId, SqlDbType.Int).AsNullable();
            CreateColumn(s => s.RegistryId, SqlDbType.Int).AsNullable();
        }
    }

    public class PaymentFormMigration : MigrationDefinition<WorkstationAdditionalPaymentMethodSettings>, IMigrationDefinition
    {
        public PaymentFormMigration()
        {
            SetVersion(2);
            // Version 2 adds PaymentFormId as a nullable column, so rows that already exist when
            // it runs can stay without a payment form.
            CreateColumn(s => s.PaymentFormId, SqlDbType.Int).AsNullable();
        }
    }
}
