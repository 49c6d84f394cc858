/*
 * MediatR command naming the company to delete by integer id and returning a plain IResult.
 */
using MediatR;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Common.Application.Features.Companies.Commands
{
    public class DeleteCompanyCommand : IRequest<IResult>
    {
        public int Id { get; set; }
    }
}
