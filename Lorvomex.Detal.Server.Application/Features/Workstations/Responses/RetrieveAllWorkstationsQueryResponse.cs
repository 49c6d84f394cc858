/*
 * Response that exposes workstations as a read-only list of entries, each with an Id and a
 * MachineName set at initialization.
 */
using System.Collections.Generic;

namespace Lorvomex.Detal.Server.Application.Features.Workstations.Responses;

public class RetrieveAllWorkstationsQueryResponse
{
    public IReadOnlyList<Workstation> Workstations { get; }

    public RetrieveAllWorkstationsQueryResponse(IReadOnlyList<Workstation> workstations)
    {
        // A null argument becomes an empty list, so Workstations is never null and can be
        // enumerated without a check.
        Workstations = workstations ?? new List<Workstation>();
    }

    public class Workstation
    {
        public int Id { get; init; }

        public string MachineName { get; init; }
    }
}
