using LiteDB;
using Lorvomex.Detal.Common.DAL.DTO;
using Lorvomex.Detal.Common.Application.Features.Companies.Queries;
using Lorvomex.Detal.Common.Application.Features.Companies.Responses;
using Lorvomex.Detal.Common.DAL.Services;

namespace Lorvomex.Detal.Common.Infrastructure.Handlers.Local.Companies;

internal class RetrieveAllCompaniesQueryHandler(IMapper mapper, ILogger<RetrieveAllCompaniesQueryHandler> logger, ILiteRepository repository)
    : IRequestHandler<RetrieveAllCompaniesQuery, IResult<RetrieveAllCompaniesQueryReponse>>
{
    public async Task<IResult<RetrieveAllCompaniesQueryReponse>> Handle(RetrieveAllCompaniesQuery request, CancellationToken cancellationToken)
    {
        try
        {
            // Loads every stored company. An empty store gives an empty list and is still a
            // success.
            var companies = mapper.Map<List<RetrieveAllCompaniesQueryReponse.Company>>(repository.FetchAll<Company>());
            return await Result<RetrieveAllCompaniesQueryReponse>.SuccessAsync(new RetrieveAllCompaniesQueryReponse(companies));
        }
        catch (Exception e)
        {
            logger.LogError(e, $"Wystąpił błąd podczas obsługiwania {nameof(RetrieveAllCompaniesQuery)}");
            // The exception message becomes the failure text.
            return await Result<RetrieveAllCompaniesQueryReponse>.FailAsync(e.Message);
        }
    }
}

internal class RetrieveCompanyByIdQueryHandler(IMapper mapper, ILogger<RetrieveCompanyByIdQueryHandler> logger, ILiteRepository repository)
    : IRequestHandler<RetrieveCompanyByIdQuery, IResult<RetrieveCompanyQueryReponse>>
{
    public async Task<IResult<RetrieveCompanyQueryReponse>> Handle(RetrieveCompanyByIdQuery request, CancellationToken cancellationToken)
    {
        try
        {
            // Reads a single company by id.
            var company = repository.FirstOrDefault<Company>(x => x.Id == request.Id);
            // A missing id gives a NotFound code, so callers can tell "no such company" apart from
            // a storage error.
            if (company is null)
                return await Result<RetrieveCompanyQueryReponse>.FailAsync($"Nie znaleziono firmy o id {request.Id}", FailedResponse.NotFound);
            return await Result<RetrieveCompanyQueryReponse>.SuccessAsync(mapper.Map<RetrieveCompanyQueryReponse>(company));
        }
        catch (Exception e)
        {
            logger.LogError(e, $"Wystąpił błąd podczas obsługiwania {nameof(RetrieveCompanyByIdQuery)}");
            // The exception message becomes the failure text, so a storage error reaches the
            // caller as text with no code.
            return await Result<RetrieveCompanyQueryReponse>.FailAsync(e.Message);
        }
    }
}
