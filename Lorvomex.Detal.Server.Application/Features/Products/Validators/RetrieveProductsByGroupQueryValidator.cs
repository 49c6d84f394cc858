/*
 * Validates the products-by-group query by applying the shared Id extension rule to its GroupId
 * property.
 */
using FluentValidation;

using Lorvomex.Detal.Server.Application.Features.Products.Queries;
using Lorvomex.Detal.Server.Shared.Extensions;

namespace Lorvomex.Detal.Server.Application.Features.Products.Validators;

public class RetrieveProductsByGroupQueryValidator : AbstractValidator<RetrieveProductsByGroupQuery>
{
  public RetrieveProductsByGroupQueryValidator()
  {
    RuleFor(x => x.GroupId).Id();
  }
}
