/*
 * Immutable request for a single sale, identified by the Id passed to the constructor.
 */
namespace Lorvomex.Detal.Server.Application.Features.Sales.Queries;

public class RetrieveSaleByIdQuery : IRequest<IResult<RetrieveSaleByIdQueryResponse>>
{
    public int Id { get; }

    public RetrieveSaleByIdQuery(int id)
    {
        Id = id;
    }
}
