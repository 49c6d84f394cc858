/*
 * Maps the Setting entity to pos.Settings and declares the migration that creates that table. A
 * Setting holds a code, a Guid and one column for each value type. The constructor calls
 * AddDefaultDescriptions where other tables describe Id explicitly, and the migration calls
 * CreateDefaultColumns.
 */
using Lorvomex.Detal.DataAccess.Definitions;
using Lorvomex.Detal.Server.Domain.Common.Entities;
using Lorvomex.Detal.DataAccess.Extensions;
using System.Data;


namespace Lorvomex.Detal.Server.Domain.Common.TableDefinitions;

/// <summary>
/// Server side definition for Settings table in "pos" schema.
/// </summary>
public class SettingTableDefinition : TableDefinition<Setting>, ITableDefinition
{
    /// <inheritdoc/>
    public string Schema => "pos";

    /// <inheritdoc/>
    public string Name => "Settings";

    public SettingTableDefinition()
    {
        AddDefaultDescriptions();
        AddDescription(s => s.Code, SqlDbType.NVarChar);
        AddDescription(s => s.Guid, SqlDbType.UniqueIdentifier);
        AddDescription(s => s.ValueBool, SqlDbType.Bit);
        AddDescription(s => s.ValueDateTime, SqlDbType.DateTime);
        AddDescription(s => s.ValueDecimal, SqlDbType.Decimal);
        AddDescription(s => s.ValueInt, SqlDbType.Int);
        AddDescription(s => s.ValueString, SqlDbType.NVarChar);
        AddDescription(s => s.ValueBinary, SqlDbType.VarBinary);
    }

    /// <summary>
    /// Migration used to create database table.
    /// </summary>
    public class InitMigration : MigrationDefinition<Setting>, IMigrationDefinition
    {
        public InitMigration()
        {
            AsInitial();
            CreateDefaultColumns("AppUsers", "UserId", "pos");
            CreateColumn(s => s.Code, SqlDbType.NVarChar).SetSize(100);
            CreateColumn(s => s.Guid, SqlDbType.UniqueIdentifier);
            // Every Value column is nullable, so a row can fill only the typed column that fits
            // its setting, for example only ValueInt, and leave the rest null.
            CreateColumn(s => s.ValueBool, SqlDbType.Bit).AsNullable();
            CreateColumn(s => s.ValueDateTime, SqlDbType.DateTime).AsNullable();
            // ValueDecimal is given size 18, 6, which differs from the 18, 2 used for gift card
            // amounts.
            CreateColumn(s => s.ValueDecimal, SqlDbType.Decimal).AsNullable().SetSize(18, 6);
            CreateColumn(s => s.ValueInt, SqlDbType.Int).AsNullable();
            // ValueString and ValueBinary use SetSizeMax, so they are not held to a fixed size
            // like the 100 given to Code.
            CreateColumn(s => s.ValueString, SqlDbType.NVarChar).AsNullable().SetSizeMax();
            CreateColumn(s => s.ValueBinary, SqlDbType.VarBinary).AsNullable().SetSizeMax();
        }
    }
}
