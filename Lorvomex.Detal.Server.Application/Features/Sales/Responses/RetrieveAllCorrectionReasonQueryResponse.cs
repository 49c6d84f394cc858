/*
 * Returns the list of correction reasons. Each reason exposes its Id through IHasId and formats as
 * its Name.
 */
using Lorvomex.Detal.Server.Shared.Interfaces;

namespace Lorvomex.Detal.Server.Application.Features.Sales.Responses;

public class RetrieveAllCorrectionReasonQueryResponse
{
    public RetrieveAllCorrectionReasonQueryResponse(IReadOnlyList<CorrectionReason> correctionReasons)
    {
        // A null list is swapped for an empty collection expression, so CorrectionReasons is never
        // null.
        CorrectionReasons = correctionReasons ?? [];
    }

    public IReadOnlyList<CorrectionReason> CorrectionReasons { get; }

    public class CorrectionReason : IHasId
    {
        public int Id { get; init; }

        public string Name { get; init; } = null!;

        public string Shortcut { get; init; } = null!;

        public string Description { get; init; } = null!;

        public override string ToString() => Name;
    }
}
