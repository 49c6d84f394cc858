/*
 * Holds a buyer's identity and postal address as an immutable record, where only Code, Nip and
 * ApartmentNo may be null.
 */
#nullable enable

namespace Lorvomex.Detal.Server.Domain.Sales.Business;

public record Subject(int Id,
                      string? Code,
                      string Name,
                      string? Nip,
                      string PostCode,
                      string City,
                      string Street,
                      string HouseNo,
                      string? ApartmentNo,
                      string Country);
