/*
 * Validates the changed-products query by applying the shared BetweenSqlDateTime extension rule to
 * its AfterUtc value.
 */
using FluentValidation;

using Lorvomex.Detal.Server.Application.Features.Products.Queries;
using Lorvomex.Detal.Server.Shared.Extensions;

namespace Lorvomex.Detal.Server.Application.Features.Products.Validators;

public class RetrieveChangedProductsQueryValidator : AbstractValidator<RetrieveChangedProductsQuery>
{
  public RetrieveChangedProductsQueryValidator()
  {
    RuleFor(x => x.AfterUtc).BetweenSqlDateTime();
  }
}
