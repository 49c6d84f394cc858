/*
 * Validates an attachment lookup by applying the shared Id extension rule to both ProductId and
 * AttachmentId, each checked as a separate rule.
 */
using FluentValidation;

using Lorvomex.Detal.Server.Application.Features.Products.Queries;
using Lorvomex.Detal.Server.Shared.Extensions;

namespace Lorvomex.Detal.Server.Application.Features.Products.Validators;

public class RetrieveProductAttachmentsByIdQueryValidator : AbstractValidator<RetrieveProductAttachmentsByIdQuery>
{
  public RetrieveProductAttachmentsByIdQueryValidator()
  {
    RuleFor(x => x.ProductId).Id();
    RuleFor(x => x.AttachmentId).Id();
  }
}
