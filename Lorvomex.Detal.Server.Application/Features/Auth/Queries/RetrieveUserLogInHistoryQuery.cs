/*
 * MediatR query for the log-in history between two dates, answered with
 * RetrieveUserLogInHistoryQueryResponse.
 */
using MediatR;
using Lorvomex.Detal.Server.Application.Features.Auth.Responses;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Application.Features.Auth.Queries
{
    public class RetrieveUserLogInHistoryQuery : IRequest<IResult<RetrieveUserLogInHistoryQueryResponse>>
    {
        public DateTime DateFromUtc { get; }
        public DateTime DateToUtc { get; }
        /// <summary>
        /// A null bound leaves that end open: a missing start becomes DateTime.MinValue and a
        /// missing end DateTime.MaxValue.
        /// </summary>
        public RetrieveUserLogInHistoryQuery(DateTime? dateFrom, DateTime? dateTo)
        {
            // ToUniversalTime treats Local and Unspecified values as local time and leaves Utc
            // values as they are, so the stored Kind is Utc, as the validator requires.
            DateFromUtc = (dateFrom ?? DateTime.MinValue).ToUniversalTime();
            DateToUtc = (dateTo ?? DateTime.MaxValue).ToUniversalTime();
        }
    }
}
