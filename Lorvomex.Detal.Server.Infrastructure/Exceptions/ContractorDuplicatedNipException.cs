/*
 * Signals an attempt to add a contractor whose NIP value already exists.
 */
namespace Lorvomex.Detal.Server.Infrastructure.Exceptions
{
    public class ContractorDuplicatedNipException : Exception
    {
        public ContractorDuplicatedNipException(string nipValue) : base($"Contractor with the same NIP [{nipValue}] already exists.")
        {
        }
    }
}
