namespace Lorvomex.Detal.Common.Infrastructure.Services;

/// <summary>
/// Exception thrown when fiscal printer is accessed before it is initialized
/// </summary>
public class FiscalPrinterNotInitializedException : Exception
{
	/// <summary>
	/// Carries no message; the exception type alone identifies the condition.
	/// </summary>
	public FiscalPrinterNotInitializedException()
	{
	}
}
