/*
 * Requires the query's barcode to be present and between 4 and 14 characters long.
 */
using FluentValidation;

using Lorvomex.Detal.Server.Application.Features.Products.Queries;

namespace Lorvomex.Detal.Server.Application.Features.Products.Validators;

public class RetrieveProductsByBarcodeQueryValidator : AbstractValidator<RetrieveProductsByBarcodeQuery>
{
  public RetrieveProductsByBarcodeQueryValidator()
  {
    // NotEmpty rejects null, empty or whitespace values; both length bounds are inclusive, so 4
    // characters pass while 3 and 15 fail.
    RuleFor(x => x.Barcode)
      .NotEmpty()
      .MinimumLength(4)
      .MaximumLength(14);
  }
}
