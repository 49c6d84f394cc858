/*
 * Mutable MediatR command holding the fields of a new company entry plus a workstation id,
 * answered with a result wrapping AddNewCompanyCommandResponse.
 */
using Lorvomex.Detal.Server.Shared.Wrappers;
using MediatR;

namespace Lorvomex.Detal.Common.Application.Features.Companies.Commands
{
    public class AddNewCompanyCommand : IRequest<IResult<AddNewCompanyCommandResponse>>
    {
        public string? APIAddress { get; set; }
        public string? Name { get; set; }
        public string? DefaultLogin { get; set; }
        public int WorkstationId { get; set; }
    }
}
