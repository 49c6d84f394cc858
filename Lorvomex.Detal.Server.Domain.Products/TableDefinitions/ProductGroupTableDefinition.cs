/*
 * Describes the pos.ProductGroups table for the data-access layer. The constructor maps entity
 * properties to SQL types, and two nested migrations build the columns in order. InitMigration is
 * the initial schema with a max-size Photo column, and SmallPhotoMigration at version 2 adds
 * SmallPhoto and PhotoStamp.
 */
using System.Data;
using Lorvomex.Detal.DataAccess.Definitions;
using Lorvomex.Detal.DataAccess.Migrations;
using Lorvomex.Detal.Server.Domain.Products.Entities;

namespace Lorvomex.Detal.Server.Domain.Products.TableDefinitions;

public class ProductGroupTableDefinition : TableDefinition<ProductGroup>, ITableDefinition
{
    public string Schema => "pos";
    public string Name => "ProductGroups";

    public ProductGroupTableDefinition()
    {
        AddDefaultDescriptions();
        AddDescription(s => s.ElementId, SqlDbType.Int);
        AddDescription(s => s.Photo, SqlDbType.VarBinary);
        AddDescription(s => s.SmallPhoto, SqlDbType.VarBinary);
        AddDescription(s => s.PhotoStamp, SqlDbType.UniqueIdentifier);
    }

    public class InitMigration : MigrationDefinition<ProductGroup>, IMigrationDefinition
    {
        public InitMigration()
        {
            AsInitial();
            CreateDefaultColumns("AppUsers", "UserId");
            CreateColumn(s => s.ElementId, SqlDbType.Int);
            // SetSizeMax makes Photo an unbounded varbinary, so full-size images are not truncated
            // to a fixed length.
            CreateColumn(s => s.Photo, SqlDbType.VarBinary).SetSizeMax();
        }
    }
    
    public class SmallPhotoMigration : MigrationDefinition<ProductGroup>, IMigrationDefinition
    {
        public SmallPhotoMigration()
        {
            SetVersion(2); //ponieważ wersję jeden wziąłem dla Photo ale później to przesłoniłem więc zmieniam na wersję dwa
            // Both new columns are nullable, so rows that already exist when this migration runs
            // need no value for them.
            CreateColumn(s => s.SmallPhoto, SqlDbType.VarBinary).SetSizeMax().AsNullable();
            CreateColumn(s => s.PhotoStamp, SqlDbType.UniqueIdentifier).AsNullable();
        }
    }
}
