using LiteDB;
using Lorvomex.Detal.Common.DAL.DTO;
using Lorvomex.Detal.Common.Application.Features.Companies.Commands;

namespace Lorvomex.Detal.Common.Infrastructure.Handlers.Local.Companies;

internal class EditCompanyCommandHandler(ILogger<EditCompanyCommandHandler> logger, ILiteRepository repository) : IRequestHandler<EditCompanyCommand, IResult>
{
    public async Task<IResult> Handle(EditCompanyCommand request, CancellationToken cancellationToken)
    {
        try
        {
            // Only the address, name and default login change; every other stored field keeps its
            // value.
            var company = repository.FirstOrDefault<Company>(x => x.Id == request.Id);
            // A missing company gives a NotFound code rather than an exception.
            if (company is null)
                return await Result.FailAsync($"Nie znaleziono firmy o id {request.Id}", FailedResponse.NotFound);

            company.APIAddress = request.APIAddress;
            company.Name = request.Name;
            company.DefaultLogin = request.DefaultLogin;
            repository.Update(company);

            return await Result.SuccessAsync();
        }
        catch (Exception e)
        {
            logger.LogError(e, $"Wystąpił błąd podczas obsługiwania {nameof(EditCompanyCommand)}");
            return await Result.FailAsync(e.Message);
        }
    }
}
