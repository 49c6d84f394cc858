/*
 * Maps product query responses from the server onto the Product value object, with separate maps
 * for its nested Price and Unit types.
 */
using AutoMapper;
using Lorvomex.Detal.Common.Business.ValueObjects;
using Lorvomex.Detal.Server.Application.Features.Products.Responses;

namespace Lorvomex.Detal.Common.Business.MapProfiles;

public class ProductProfile : Profile
{
    public ProductProfile()
    {
        this.CreateMap<RetrieveProductQueryResponse, Product>();
        // The nested maps let AutoMapper convert the Price and Unit members while it maps the
        // enclosing product.
        this.CreateMap<RetrieveProductQueryResponse.Price, Product.Price>();
        this.CreateMap<RetrieveProductQueryResponse.Unit, Product.Unit>();

        this.CreateMap<RetrieveProductsQueryResponse.Product, Product>();
        this.CreateMap<RetrieveProductsQueryResponse.Price, Product.Price>();
        this.CreateMap<RetrieveProductsQueryResponse.Unit, Product.Unit>();
        // Maps the list response type itself onto a single Product, matching members by name.
        this.CreateMap<RetrieveProductsQueryResponse, Product>();
        this.CreateMap<RetrieveProductsQueryResponse.Product, Product>();
        this.CreateMap<RetrieveProductsQueryResponse.Price, Product.Price>();
        this.CreateMap<RetrieveProductsQueryResponse.Unit, Product.Unit>();
    }
}
