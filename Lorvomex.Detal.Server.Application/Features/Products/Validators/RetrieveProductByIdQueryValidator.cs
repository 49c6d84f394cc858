/*
 * Validates the product-by-id query by applying the shared Id extension rule to its Id property.
 */
using FluentValidation;

using Lorvomex.Detal.Server.Application.Features.Products.Queries;
using Lorvomex.Detal.Server.Shared.Extensions;

namespace Lorvomex.Detal.Server.Application.Features.Products.Validators;

public class RetrieveProductByIdQueryValidator : AbstractValidator<RetrieveProductByIdQuery>
{
  public RetrieveProductByIdQueryValidator()
  {
    RuleFor(x => x.Id).Id();
  }
}
