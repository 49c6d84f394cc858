/*
 * Init-only Id and MachineName that describe a workstation after a save.
 */
namespace Lorvomex.Detal.Server.Application.Features.Workstations.Responses;

public class SaveWorkstationCommandResponse
{
    public int Id { get; init; }

    public string MachineName { get; init; }
}
