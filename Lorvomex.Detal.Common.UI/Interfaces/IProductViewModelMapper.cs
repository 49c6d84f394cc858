/*
 * Converts product query results into ProductViewModel items for one sale price type. The caller
 * supplies the VAT rates and units of measure as input to the mapping.
 */
using Lorvomex.Detal.Server.Application.Features.Common.Responses;
using Lorvomex.Detal.Server.Application.Features.Products.Responses;
using Lorvomex.Detal.Server.Shared.CacheEntities;
using Lorvomex.Detal.Server.Shared.WellKnown;
using Lorvomex.Detal.Common.UI.ViewModels;
using Lorvomex.Detal.Common.Application.Models.CacheEntities;

namespace Lorvomex.Detal.Common.UI.Interfaces
{
	public interface IProductViewModelMapper
	{
		IEnumerable<ProductViewModel> Map(
			IEnumerable<RetrieveProductsQueryResponse.Product> source,
			LorvomexEnums.SalePriceType salePriceType,
			IEnumerable<VatRate> vatRates,
			IReadOnlyList<UnitOfMeasure> unitOfMeasures
		);
	}
}
