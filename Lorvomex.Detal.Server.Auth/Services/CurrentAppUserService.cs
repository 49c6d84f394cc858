/*
 * Holds the current application user for three kinds of callers: background workers, Blazor
 * circuits and HTTP requests. The two accessor classes are settable holders. CurrentAppUserService
 * reads them in a fixed order of precedence and falls back to the HTTP context's principal.
 */
using Microsoft.AspNetCore.Http;
using Lorvomex.Detal.Server.Auth.Abstractions;

namespace Lorvomex.Detal.Server.Auth.Services
{

    public class BackgroudWorkerCurrentUserAccessor : IBackgroudWorkerCurrentUserAccessor
    {
        /// <summary>
        /// Null means no background job has set a user, so lookup moves on to the other sources.
        /// </summary>
        public CurrentAppUser? CurrentUser { get; set; } = null!;
    }

    public class BlazorPrincipalAccessor : IBlazorPrincipalAccessor
    {
        /// <summary>
        /// Claims as key/value pairs for Blazor code; when non-null they take precedence over the
        /// HTTP context.
        /// </summary>
        public IReadOnlyList<KeyValuePair<string, string>>? PrincipalClaims { get; set; } = null!;
    }

    public class CurrentAppUserService : ICurrentAppUserService
    {
        private readonly IHttpContextAccessor httpContextAccessor;
        private readonly IBlazorPrincipalAccessor blazorPrincipalAccessor;
        private readonly IBackgroudWorkerCurrentUserAccessor backgroudWorkerUserAccessor;

        public CurrentAppUserService(
            IHttpContextAccessor httpContextAccessor,
            IBlazorPrincipalAccessor blazorPrincipalAccessor,
            IBackgroudWorkerCurrentUserAccessor backgroudWorkerUserAccessor)
        {
            this.httpContextAccessor = httpContextAccessor;
            this.blazorPrincipalAccessor = blazorPrincipalAccessor;
            this.backgroudWorkerUserAccessor = backgroudWorkerUserAccessor;
        }

        public CurrentAppUser? User()
        {
            // Order: the background-worker user wins. Next, non-null Blazor claims are used. Next
            // comes an authenticated HTTP principal. Otherwise the result is null.
            if (backgroudWorkerUserAccessor.CurrentUser is not null)
            {
                return backgroudWorkerUserAccessor.CurrentUser;
            }

            return blazorPrincipalAccessor.PrincipalClaims is null
                ? httpContextAccessor.HttpContext?.User is not null
                    && httpContextAccessor.HttpContext.User.Identity!.IsAuthenticated
                    ? CurrentAppUser.Create(httpContextAccessor.HttpContext.User)
                    : (CurrentAppUser?)null
                : CurrentAppUser.Create(blazorPrincipalAccessor.PrincipalClaims);
        }
    }
}
