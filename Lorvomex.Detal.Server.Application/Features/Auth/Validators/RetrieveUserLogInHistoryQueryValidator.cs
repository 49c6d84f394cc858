/*
 * FluentValidation rules for RetrieveUserLogInHistoryQuery, requiring both bounds in UTC and in
 * order.
 */
using FluentValidation;
using Lorvomex.Detal.Server.Application.Features.Auth.Queries;

namespace Lorvomex.Detal.Server.Application.Features.Auth.Validators
{
    public class RetrieveUserLogInHistoryQueryValidator : AbstractValidator<RetrieveUserLogInHistoryQuery>
    {
        public RetrieveUserLogInHistoryQueryValidator()
        {
            // Equal bounds pass, but a reversed range fails both this rule and the next one, so it
            // reports two errors.
            RuleFor(x => x.DateFromUtc).Must(x => x.Kind == DateTimeKind.Utc).LessThanOrEqualTo(x => x.DateToUtc);
            RuleFor(x => x.DateToUtc).Must(x => x.Kind == DateTimeKind.Utc).GreaterThanOrEqualTo(x => x.DateFromUtc);
        }
    }
}
