/*
 * Holds the editable state of a settings form: client and account manager contact fields, sale
 * options, additional payment methods and gift cards. Each form property carries a TabIndex
 * attribute that groups it under a tab. The constructor uses reflection to gather those attributes
 * into PropertyTabIndex, so a property's tab can be looked up by its name. SalePriceType and
 * GiftCardModel.Product each keep an object and its id in step. When only the id is known,
 * SalePriceType finds the matching object lazily in its data source.
 */
using System.Reflection;
using Lorvomex.Detal.Server.Application.Features.Common.Responses;
using Lorvomex.Detal.Server.Application.Features.Products.Responses;
using Lorvomex.Detal.Server.Shared.WellKnown;
using Lorvomex.Detal.Server.WebApi.Attributes;

namespace Lorvomex.Detal.Server.WebApi.Pages.Settings.Models;

public class SettingsModel
{
    private RetrieveAllSalePriceTypesQueryResponse.SalePriceType? salePriceType;

    public SettingsModel()
    {
        // Only public properties that carry TabIndexAttribute enter the map. For example,
        // ClientNumber maps to 0 and GiftCards maps to 3. SalePriceTypeId, the data sources and
        // the BeforeEdit properties are left out. Properties without the attribute are filtered
        // out before ToDictionary reads Index!.Value.
        PropertyTabIndex = typeof(SettingsModel)
            .GetProperties()
            .Select(x => new
            {
                Name = x.Name,
                Index = x.GetCustomAttribute<TabIndexAttribute>()?.TabIndex
            })
            .Where(x => x.Index is not null)
            .ToDictionary(x => x.Name, y => y.Index!.Value);
    }

    public bool CanAddRemoveAdditionalPaymentMethod { get; set; } = true;
    public bool CanAddRemoveGiftCard { get; set; } = true;
    public IReadOnlyList<RetrieveAllSalePriceTypesQueryResponse.SalePriceType> SalePriceTypeDataSource { get; set; } = Array.Empty<RetrieveAllSalePriceTypesQueryResponse.SalePriceType>();
    public IReadOnlyList<RetrieveProductsQueryResponse.Product> ProductsDataSource { get; set; } = Array.Empty<RetrieveProductsQueryResponse.Product>();

    public Dictionary<string, int> PropertyTabIndex { get; }

    public AdditionalPaymentMethodModel? AdditionalPaymentMethodBeforeEdit { get; set; }
    public GiftCardModel? GiftCardModelBeforeEdit { get; set; }
    
    [TabIndex(0)]
    public string? ClientNumber { get; set; }
    
    [TabIndex(0)]
    public string? AccountManagerName { get; set; }
    
    [TabIndex(0)]
    public string? AccountManagerPhone { get; set; }
    
    [TabIndex(0)]
    public string? AccountManagerEmail { get; set; }

    [TabIndex(1)]
    public RetrieveAllSalePriceTypesQueryResponse.SalePriceType? SalePriceType
    {
        // The lookup runs only while the cached field is null. Once an object is found, it stays
        // cached even if SalePriceTypeId is later changed through its own setter. When nothing
        // matches, for instance because the data source is still empty, the getter returns null
        // and tries the lookup again on the next read.
        get => salePriceType ??= SalePriceTypeDataSource?.FirstOrDefault(x => x.Id == SalePriceTypeId);
        set
        {
            salePriceType = value;
            // Assigning null clears the id as well, which discards the CenaHurtowa default.
            SalePriceTypeId = value?.Id;
        }
    }
    
    /// <summary>
    /// Because of this default, reading SalePriceType with no explicit choice resolves whichever
    /// data source item has this id.
    /// </summary>
    public LorvomexEnums.SalePriceType? SalePriceTypeId { get; set; } = LorvomexEnums.SalePriceType.CenaHurtowa;

    [TabIndex(1)]
    public bool RequireVerificationBeforeOpenDrawer { get; set; }
    
    [TabIndex(1)]
    public bool IncludeContractorDiscountPercentage { get; set; }
    
    [TabIndex(1)]
    public bool InformAboutOutOfStockProducts { get; set; }
    
    [TabIndex(1)]
    public bool InformAboutMissingClientCardBeforePayment { get; set; }
    
    [TabIndex(1)]
    public bool AllowIssuingWarehouseDocumentWithoutSaleDocument { get; set; }
    
    [TabIndex(2)]
    public bool AdditionalPaymentEnabled { get; set; }
    
    [TabIndex(2)]
    public List<AdditionalPaymentMethodModel> AdditionalPaymentMethods { get; set; } = new();
    
    [TabIndex(3)]
    public bool GiftCardEnabled { get; set; }
   
    [TabIndex(3)]
    public List<GiftCardModel> GiftCards { get; set; } = new();
}

public class AdditionalPaymentMethodModel
{
    public AdditionalPaymentMethodModel(int? id, string name, bool isAvailable)
    {
        Id = id;
        Name = name;
        IsAvailable = isAvailable;
    }

    public int? Id { get; }
    public string Name { get; set; }
    public bool IsAvailable { get; set; }

    public AdditionalPaymentMethodModel Copy()
    {
        // IsNew is not passed on, so the copy starts with IsNew false.
        return new AdditionalPaymentMethodModel(Id, Name, IsAvailable);
    }

    public bool IsNew { get; set; }
}

public class GiftCardModel
{
    private RetrieveProductsQueryResponse.Product? product;

    public GiftCardModel(int? id, decimal value, RetrieveProductsQueryResponse.Product? product)
    {
        Id = id;
        Value = value;
        Product = product;
    }

    public int? Id { get; set; }
    public int? ProductId { get; set; }
    public decimal Value { get; set; }
    public RetrieveProductsQueryResponse.Product? Product
    {
        get => product;
        set
        {
            product = value;
            // Keeps ProductId equal to the assigned product's Id, or null when no product is
            // assigned.
            ProductId = value?.Id;
        }
    }

    public GiftCardModel Copy()
    {
        // The copy shares the same Product reference. IsNew is not carried over.
        return new GiftCardModel(Id, Value, Product);
    }

    public bool IsNew { get; set; }
}
