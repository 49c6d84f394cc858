/*
 * Runs stored procedures in the pos schema through DapperRepository, synchronously. The procedures
 * attach classification dimensions to products, contractors, warehouse documents and sale
 * documents, and refresh the matching classification and card-index views. Each public method maps
 * to exactly one procedure. The four per-entity attach methods differ only in the procedure name
 * and share one private helper that passes the same two GUID parameters.
 */
using Lorvomex.Detal.DataAccess.Extensions;
using Lorvomex.Detal.DataAccess.Repositories;

namespace Lorvomex.Detal.Server.Domain.Common.Services;

public class ClassificationInstallerService
{
    private readonly DapperRepository dapperRepository;

    public ClassificationInstallerService(DapperRepository dapperRepository)
    {
        this.dapperRepository = dapperRepository;
    }

    /// <summary>
    /// Identifies the classification by name and the dimension by symbol, both as NVarChar, plus
    /// the dimension GUID; unlike the per-entity variants below, it takes no
    /// classification-dimension GUID.
    /// </summary>
    public void AddDimensionToClassification(string classificationName, string dimensionSymbol, Guid dimensionGuid)
    {
        dapperRepository.ExecuteProcedure("pos.AddDimensionToClassification", new List<System.Data.SqlClient.SqlParameter>()
            .AddParameter("@ClassificationName", System.Data.SqlDbType.NVarChar, classificationName)
            .AddParameter("@Symbol", System.Data.SqlDbType.NVarChar, dimensionSymbol)
            .AddParameter("@DimensionGUID", System.Data.SqlDbType.UniqueIdentifier, dimensionGuid)
        );
    }

    /// <summary>
    /// This and the three methods after it route through AddDimensionToClassificationOf, so a
    /// parameter change there affects all four.
    /// </summary>
    public void AddDimensionToClassificationProduct(Guid dimensionGuid, Guid classificationDimensionGuid)
        => AddDimensionToClassificationOf("pos.AddDimensionToClassificationProduct", dimensionGuid, classificationDimensionGuid);

    public void AddDimensionToClassificationContractor(Guid dimensionGuid, Guid classificationDimensionGuid)
        => AddDimensionToClassificationOf("pos.AddDimensionToClassificationContractor", dimensionGuid, classificationDimensionGuid);

    public void AddDimensionToClassificationWarehouseDocument(Guid dimensionGuid, Guid classificationDimensionGuid)
        => AddDimensionToClassificationOf("pos.AddDimensionToClassificationWarehouseDocument", dimensionGuid, classificationDimensionGuid);

    public void AddDimensionToClassificationSaleDocument(Guid dimensionGuid, Guid classificationDimensionGuid)
        => AddDimensionToClassificationOf("pos.AddDimensionToClassificationSaleDocument", dimensionGuid, classificationDimensionGuid);

    /// <summary>
    /// The refresh methods send no parameters; each runs one procedure as is.
    /// </summary>
    public void RefreshKL_VIEW_ProductClassification() => dapperRepository.ExecuteProcedure("pos.RefreshKL_VIEW_ProductClassification");

    public void RefreshKL_VIEW_ContractorClassification() => dapperRepository.ExecuteProcedure("pos.RefreshKL_VIEW_ContractorClassification");

    public void RefreshKL_VIEW_WarehouseDocumentsClassification() => dapperRepository.ExecuteProcedure("pos.RefreshKL_VIEW_WarehouseDocumentsClassification");

    public void RefreshKL_VIEW_SaleDocumentsClassification() => dapperRepository.ExecuteProcedure("pos.RefreshKL_VIEW_SaleDocumentsClassification");

    public void RefreshHmProductsCardIndexView() => dapperRepository.ExecuteProcedure("pos.RefreshHmProductsCardIndexView");

    public void RefreshCommonContractorCardIndexView() => dapperRepository.ExecuteProcedure("pos.RefreshCommonContractorCardIndexView");

    public void RefreshWarehosueDocumentsCardIndexView() => dapperRepository.ExecuteProcedure("pos.RefreshWarehouseDocumentsCardIndexView");

    public void RefreshSaleDocumentsCardIndexView() => dapperRepository.ExecuteProcedure("pos.RefreshSaleDocumentsCardIndexView");

    private void AddDimensionToClassificationOf(string procedure, Guid dimensionGuid, Guid classificationDimensionGuid)
    {
        dapperRepository.ExecuteProcedure(procedure, new List<System.Data.SqlClient.SqlParameter>()
            .AddParameter("@DimensionGUID", System.Data.SqlDbType.UniqueIdentifier, dimensionGuid)
            .AddParameter("@ClassificationDimensionGUID", System.Data.SqlDbType.UniqueIdentifier, classificationDimensionGuid)
        );
    }
}
