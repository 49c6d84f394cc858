/*
 * Turns one log-in history record into read-only display strings, with the timestamp in local time
 * and the log-in type as a Polish label.
 */
using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Server.WebApi.Pages.LogInHistory.Models;

public class LogInHistoryModel
{
    public string UserName { get; }
    public string LogInDate { get; }
    public string Type { get; }

    public LogInHistoryModel(string userName, DateTime logInDate, AppEnums.LogInType type)
    {
	UserName = userName;
	LogInDate = logInDate.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
	// Any other LogInType value throws here, which makes the page's whole list mapping fail.
	Type = type switch
	{
	    AppEnums.LogInType.Web => "Strona internetowa",
	    AppEnums.LogInType.Remote => "Zdalne urządzenie - hasło",
	    AppEnums.LogInType.RemoteCard => "Zdalne urządzenie - karta",
	    _ => throw new ArgumentOutOfRangeException(nameof(type))
	};
    }
}
