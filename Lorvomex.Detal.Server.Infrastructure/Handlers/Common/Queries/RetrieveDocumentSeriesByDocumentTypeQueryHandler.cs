/*
 * Answers a MediatR query for the document series of one document type. It passes the requested
 * type id to the stored procedure pos.RetrieveDocumentSeriesByDocumentTypeQuery through the
 * injected DapperRepository. Each returned row is mapped into a DocumentSerie, and the list is
 * wrapped in a successful result.
 */
using MediatR;
using Lorvomex.Detal.DataAccess.Extensions;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Application.Features.Common.Queries;
using Lorvomex.Detal.Server.Application.Features.Common.Responses;
using Lorvomex.Detal.Server.Domain.Common.Data;
using Lorvomex.Detal.Server.Shared.Wrappers;
using Lorvomex.Detal.Server.Shared.WellKnown;
using System.Data;
using System.Data.SqlClient;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Common.Queries;

public class RetrieveDocumentSeriesByDocumentTypeQueryHandler : IRequestHandler<RetrieveDocumentSeriesByDocumentTypeQuery, IResult<RetrieveDocumentSeriesByDocumentTypeQueryResponse>>
{
    private readonly DapperRepository dapperRepository;

    public RetrieveDocumentSeriesByDocumentTypeQueryHandler(DapperRepository dapperRepository)
    {
        this.dapperRepository = dapperRepository;
    }

    public async Task<IResult<RetrieveDocumentSeriesByDocumentTypeQueryResponse>> Handle(RetrieveDocumentSeriesByDocumentTypeQuery request, CancellationToken cancellationToken)
    {
        // The type id is sent as an Int parameter named @DocumentTypeId, so that name must match
        // the procedure's parameter.
        var model = await this.dapperRepository.RetrieveListAsync<RetrieveDocumentSeriesByDocumentTypeQueryDto>(
            "pos.RetrieveDocumentSeriesByDocumentTypeQuery",
            new List<SqlParameter>().AddParameter("@DocumentTypeId", SqlDbType.Int, request.DocumentType)
        );

        // If the repository returns null, the ?. leaves the series list null rather than empty.
        // The integer Numeration is cast to the enum without a range check, so an undefined value
        // such as 7 passes through unchanged.
        var result = new RetrieveDocumentSeriesByDocumentTypeQueryResponse(
            model?.Select(x => new RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie()
            {
                Id = x.Id,
                Code = x.Code,
                Template = x.Template,
                IsDepartment = x.IsDepartment,
                Numeration = (LorvomexEnums.DocumentSerieNumeration)x.Numeration
            }).ToList()
        );

        return Result<RetrieveDocumentSeriesByDocumentTypeQueryResponse>.Success(result);
    }
}
