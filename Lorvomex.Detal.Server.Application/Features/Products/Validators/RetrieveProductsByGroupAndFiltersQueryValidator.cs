/*
 * Validates the group-and-filters query by applying the shared Id extension rule to GroupId; no
 * filter values are checked here.
 */
using FluentValidation;

using Lorvomex.Detal.Server.Application.Features.Products.Queries;
using Lorvomex.Detal.Server.Shared.Extensions;

namespace Lorvomex.Detal.Server.Application.Features.Products.Validators;

public class RetrieveProductsByGroupAndFiltersQueryValidator : AbstractValidator<RetrieveProductsByGroupAndFiltersQuery>
{
  public RetrieveProductsByGroupAndFiltersQueryValidator()
  {
    RuleFor(x => x.GroupId).Id();
  }
}
