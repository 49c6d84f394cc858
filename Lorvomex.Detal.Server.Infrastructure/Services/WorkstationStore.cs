/*
 * Looks up a workstation entity by id through the Dapper repository and returns it as the auth
 * layer's workstation type, or null when none is found.
 */
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Auth.Abstractions;
using Lorvomex.Detal.Server.Domain.Common.Entities;
using WorkstationDto = Lorvomex.Detal.Server.Auth.Abstractions.Workstation;
using System.Threading.Tasks;

namespace Lorvomex.Detal.Server.Infrastructure.Services;

public class WorkstationStore : IWorkstationStore
{
    private readonly DapperRepository dapperRepository;

    public WorkstationStore(DapperRepository dapperRepository)
    {
        this.dapperRepository = dapperRepository;
    }

    public async Task<WorkstationDto> FindById(int workstationId)
    {
        var workstation = await dapperRepository.RetrieveAsync<Lorvomex.Detal.Server.Domain.Common.Entities.Workstation>(workstationId);

        return workstation is null
            ? null
            : new(workstation.Id.Value, workstation.MachineName);
    }
}
