/*
 * Maps an incoming company command to a Company record, inserts it through the LiteDB repository
 * and returns the generated id in a result. Any exception is logged and turned into a failed
 * result carrying its message, so callers never see it thrown.
 */
using LiteDB;
using Lorvomex.Detal.Common.DAL.DTO;
namespace Lorvomex.Detal.Common.Infrastructure.Handlers.Local.Companies;

internal class AddNewCompanyCommandHandler : IRequestHandler<AddNewCompanyCommand, IResult<AddNewCompanyCommandResponse>>
{
    private readonly IMapper mapper;
    private readonly ILogger<AddNewCompanyCommandHandler> logger;
    private readonly ILiteRepository repository;

    public AddNewCompanyCommandHandler(IMapper mapper, ILogger<AddNewCompanyCommandHandler> logger,
        ILiteRepository repository)
    {
        this.mapper = mapper;
        this.logger = logger;
        this.repository = repository;
    }

    public async Task<IResult<AddNewCompanyCommandResponse>> Handle(AddNewCompanyCommand request,
        CancellationToken cancellationToken)
    {
        try
        {
            // Insert returns the stored document's id as a BsonValue, which the next lines check
            // before it is converted to int for the response.
            var companyId = repository.Insert(mapper.Map<Company>(request));
            // An id of zero or below counts as a failed insert, and no response id is returned.
            if (companyId != null && companyId.AsInt32 <= 0)
                return await Result<AddNewCompanyCommandResponse>.FailAsync();
            return await Result<AddNewCompanyCommandResponse>.SuccessAsync(new AddNewCompanyCommandResponse { Id = (int)companyId });
        }
        catch (Exception e)
        {
            logger.LogError(e, $"Wystąpił błąd podczas obsługiwania {nameof(AddNewCompanyCommand)}");
            return await Result<AddNewCompanyCommandResponse>.FailAsync(e.Message);
        }
    }
}
