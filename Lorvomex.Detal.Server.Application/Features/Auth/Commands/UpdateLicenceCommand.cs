/*
 * MediatR request carrying a licence key and a Nip, answered with a plain IResult;
 * RetrieveLicenceQueryResponse exposes the same pair.
 */
using MediatR;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Application.Features.Auth.Commands
{
    public class UpdateLicenceCommand : IRequest<IResult>
    {
        public string LicenceKey { get; }
        public string Nip { get; }

        public UpdateLicenceCommand(string licenceKey, string nip)
        {
            LicenceKey = licenceKey;
            Nip = nip;
        }
    }
}
