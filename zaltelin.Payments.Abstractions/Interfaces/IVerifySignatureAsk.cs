/*
 * Single asynchronous yes-or-no query through IsSignCorrectAsk, returning Task<bool>.
 */
using System.Threading.Tasks;

namespace zaltelin.Payments.Abstractions.Interfaces
{
	public interface IVerifySignatureAsk
	{
		Task<bool> IsSignCorrectAsk();
	}
}
