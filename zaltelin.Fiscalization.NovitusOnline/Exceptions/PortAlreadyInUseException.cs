/*
 * Wraps an underlying exception with its own message and adds no members.
 */
namespace zaltelin.Fiscalization.NovitusOnline.Exceptions;

public class PortAlreadyInUseException(string message, Exception innerException) : Exception(message, innerException)
{
}
