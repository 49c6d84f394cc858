/*
 * Builds a product view with its attachments. It reuses the single-product query through the
 * mediator and adds attachment rows from a stored procedure. The product lookup runs first; if it
 * fails, its messages and error code are passed through and attachments are never queried. On
 * success the attachments are loaded into a fresh response object, and the product data is then
 * mapped onto that same object.
 */
using AutoMapper;
using Lorvomex.Detal.Server.Application.Features.Products.Queries;
using Lorvomex.Detal.Server.Application.Features.Products.Responses;
using Lorvomex.Detal.Server.Domain.Products.Data;
using Lorvomex.Detal.Server.Shared.Wrappers;
using Lorvomex.Detal.DataAccess.Repositories;
using MediatR;
using Lorvomex.Detal.DataAccess.Extensions;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Products.Queries;

public class RetrieveProductWithAttachmentsByIdQueryHandler 
    : IRequestHandler<RetrieveProductWithAttachmentByIdQuery, IResult<RetrieveProductWithAttachmentsQueryResponse>>
{
    private readonly DapperRepository dapperRepository;
    private readonly IMapper mapper;
    private readonly IMediator mediator;

    public RetrieveProductWithAttachmentsByIdQueryHandler(DapperRepository dapperRepository, IMapper mapper, IMediator mediator)
    {
        this.dapperRepository = dapperRepository;
        this.mapper = mapper;
        this.mediator = mediator;
    }

    public async Task<IResult<RetrieveProductWithAttachmentsQueryResponse>> Handle(RetrieveProductWithAttachmentByIdQuery request, CancellationToken cancellationToken)
    {
        var productResult = await mediator.Send(new RetrieveProductByIdQuery(request.Id), cancellationToken);
        if (!productResult.IsSuccess) return Result<RetrieveProductWithAttachmentsQueryResponse>.Fail(productResult.Messages?.ToList(), productResult.ErrorCode);
        // Map is given an existing destination, which it fills from the product data. The awaited
        // attachment list is already assigned to that destination before the mapping runs.
        var mappedResult = mapper.Map(productResult.Data, new RetrieveProductWithAttachmentsQueryResponse()
        {
            Attachments = await RetrieveAttachments()
        });
        return Result<RetrieveProductWithAttachmentsQueryResponse>.Success(mappedResult);

        async Task<List<RetrieveProductWithAttachmentsQueryResponse.Attachment>> RetrieveAttachments()
        {
            // Attachments are looked up by the same request id used for the product lookup, and
            // each DTO row is mapped into a new Attachment instance.
            var attachments = await dapperRepository.RetrieveListAsync<RetrieveProductAttachmentQueryDto>("pos.RetrieveProductWithAttachmentsQuery_RetrieveAttachments",
                new List<System.Data.SqlClient.SqlParameter>()
                {
                    new System.Data.SqlClient.SqlParameter("@Id", System.Data.SqlDbType.Int){Value=request.Id},
                }.ToList());
            return attachments.Select(att => mapper.Map(att, new RetrieveProductWithAttachmentsQueryResponse.Attachment())).ToList();
        }
    }
}
