/*
 * Validates the inventory state query by applying the shared Id extension rule to ProductId, its
 * only checked property.
 */
using FluentValidation;

using Lorvomex.Detal.Server.Application.Features.Products.Queries;
using Lorvomex.Detal.Server.Shared.Extensions;

namespace Lorvomex.Detal.Server.Application.Features.Products.Validators;

public class RetrieveProductInventoryStateQueryValidator : AbstractValidator<RetrieveProductInventoryStateQuery>
{
  public RetrieveProductInventoryStateQueryValidator()
  {
    RuleFor(x => x.ProductId).Id();
  }
}
