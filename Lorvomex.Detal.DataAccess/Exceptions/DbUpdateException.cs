/*
 * Carries a message and the causing exception as its inner exception.
 */
namespace Lorvomex.Detal.DataAccess.Exceptions;

public class DbUpdateException : Exception
{
    public DbUpdateException(string message, Exception exc)
        : base(message, exc)
    {
    }
}
