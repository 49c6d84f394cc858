/*
 * Defines a plain exception type that carries only a caller-supplied message.
 */
namespace Lorvomex.Detal.Server.WebApi.Exceptions
{
    public class InvalidHostingConfigurationException : Exception
    {
        public InvalidHostingConfigurationException(string message) : base(message) { }
    }
}
