/*
 * Signals that the calling workstation could not be identified.
 */
namespace Lorvomex.Detal.Server.Infrastructure.Exceptions;

public class WorkStationNotRecognizableException : Exception
{
    public WorkStationNotRecognizableException() : base("Unable to recognize workstation")
    {
    }
}
