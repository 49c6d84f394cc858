/*
 * Result of RetrieveAllUsersQuery, holding one ErpUser entry per listed user.
 */
namespace Lorvomex.Detal.Server.Application.Features.Auth.Responses
{
    public class RetrieveAllUsersQueryResponse
    {
        public IReadOnlyList<ErpUser> ErpUsers { get; }

        public RetrieveAllUsersQueryResponse(IReadOnlyList<ErpUser> erpUsers)
        {
            // A null list becomes an empty one, so callers can enumerate it without a null check.
            ErpUsers = erpUsers ?? new List<ErpUser>();
        }

        public class ErpUser
        {
            /// <summary>
            /// AppId is nullable while UserId is not, so an entry can exist without an AppId;
            /// IsActive and IsAvailable are independent flags.
            /// </summary>
            public int? AppId { get; init; }
            public int UserId { get; init; }
            public string UserName { get; init; }
            public string FirstName { get; init; }
            public string LastName { get; init; }
            public bool IsActive { get; init; }
            public bool IsAvailable { get; init; }
        }
    }
}
