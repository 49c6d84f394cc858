/*
 * MediatR command with the id of the company to edit and its new address, name and default login;
 * unlike AddNewCompanyCommand it carries no workstation id.
 */
using MediatR;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Common.Application.Features.Companies.Commands
{
    public class EditCompanyCommand : IRequest<IResult>
    {
        public int Id { get; set; }
        public string? APIAddress { get; set; }
        public string? Name { get; set; }
        public string? DefaultLogin { get; set; }
    }
}
