/*
 * Exception subclass with only a parameterless constructor, so callers cannot pass a message.
 */
namespace zaltelin.Payments.Adyen.Exceptions;

public class AlreadyInitializedException : Exception
{
    public AlreadyInitializedException() { }
}
