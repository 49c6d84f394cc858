/*
 * Identity and address details of the contractor on an origin document.
 */
namespace Lorvomex.Detal.Server.Domain.Warehouse.Business.Values;

public record WarehouseContractor(int Id, string Name, string Nip, string PostCode, string City, string Street, string HouseNo, string ApartmentNo, string Country);
