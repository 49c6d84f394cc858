/*
 * AutoMapper profile that copies a product attachment DTO into the attachment response by name
 * matching alone, with no members renamed or computed.
 */
using AutoMapper;
using Lorvomex.Detal.Server.Application.Features.Products.Responses;
using Lorvomex.Detal.Server.Domain.Products.Data;

namespace Lorvomex.Detal.Server.Infrastructure.MapProfiles;

public class RetrieveProductAttachmentsByIdQueryProfile : Profile
{
    public RetrieveProductAttachmentsByIdQueryProfile()
    {
        CreateMap<RetrieveProductAttachmentByIdQueryDto, RetrieveProductAttachmentsByIdQueryResponse>();
    }
}
