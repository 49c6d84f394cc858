/*
 * Describes the pos.AdyenTerminalRequest table in two ways. The constructor maps each entity
 * property to a SQL type. The nested InitMigration, marked as initial, defines the columns to
 * create, with nullability and sizes. Both lists pick properties by lambda, so a renamed or
 * removed entity property breaks compilation rather than the schema.
 */
using System;
using Lorvomex.Detal.DataAccess.Definitions;
using Lorvomex.Detal.Server.Domain.Payments.Entities;
using static Lorvomex.Detal.DataAccess.Extensions.CreateColumnDefinitionExt;
using static Lorvomex.Detal.DataAccess.Extensions.DescriptionDefinitionExt;

namespace Lorvomex.Detal.Server.Domain.Payments.TableDefinitions;

public class AdyenTerminalRequestTable : TableDefinition<AdyenTerminalRequest>, ITableDefinition
{
    public string Schema => "pos";
    public string Name => nameof(AdyenTerminalRequest);

    public AdyenTerminalRequestTable()
    {
        AddDescription(s => s.Id, System.Data.SqlDbType.Int).AsIdentifier(); 
        AddDescription(s => s.TransactionGuid, System.Data.SqlDbType.UniqueIdentifier);
        AddDescription(s => s.ServiceId, System.Data.SqlDbType.NVarChar);
        AddDescription(s => s.PoiId, System.Data.SqlDbType.NVarChar);
        AddDescription(s => s.TransactionDate, System.Data.SqlDbType.DateTime);
    }

    /// <summary>
    /// Initial migration: Id is the identity column, and the other columns are nullable except
    /// TransactionDate.
    /// </summary>
    public class InitMigration : MigrationDefinition<AdyenTerminalRequest>, IMigrationDefinition
    {
        public InitMigration()
        {
            AsInitial();
            CreateColumn(s => s.Id, System.Data.SqlDbType.Int).AsIdentifier(); 
            CreateColumn(s => s.TransactionGuid, System.Data.SqlDbType.UniqueIdentifier).AsNullable();
            // ServiceId holds at most 10 characters and PoiId at most 50, so longer values do not
            // fit these columns.
            CreateColumn(s => s.ServiceId, System.Data.SqlDbType.NVarChar).AsNullable().SetSize(10); 
            CreateColumn(s => s.PoiId, System.Data.SqlDbType.NVarChar).AsNullable().SetSize(50); 
            // Left non-nullable, matching the non-nullable DateTime property on the entity.
            CreateColumn(s => s.TransactionDate, System.Data.SqlDbType.DateTime);
            
        }
    }
    
}
