/*
 * Describes the pos.PaymentHistory table. The constructor maps entity properties to SQL types, and
 * InitMigration creates the columns with nullability, a foreign key and a decimal precision. Only
 * the properties listed get columns, so the entity's Guid has none. Enum properties are stored as
 * integers, so the numeric values of PaymentType, PaymentOperationType and PaymentStatus are what
 * persists.
 */
using System;
using Lorvomex.Detal.DataAccess.Definitions;
using Lorvomex.Detal.Server.Domain.Payments.Entities;

using static Lorvomex.Detal.DataAccess.Extensions.CreateColumnDefinitionExt;
using static Lorvomex.Detal.DataAccess.Extensions.DescriptionDefinitionExt;

namespace Lorvomex.Detal.Server.Domain.Payments.TableDefinitions;

public class PaymentHistoryTable : TableDefinition<PaymentHistory>, ITableDefinition
{
    public string Schema => "pos";
    public string Name => nameof(PaymentHistory);

    public PaymentHistoryTable()
    {
        AddDescription(s => s.Id, System.Data.SqlDbType.Int).AsIdentifier(); 

        AddDescription(s => s.DateUtc, System.Data.SqlDbType.DateTime);
        AddDescription(s => s.PaymentType, System.Data.SqlDbType.Int);
        AddDescription(s => s.OperationType, System.Data.SqlDbType.Int);
        AddDescription(s => s.Value, System.Data.SqlDbType.Decimal);
        AddDescription(s => s.UserId, System.Data.SqlDbType.Int);
        AddDescription(s => s.PaymentId, System.Data.SqlDbType.Int);
        AddDescription(s => s.Status, System.Data.SqlDbType.Int);
    }

    public class InitMigration : MigrationDefinition<PaymentHistory>, IMigrationDefinition
    {
        public InitMigration()
        {
            AsInitial();

            CreateColumn(s => s.Id, System.Data.SqlDbType.Int).AsIdentifier();
            CreateColumn(s => s.DateUtc, System.Data.SqlDbType.DateTime);

            // Nullable and tied to AppUsers.UserId, so a row may have no user, but any user it
            // names must exist there.
            CreateColumn(s => s.UserId, System.Data.SqlDbType.Int).AsNullable().SetForeignKey("AppUsers", "UserId");
            // PaymentId is nullable and carries no foreign key here.
            CreateColumn(s => s.PaymentId, System.Data.SqlDbType.Int).AsNullable();

            // Precision 18 with scale 2 allows up to 16 integer digits and two decimal places.
            CreateColumn(s => s.Value, System.Data.SqlDbType.Decimal).SetSize(18, 2);

            // Enum values are saved by number, so renumbering these enums changes the meaning of
            // existing rows.
            CreateColumn(s => s.PaymentType, System.Data.SqlDbType.Int);
            CreateColumn(s => s.OperationType, System.Data.SqlDbType.Int);
            CreateColumn(s => s.Status, System.Data.SqlDbType.Int);
        }
    }
}
