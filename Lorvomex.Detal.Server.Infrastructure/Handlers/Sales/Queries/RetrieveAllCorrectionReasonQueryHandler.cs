/*
 * Answers the correction-reason query by reading every row from
 * pos.Dictionaries_RetrieveAllCorrectionReasons through the shared DapperRepository. It copies
 * each row's Id, Name, Shortcut and Description into the response and wraps that in a success
 * result.
 */
using MediatR;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Application.Features.Sales.Queries;
using Lorvomex.Detal.Server.Application.Features.Sales.Responses;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Sales.Queries
{
    internal class RetrieveAllCorrectionReasonQueryHandler : IRequestHandler<RetrieveAllCorrectionReasonQuery, IResult<RetrieveAllCorrectionReasonQueryResponse>>
    {
        private readonly DapperRepository dapperRepository;

        public RetrieveAllCorrectionReasonQueryHandler(DapperRepository dapperRepository)
        {
            this.dapperRepository = dapperRepository;
        }
        public async Task<IResult<RetrieveAllCorrectionReasonQueryResponse>> Handle(RetrieveAllCorrectionReasonQuery request, CancellationToken cancellationToken)
        {
            // Null is passed as the parameter list, so the full list is read with no filtering.
            var result = await dapperRepository.RetrieveListAsync<Domain.Sales.Data.CorrectionReasonsDto>(@"pos.Dictionaries_RetrieveAllCorrectionReasons", null);

            // If the repository yields null, the null-conditional operator builds the response
            // with a null list rather than an empty one; otherwise the rows keep the order the
            // database returned.
            return Result<RetrieveAllCorrectionReasonQueryResponse>.Success(new(result?.Select(x => new RetrieveAllCorrectionReasonQueryResponse.CorrectionReason()
            {
                Id = x.Id,
                Name = x.Name,
                Shortcut = x.Shortcut,
                Description = x.Description
            }).ToList()));
        }
    }
}
