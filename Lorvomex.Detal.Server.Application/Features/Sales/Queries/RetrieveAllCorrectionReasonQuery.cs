/*
 * Parameterless request for all correction reasons, answered with a typed IResult.
 */
namespace Lorvomex.Detal.Server.Application.Features.Sales.Queries;

public class RetrieveAllCorrectionReasonQuery : IRequest<IResult<RetrieveAllCorrectionReasonQueryResponse>>
{

}
