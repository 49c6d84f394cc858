/*
 * Contractor data returned by the contractor commands and queries, either alone or inside lists
 * and RetrieveContractorsFromLorvomexQueryResponse. Beyond the fields of the commands, it adds
 * NipUe, Discount and CardNumber.
 */
using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Server.Application.Features.Contractors.Responses;

public class ContractorResponse
{
	public int Id { get; init; }
	public LorvomexEnums.ContractorKindType ContractorKindType { get; init; }
	public string FirstName { get; init; }
	public string Surname { get; init; }
	/// <summary>
	/// Code is the only member with a public setter, so it can be filled in after the object is
	/// built; every other member is init-only.
	/// </summary>
	public string Code { get; set; }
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
	public int Discount { get; init; }
	public string CardNumber { get; init; }
}
