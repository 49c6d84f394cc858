/*
 * Deletes a company along with the settings and sale documents that reference it by CompanyId, and
 * reports either success or a failed result with the exception message.
 */
using LiteDB;
using Lorvomex.Detal.Common.DAL.DTO;
using Lorvomex.Detal.Common.Application.Features.Companies.Commands;

namespace Lorvomex.Detal.Common.Infrastructure.Handlers.Local.Companies;

internal class DeleteCompanyCommandHandler : IRequestHandler<DeleteCompanyCommand, IResult>
{
    private readonly ILogger<DeleteCompanyCommandHandler> logger;
    private readonly ILiteRepository repository;

    public DeleteCompanyCommandHandler(ILogger<DeleteCompanyCommandHandler> logger, ILiteRepository repository)
    {
        this.logger = logger;
        this.repository = repository;
    }

    public async Task<IResult> Handle(DeleteCompanyCommand request, CancellationToken cancellationToken)
    {
        try
        {
            // Dependent Setting and SaleDocument rows are removed before the Company itself. The
            // three calls are separate, so an exception part-way through keeps whatever the
            // earlier calls already deleted.
            repository.DeleteMany<Setting>(x => x.CompanyId == request.Id);
            repository.DeleteMany<SaleDocument>(x => x.CompanyId == request.Id);
            repository.Delete<Company>(request.Id);

            return await Result.SuccessAsync();
        }
        catch (Exception e)
        {
            logger.LogError(e, $"Wystąpił błąd podczas obsługiwania {nameof(DeleteCompanyCommand)}");
            return await Result.FailAsync(e.Message);
        }
    }
}
