namespace Lorvomex.Detal.Common.Infrastructure.Services;

/// <summary>
/// Exception thrown when a VAT rate is not supported by the fiscal printer
/// </summary>
public class VatRateNotSupportedException : Exception
{
	/// <summary>
	/// Callers supply the whole message text; nothing else about the rate is stored.
	/// </summary>
	public VatRateNotSupportedException(string message) : base(message)
	{
	}
}
