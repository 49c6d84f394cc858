/*
 * Immutable address value whose ten string properties are set only in the constructor. Values are
 * stored as given, with no checks, so null or empty strings are kept.
 */
namespace Lorvomex.Detal.Server.Domain.Contractors.Business.Values;

public class Address
{
    public string Name { get; }
    public string Code { get; }
    public string Street { get; }
    public string HouseNo { get; }
    public string ApartmentNo { get; }
    public string City { get; }
    public string PostCode { get; }
    public string PostOffice { get; }
    public string Province { get; }
    public string Country { get; }

    /// <summary>
    /// All ten parameters are strings, so swapping two positional arguments still compiles and
    /// silently stores data in the wrong property.
    /// </summary>
    public Address(string name, string code, string street, string houseNo, string apartmentNo,
        string city, string postCode, string postOffice, string province, string country)
    {
        Name = name;
        Code = code;
        Street = street;
        HouseNo = houseNo;
        ApartmentNo = apartmentNo;
        City = city;
        PostCode = postCode;
        PostOffice = postOffice;
        Province = province;
        Country = country;
    }
}
