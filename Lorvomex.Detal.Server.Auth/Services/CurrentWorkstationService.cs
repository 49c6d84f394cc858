/*
 * Finds the current workstation from either a background-worker holder or the HTTP request
 * principal. CurrentWorkstationService reads the holder first and, if it is empty, builds the
 * workstation with CurrentWorkstation.Create from the request's User.
 */
using Microsoft.AspNetCore.Http;
using Lorvomex.Detal.Server.Auth.Abstractions;

namespace Lorvomex.Detal.Server.Auth.Services
{

    public class BackgroudWorkerCurrentWorkstationAccessor : IBackgroudWorkerCurrentWorkstationAccessor
    {
        /// <summary>
        /// Set by background code that has no HTTP request; null means fall through to the HTTP
        /// context.
        /// </summary>
        public CurrentWorkstation? CurrentWorkstation { get; set; } = null!;
    }

    public class CurrentWorkstationService : ICurrentWorkstationService
    {
        private readonly IHttpContextAccessor httpContextAccessor;
        private readonly IBackgroudWorkerCurrentWorkstationAccessor backgroudWorkerCurrentWorkstationAccessor;

        public CurrentWorkstationService(IHttpContextAccessor httpContextAccessor,
            IBackgroudWorkerCurrentWorkstationAccessor backgroudWorkerCurrentWorkstationAccessor)
        {
            this.httpContextAccessor = httpContextAccessor;
            this.backgroudWorkerCurrentWorkstationAccessor = backgroudWorkerCurrentWorkstationAccessor;
        }

        public CurrentWorkstation? Workstation()
        {
            if(backgroudWorkerCurrentWorkstationAccessor.CurrentWorkstation is not null)
            {
                return backgroudWorkerCurrentWorkstationAccessor.CurrentWorkstation;
            }

            // Unlike CurrentAppUserService, there is no IsAuthenticated check. Any principal the
            // context holds is passed to CurrentWorkstation.Create, and null comes back only when
            // there is no context or user.
            return httpContextAccessor.HttpContext?.User is not null
                ? CurrentWorkstation.Create(httpContextAccessor.HttpContext.User)
                : (CurrentWorkstation?)null;
        }
    }
}
