/*
 * Abstract base for the application's own exceptions. Each protected constructor passes its
 * arguments straight to the matching Exception constructor.
 */
using System.Runtime.Serialization;

namespace Lorvomex.Detal.Server.Shared.Abstractions;

public abstract class AppException : Exception
{
    protected AppException() { }

    protected AppException(string message) : base(message) { }

    protected AppException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    protected AppException(string message, Exception innerException) : base(message, innerException) { }
}
