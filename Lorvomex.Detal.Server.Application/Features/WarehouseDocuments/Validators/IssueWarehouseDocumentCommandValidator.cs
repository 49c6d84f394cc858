/*
 * FluentValidation rules for IssueWarehouseDocumentCommand: header fields are checked, the buyer
 * must be present before its Id is checked, and each position is validated on its own.
 */
using FluentValidation;
using Lorvomex.Detal.Server.Application.Features.WarehouseDocuments.Commands;
using Lorvomex.Detal.Server.Shared.Extensions;

namespace Lorvomex.Detal.Server.Application.Features.WarehouseDocuments.Validators;

public class IssueWarehouseDocumentCommandValidator : AbstractValidator<IssueWarehouseDocumentCommand>
{
    public IssueWarehouseDocumentCommandValidator()
    {
        RuleFor(x => x.Guid).NotEmpty();

        RuleFor(x => x.IssueDateUtc).BetweenSqlDateTime();

        // Through DependentRules, the Buyer.Id rule runs only after Buyer passes NotNull, so a
        // missing buyer reports that error alone.
        RuleFor(x => x.Buyer)
            .NotNull()
            .DependentRules(() =>
            {
                RuleFor(x => x.Buyer.Id).Id();
            });

        // RuleForEach raises no error for an empty list, so this NotEmpty rule is what rejects a
        // command with no positions.
        RuleFor(x => x.Positions).NotEmpty();
        RuleForEach(x => x.Positions).ChildRules(position =>
        {
            position.RuleFor(x => x.Guid).NotEmpty();
            // No must be at least 1, so a position numbered 0 fails while 1 passes.
            position.RuleFor(x => x.No).GreaterThan(0);
            position.RuleFor(x => x.ProductId).Id();
            position.RuleFor(x => x.UserQuantity).GreaterThan(0);
            position.RuleFor(x => x.UserUnit).NotEmpty();
        });
    }
}
