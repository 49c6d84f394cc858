/*
 * Workstation id and optional machine name, set only through the constructor.
 */
namespace Lorvomex.Detal.Server.Auth.Abstractions;

public class Workstation
{
    public int Id { get; }

    public string? MachineName { get; }

    public Workstation(int id, string? machineName)
    {
        Id = id;
        MachineName = machineName;
    }
}
