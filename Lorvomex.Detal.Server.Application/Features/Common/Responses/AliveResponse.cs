/*
 * Response that carries a server time, set once in the constructor and read-only after that.
 */
namespace Lorvomex.Detal.Server.Application.Features.Common.Responses;

public class AliveResponse
{
	public DateTime ServerTime { get; }

	public AliveResponse(DateTime serverTime)
	{
		ServerTime = serverTime;
	}
}
