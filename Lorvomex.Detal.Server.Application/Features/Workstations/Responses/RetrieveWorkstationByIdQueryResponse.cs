/*
 * Init-only Id and MachineName returned when a single workstation is looked up.
 */
namespace Lorvomex.Detal.Server.Application.Features.Workstations.Responses;

public class RetrieveWorkstationByIdQueryResponse
{
    public int Id { get; init; }

    public string MachineName { get; init; }
}
