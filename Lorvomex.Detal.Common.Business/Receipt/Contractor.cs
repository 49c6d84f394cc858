/*
 * Contractor data for a receipt: identifiers, contact details and discount, plus a one-line
 * address built from the separate address fields.
 */
using Lorvomex.Detal.Server.Shared.CacheEntities;

namespace Lorvomex.Detal.Common.Business.Receipt;

public class Contractor
{
    public int Id { get; set; }
    public string? Code { get; set; }
    public string? Name { get; set; }
    public string? NIP { get; set; }
    public string? Pesel { get; set; }
    public string? AddressFull
    {
        get
        {
            // Starts from Street, or from City when Street is blank, then appends house number,
            // "/apartment", post code and city. For example "Lipowa", "5", "2", "00-001", "Gdańsk"
            // gives "Lipowa 5/2 00-001 Gdańsk". With a blank Street the city appears twice, as in
            // "Gdańsk 5 00-001 Gdańsk". The result is null when Street is blank and all other
            // parts are null or empty. Country, Province and the other region fields are not used.
            string? adress = string.IsNullOrWhiteSpace(Street) ? City : Street;
            if (!string.IsNullOrEmpty(HouseNo))
            {
                adress += $" {HouseNo}";
            }
            if (!string.IsNullOrEmpty(ApartmentNo))
            {
                adress += $"/{ApartmentNo}";
            }
            if (!string.IsNullOrEmpty(PostCode))
            {
                adress += $" {PostCode}";
            }
            if (!string.IsNullOrEmpty(City))
            {
                adress += $" {City}";
            }
            return adress;
        }
    }
    public string? HouseNo { get; set; }
    public string? ApartmentNo { get; set; }
    public string? PostCode { get; set; }
    public string? Country { get; set; }
    public string? Province { get; set; }
    public string? District { get; set; }
    public string? Commune { get; set; }
    public string? City { get; set; }
    public string? PostOffice { get; set; }
    public string? Street { get; set; }
    public string? Email { get; set; }
    public string? Phone { get; set; }
    public int? Discount { get; set; }
    public string? CardNumber { get; set; }
}
