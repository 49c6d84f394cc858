/*
 * Result of the GUS lookup: a read-only list of nested Contractor items with name, identifying
 * numbers, address and contact fields. The nested type has no Id, Code, kind, discount or card
 * number, so it is separate from ContractorResponse.
 */
namespace Lorvomex.Detal.Server.Application.Features.Contractors.Responses;

public class RetrieveContractorsFromGUSQueryResponse
{
	public IReadOnlyList<Contractor> Contractors { get; }

	public RetrieveContractorsFromGUSQueryResponse(IReadOnlyList<Contractor> contractors)
	{
		// A null list becomes an empty one, so Contractors is never null.
		Contractors = contractors ?? new List<Contractor>();
	}

	public class Contractor
	{
		public string Name { get; init; }
		public string Nip { get; init; }
		public string NipUe { get; init; }
		public string Pesel { get; init; }
		public string Regon { get; init; }
		public string Country { get; init; }
		public string Province { get; init; }
		public string Commune { get; init; }
		public string City { get; init; }
		public string District { get; init; }
		public string Street { get; init; }
		public string HouseNo { get; init; }
		public string ApartmentNo { get; init; }
		public string PostCode { get; init; }
		public string PostOffice { get; init; }
		public string PostOfficeBox { get; init; }
		public string Email { get; init; }
		public string Phone { get; init; }
	}
}
