/*
 * Result of RetrieveUserLogInHistoryQuery, with one UserLogInHistory entry per recorded log-in.
 */
using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Server.Application.Features.Auth.Responses
{
    public class RetrieveUserLogInHistoryQueryResponse
    {
        public IReadOnlyList<UserLogInHistory> Histories { get; }

        public RetrieveUserLogInHistoryQueryResponse(IReadOnlyList<UserLogInHistory> histories)
        {
            // Unlike the other list responses, a null argument is stored as given, so Histories
            // can be null.
            Histories = histories;
        }

        /// <summary>
        /// Each entry names the user by name rather than id and keeps the date and LogInType
        /// recorded by LoggedInUserCommand.
        /// </summary>
        public class UserLogInHistory
        {
            public string UserName { get; init; }
            public DateTime LogInDateUtc { get; init; }
            public AppEnums.LogInType Type { get; init; }
        }
    }
}
