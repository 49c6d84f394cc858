/*
 * Immutable request filtering sale documents by phrase, sorting, value bounds and date bounds.
 * Every filter except the phrase is nullable.
 */
namespace Lorvomex.Detal.Server.Application.Features.Sales.Queries;

public class RetrieveAllSaleDocumentsByFiltersQuery : IRequest<IResult<RetrieveAllSaleDocumentsByFiltersQueryResponse>>
{
    public string SearchingPhrase { get; }
    public int? Sorting { get; }
    public decimal? MinValue { get; }
    public decimal? MaxValue { get; }
    public DateTime? MinDate { get; }
    public DateTime? MaxDate { get; }

    public RetrieveAllSaleDocumentsByFiltersQuery(
            string SearchingPhrase,
            int? sorting,
            decimal? minValue,
            decimal? maxValue,
            DateTime? minDate,
            DateTime? maxDate) 
    {
        // The parameter shares the property's name, so this. is needed here. Without it the
        // parameter would be assigned to itself and the property would stay null.
        this.SearchingPhrase = SearchingPhrase;
        Sorting = sorting;
        MinValue = minValue;
        MaxValue = maxValue;
        MinDate = minDate;
        MaxDate = maxDate;
    }
}
