/*
 * Holds a contractor's identity, addresses, contact and sale price type, and copies them onto a
 * metadata contractor. The constructor sets the identity fields, and separate setters fill in the
 * code, addresses, contact person and price type. New then copies all of it onto an object from a
 * caller-supplied factory. SetAddress and SetContactPerson must run before New, because New reads
 * members of both addresses and of the contact person.
 */
using Lorvomex.Detal.Server.Domain.Contractors.Business.Values;
using Lorvomex.Detal.Server.Shared.Utilty;
using Lorvomex.Detal.Server.Shared.WellKnown;
using System;

namespace Lorvomex.Detal.Server.Domain.Contractors.Business;

public class Contractor
{
    public LorvomexEnums.ContractorKindType ContractorKindType { get; private set; }
    public string FirstName { get; private set; }
    public string Surname { get; private set; }
    public string Code { get; private set; }
    public string Name { get; private set; }
    public string Nip { get; private set; }
    public string Regon { get; private set; }
    public string Pesel { get; private set; }

    public Address MainAddress { get; private set; }
    public Address CorespondenceAddress { get; private set; }
    public ContactPerson ContactPerson { get; private set; }
    public LorvomexEnums.SalePriceType SalePriceType { get; private set; }

    /// <summary>
    /// Only the identity fields are set here. Code, both addresses, ContactPerson and SalePriceType
    /// keep their defaults until their setters run.
    /// </summary>
    public Contractor(
        LorvomexEnums.ContractorKindType contractorKindType,
        string firstName,
        string surname,
        string name,
        string regon,
        string pesel,
        string nip)
    {
        ContractorKindType = contractorKindType;
        FirstName = firstName;
        Surname = surname;
        Name = name;
        Regon = regon;
        Pesel = pesel;
        Nip = nip;
    }

    public void SetCode(string code)
    {
        Code = code;
    }

    public void SetAddress(
        string name,
        string code,
        string street,
        string houseNo,
        string apartmentNo,
        string place,
        string postalCode,
        string post,
        string province,
        string country)
    {
        // One set of arguments fills both addresses.
        MainAddress = new Address(name,
                                  code,
                                  street,
                                  houseNo,
                                  apartmentNo,
                                  place,
                                  postalCode,
                                  post,
                                  province,
                                  country);

        // A second Address is built from the same values, so the correspondence address starts
        // equal to the main one but is a separate instance.
        CorespondenceAddress = new Address(name,
                                           code,
                                           street,
                                           houseNo,
                                           apartmentNo,
                                           place,
                                           postalCode,
                                           post,
                                           province,
                                           country);
    }

    public void SetContactPerson(string email, string phone)
    {
        ContactPerson = new ContactPerson(email, phone);
    }

    /// <summary>
    /// A null argument falls back to CenaEwidencyjnaNetto. If this method is never called,
    /// SalePriceType keeps the enum's default value.
    /// </summary>
    public void SetSalePirceType(LorvomexEnums.SalePriceType? type)
    {
        SalePriceType = type ?? LorvomexEnums.SalePriceType.CenaEwidencyjnaNetto;
    }

    /// <summary>
    /// Invokes the factory once and overwrites the scalar fields and the nested address and contact
    /// fields on the result. The object it returns must already have non-null MainAddress,
    /// CorespondenceAddress and ContactPerson.
    /// </summary>
    public Metadata.Contractor New(Func<Metadata.Contractor> createContractor)
    {
        var newContractor = createContractor.Invoke();

        newContractor.Code = Code;
        newContractor.Name = Name;
        newContractor.Regon = Regon;
        newContractor.Pesel = Pesel;
        // A non-null Pesel takes precedence over Nip: Pesel "123" gives Nip "P:123", and only a
        // null Pesel passes Nip through unchanged.
        newContractor.Nip = Pesel is not null ? $"P:{Pesel}" : Nip;
        // Subject holds the text that GetDescription returns for the contractor kind, not the enum
        // value itself.
        newContractor.Subject = ContractorKindType.GetDescription();
        newContractor.Firstname = FirstName;
        newContractor.Surname = Surname;
        newContractor.PriceType = SalePriceType;

        newContractor.MainAddress.Street = MainAddress.Street;
        newContractor.MainAddress.HouseNo = MainAddress.HouseNo;
        newContractor.MainAddress.ApartmentNo = MainAddress.ApartmentNo;
        newContractor.MainAddress.City = MainAddress.City;
        newContractor.MainAddress.PostCode = MainAddress.PostCode;
        newContractor.MainAddress.PostOffice = MainAddress.PostOffice;
        newContractor.MainAddress.Province = MainAddress.Province;
        // Country is upper-cased, which requires it to be non-null.
        newContractor.MainAddress.Country = MainAddress.Country.ToUpper();
        newContractor.CorespondenceAddress.Street = CorespondenceAddress.Street;
        newContractor.CorespondenceAddress.HouseNo = CorespondenceAddress.HouseNo;
        newContractor.CorespondenceAddress.ApartmentNo = CorespondenceAddress.ApartmentNo;
        newContractor.CorespondenceAddress.City = CorespondenceAddress.City;
        newContractor.CorespondenceAddress.PostCode = CorespondenceAddress.PostCode;
        newContractor.CorespondenceAddress.PostOffice = CorespondenceAddress.PostOffice;
        newContractor.CorespondenceAddress.Province = CorespondenceAddress.Province;
        newContractor.CorespondenceAddress.Country = CorespondenceAddress.Country.ToUpper();

        newContractor.ContactPerson.Email = ContactPerson.Email;
        // Phone is stored in the Telephone1 field.
        newContractor.ContactPerson.Telephone1 = ContactPerson.Phone;

        return newContractor;
    }
}
