/*
 * MediatR query carrying a barcode string. It shares RetrieveProductsQueryResponse with the group
 * and all-products queries.
 */
using MediatR;
using Lorvomex.Detal.Server.Application.Features.Products.Responses;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Application.Features.Products.Queries;

public class RetrieveProductsByBarcodeQuery(string barcode) : IRequest<IResult<RetrieveProductsQueryResponse>>
{
    public string Barcode { get; } = barcode;
}
