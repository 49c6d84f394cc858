/*
 * Wraps any failure raised while verifying the licence, keeping it as the inner exception.
 */
namespace Lorvomex.Detal.Server.Infrastructure.Exceptions;

public class LicenceVerificationException(Exception exc) : Exception("Wystąpił błąd podczas weryfikacji licencji", exc)
{
}
