/*
 * Returns VAT rates as a list that the constructor keeps non-null. Each rate has an id, a code, a
 * name and a decimal value, and the items do not implement IHasId.
 */
using System.Collections.Generic;

namespace Lorvomex.Detal.Server.Application.Features.Common.Responses;
public class RetrieveAllVatRatesQueryReponse
{
    public IReadOnlyList<VatRate> VatRates { get; }
    public RetrieveAllVatRatesQueryReponse(IReadOnlyList<VatRate> vatRates)
    {
        VatRates = vatRates ?? [];
    }
    public class VatRate
    {
        public int Id { get; init; }
        public string Code { get; init; }
        public string Name { get; init; }
        public decimal Value { get; init; }
    }
}
