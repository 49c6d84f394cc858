/*
 * Registers the products domain's database work: the ProductGroups and UnitsOfMeasure tables, each
 * with its creator and migrations, plus a data step that fills in low-quality group photos. For
 * each table the constructor chains CustomizeTable, AddCreator and AddMigration, so every creator
 * is registered beside that table's migrations. The module also reports a fixed id, a description,
 * a namespace for SQL files and a database version of 19.
 */
using Microsoft.Extensions.Logging;
using Lorvomex.Detal.DataAccess.Definitions;
using Lorvomex.Detal.DataAccess.Providers;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.DataAccess.Services;
using Lorvomex.Detal.Server.Domain.Products.SqlCreator;
using Lorvomex.Detal.Server.Domain.Products.TableDefinitions;
using Lorvomex.Detal.Server.Shared.Utilty;

namespace Lorvomex.Detal.Server.Domain.Products;

public class SqlModule : SqlModuleDefinition, ISqlModuleDefinition
{
    private readonly ILogger<SqlModule> logger;
    private readonly DapperRepository dapperRepository;

    public SqlModule(
        ILogger<SqlModule> logger,
        ITableDefinitionContainer tableDefinitionContainer,
        IProcedureCreator procedureCreator,
        ITableCreator tableCreator,
        DapperRepository dapperRepository)
        : base(tableDefinitionContainer)
    {
        this.logger = logger;
        this.dapperRepository = dapperRepository;

        this.CustomizeTable(new ProductGroupTableDefinition())
            .AddCreator(new ProductGroupSqlCreator(procedureCreator, tableCreator))
            .AddMigration(new ProductGroupTableDefinition.InitMigration())
            .AddMigration(new ProductGroupTableDefinition.SmallPhotoMigration());
        
        this.CustomizeTable(new UnitsOfMeasureTableDefinition())
            .AddCreator(new UnitOfMeasureSqlCreator(procedureCreator, tableCreator))
            .AddMigration(new UnitsOfMeasureTableDefinition.InitMigration())
            .AddMigration(new UnitsOfMeasureTableDefinition.AddLiterConverterMigration());

        // At version 5, ProductGroupSqlCreator migrates ProductGroups to migration version 2,
        // which adds SmallPhoto and PhotoStamp. Those columns therefore exist when this step,
        // registered after version 6, writes them.
        AddAfterVersion(6, CreateLowQualityPhoto);
    }

    public string SqlFilesNamespace => "Lorvomex.Detal.Server.Domain.Products.Sql";

    public Guid ModuleGuid => new("D9EEA3E7-9D9B-49A1-A1CE-A4A77002512E");

    public string ModuleDescription => "Moduł towary";

    public int DbVersion => 19;

    private void CreateLowQualityPhoto()
    {
        // Loads every product group. Each group that has a full Photo gets its small photo
        // regenerated and a new stamp, and is then saved.
        var productGroups = dapperRepository.RetrieveList<Entities.ProductGroup>();

        if (productGroups == null)
        {
            return;
        }

        foreach (var productGroup in productGroups.Where(x => x.Photo != null))
        {
            try
            {
                productGroup.SmallPhoto = Image.LowQuality(productGroup.Photo);
                // A new Guid is stored each time the small photo is rebuilt, so the stamp changes
                // with every regeneration.
                productGroup.PhotoStamp = Guid.NewGuid();
                dapperRepository.InsertOrUpdate(productGroup);
            }
            catch (Exception ex)
            {
                // A failure on one group is logged with its Id and the loop moves to the next
                // group, so one bad image does not stop the rest. If LowQuality throws, that
                // group's fields are left as they were.
                logger.LogError(ex, "Wystąpił błąd podczas tworzenia obrazka niskiej jakości dla grupy towarowej {productGroupId}", productGroup.Id);
            }
        }
    }
}
