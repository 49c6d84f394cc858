/*
 * Response listing companies as nested Company objects whose fields mirror the single-company
 * response; Companies is get-only and set once in the constructor.
 */
using System.Collections.Generic;

namespace Lorvomex.Detal.Common.Application.Features.Companies.Responses
{
    public class RetrieveAllCompaniesQueryReponse
    {
        public IReadOnlyList<Company> Companies { get; }

        public RetrieveAllCompaniesQueryReponse(IReadOnlyList<Company> products)
        {
            // A null argument becomes an empty list, so Companies is never null and consumers can
            // enumerate it without a check.
            this.Companies = products ?? new List<Company>();
        }

        public class Company
        {
            public Company()
            {
            }

            public int Id { get; set; }
            public string? APIAddress { get; set; }
            public string? Name { get; set; }
            public string? DefaultLogin { get; set; }
            public int WorkstationId { get; set; }
        }
    }
}
