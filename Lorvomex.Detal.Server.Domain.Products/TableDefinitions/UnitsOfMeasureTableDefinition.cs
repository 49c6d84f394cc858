/*
 * Describes the pos.UnitsOfMeasure table. The constructor maps each UnitOfMeasure property to an
 * SQL type, and two migrations build the table. InitMigration creates the weight flag, the
 * converter and the decimals count. AddLiterConverterMigration at version 2 adds the volumetric
 * flag and the litre converter.
 */
using System.Data;
using Lorvomex.Detal.DataAccess.Definitions;
using Lorvomex.Detal.DataAccess.Migrations;
using Lorvomex.Detal.Server.Domain.Products.Entities;

namespace Lorvomex.Detal.Server.Domain.Products.TableDefinitions;

public class UnitsOfMeasureTableDefinition : TableDefinition<UnitOfMeasure>, ITableDefinition
{
    public string Schema => "pos";
    public string Name => "UnitsOfMeasure";

    public UnitsOfMeasureTableDefinition()
    {
        AddDefaultDescriptions();
        AddDescription(s => s.ElementId, SqlDbType.Int);
        AddDescription(s => s.IsWeight, SqlDbType.Bit);
        AddDescription(s => s.Converter, SqlDbType.Decimal);
        AddDescription(s => s.DecimalsNumber, SqlDbType.Int);
        AddDescription(s => s.IsVolumetric, SqlDbType.Bit);
        AddDescription(s => s.VolumetricConverter, SqlDbType.Decimal);
    }

    public class InitMigration : MigrationDefinition<UnitOfMeasure>, IMigrationDefinition
    {
        public InitMigration()
        {
            AsInitial();
            CreateDefaultColumns("AppUsers", "UserId");
            CreateColumn(s => s.ElementId, SqlDbType.Int);
            CreateColumn(s => s.IsWeight, SqlDbType.Bit);
            // decimal(18,4) keeps four fractional digits, so a converter of 1.23456 is stored as
            // 1.2346.
            CreateColumn(s => s.Converter, SqlDbType.Decimal).SetSize(18, 4);
            CreateColumn(s => s.DecimalsNumber, SqlDbType.Int);
        }
    }
    
    public class AddLiterConverterMigration : MigrationDefinition<UnitOfMeasure>, IMigrationDefinition
    {
        public AddLiterConverterMigration()
        {
            SetVersion(2);
            CreateColumn(s => s.IsVolumetric, SqlDbType.Bit).SetDefaultValue("0");
            // Both new columns get default values. 0m.ToString() yields "0" in any culture, the
            // same text as the IsVolumetric default.
            CreateColumn(s => s.VolumetricConverter, SqlDbType.Decimal).SetSize(18, 4).SetDefaultValue(0m.ToString());
        }
    }
}
