/*
 * Response that returns a server time, set once in the constructor and read-only after that.
 */
namespace Lorvomex.Detal.Server.Application.Features.Common.Responses;

public class PongResponse
{
	public DateTime ServerTime { get; }

	public PongResponse(DateTime serverTime)
	{
		ServerTime = serverTime;
	}
}
