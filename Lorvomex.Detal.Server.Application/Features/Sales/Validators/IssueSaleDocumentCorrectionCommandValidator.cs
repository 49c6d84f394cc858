/*
 * Validates a sale-document correction command. It checks the header fields and requires a
 * non-empty position list, then checks each position through the nested validator.
 */
using FluentValidation;
using Lorvomex.Detal.Server.Application.Features.Sales.Commands;
using Lorvomex.Detal.Server.Shared.Extensions;

namespace Lorvomex.Detal.Server.Application.Features.Sales.Validators;

public class IssueSaleDocumentCorrectionCommandValidator : AbstractValidator<IssueSaleDocumentCorrectionCommand>
{
    public IssueSaleDocumentCorrectionCommandValidator()
    {
        RuleFor(x => x.SaleDocumentId)
            .Id();

        RuleFor(x => x.Guid)
            .NotEmpty();

        RuleFor(x => x.IssueDateUtc)
            .BetweenSqlDateTime();

        RuleFor(x => x.CorrectionReason)
            .NotEmpty();

        // NotEmpty fails for a null or empty list. RuleForEach then runs PositionValidator on
        // every element and reports errors per index, for example Positions[0].ReturnQuantity.
        RuleFor(x => x.Positions)
            .NotEmpty();

        RuleForEach(x => x.Positions).SetValidator(new PositionValidator());
    }

    private class PositionValidator : AbstractValidator<IssueSaleDocumentCorrectionCommand.Position>
    {
        public PositionValidator()
        {
            RuleFor(x => x.Guid)
                .NotEmpty();

            RuleFor(x => x.SourcePositionId)
                .Id();

            // Zero and negative return quantities fail, and any positive value passes.
            RuleFor(x => x.ReturnQuantity)
                .GreaterThan(0);
        }
    }
}
