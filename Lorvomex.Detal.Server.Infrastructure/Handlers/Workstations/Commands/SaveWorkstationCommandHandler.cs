/*
 * Saves a workstation identified by its machine name and returns its id. The handler inserts or
 * updates a Workstation with null audit fields and reads the stored row back using the id the
 * repository returned. It then answers with that row's id and the requested machine name.
 */
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Lorvomex.Detal.Server.Application.Features.Workstations.Commands;
using Lorvomex.Detal.Server.Domain.Common.Entities;
using Lorvomex.Detal.Server.Application.Features.Workstations.Responses;
using Lorvomex.Detal.Server.Shared.Wrappers;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Auth.Services;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Workstations.Commands
{
    public class SaveWorkstationCommandHandler : IRequestHandler<SaveWorkstationCommand, IResult<SaveWorkstationCommandResponse>>
    {
        private readonly DapperRepository dapperRepository;
        private readonly ICurrentAppUserService currentPrincipalService;


        public SaveWorkstationCommandHandler(DapperRepository dapperRepository, ICurrentAppUserService currentPrincipalService)
        {
            this.dapperRepository = dapperRepository;
            this.currentPrincipalService = currentPrincipalService;
        }

        public async Task<IResult<SaveWorkstationCommandResponse>> Handle(SaveWorkstationCommand request, CancellationToken cancellationToken)
        {
            // No try/catch surrounds these calls, so repository failures propagate to the caller.
            var id = await this.dapperRepository.InsertOrUpdateAsync(new Workstation()
            {
                CreatedBy = null,
                ModifiedBy = null,
                MachineName = request.MachineName
            });

            var response = new SaveWorkstationCommandResponse
            {
                Id = (await this.dapperRepository.RetrieveAsync<Workstation>(id)).Id.Value,
                MachineName = request.MachineName
            };
            return Result<SaveWorkstationCommandResponse>.Success(response);
        }
    }
}
