/*
 * Builds and edits the XML form of a contractor record. Build makes a metadata Contractor with
 * defaults. Create passes Build as a method group to the business contractor's New, serializes the
 * result, and parses that text into an XDocument. Update takes an existing contractor document,
 * such as one returned by the repository, and writes selected business fields into it by element
 * name.
 */
using Lorvomex.Detal.Server.Domain.Contractors.Metadata;
using Lorvomex.Detal.Server.Shared.Utilty;
using WKB = Lorvomex.Detal.Server.Shared.WellKnown;
using System.Xml.Linq;
using Lorvomex.Detal.Server.Domain.Contractors.Business;

namespace Lorvomex.Detal.Server.Domain.Contractors.Factories;

public class ContractorFactory : IContractorFactory
{
    /// <summary>
    /// Each call returns a new object graph, so a caller can change it without touching other
    /// results. Both addresses get fixed labels and an empty FullAddress, the contact person has
    /// only null strings, the numeric ids are 0 and the price kind is sk1.
    /// </summary>
    public Lorvomex.Detal.Server.Domain.Contractors.Metadata.Contractor Build()
    {
        return new Lorvomex.Detal.Server.Domain.Contractors.Metadata.Contractor
        {
            VIES = false,
            VatPayerActive = false,
            MainAddress = new Address
            {
                Name = "adres domyślny",
                FullAddress = string.Empty,
            },
            CorespondenceAddress = new Address
            {
                Name = "adres korespondencyjny",
                FullAddress = string.Empty,
            },
            ContactPerson = new Person(),
            PaymentRegistry = 0, 
            PaymentForm = 0,
            PriceKind = WKB.LorvomexEnums.PriceKind.sk1,
            DiscountPercent = 0,
            LimitValue = 0,
            PriceNegotiation = false,
            Catalog = 0,
            Marker = 0,
            IdFk = 0,
            PositionFk = 0
        };
    }

    /// <summary>
    /// XDocument.Parse re-reads the serialized text, so the returned document is separate from the
    /// object graph; text that is not well-formed XML throws XmlException here.
    /// </summary>
    public XDocument Create(Business.Contractor contractor)
    {
        return XDocument.Parse(contractor.New(Build).Serialize());
    }

    /// <summary>
    /// Changes and returns the same XDocument instance. It expects a root named Contractor with
    /// MainAddress and ContactPerson children; if one is missing, Element returns null and the next
    /// SetElementValue throws. SetElementValue adds a missing child, replaces an existing value,
    /// and removes the child when the value is null, so a null business field deletes that element.
    /// </summary>
    public XDocument Update(XDocument xContractor, Business.Contractor contractor)
    {
        var xContractorElement = xContractor.Element("Contractor");
        xContractorElement.SetElementValue("Subject", contractor.ContractorKindType.GetDescription());
        xContractorElement.SetElementValue("FirstName", contractor.FirstName);
        xContractorElement.SetElementValue("SurName", contractor.Surname);
        xContractorElement.SetElementValue("Name", contractor.Name);
        xContractorElement.SetElementValue("Nip", contractor.Nip);
        xContractorElement.SetElementValue("Pesel", contractor.Pesel);
        xContractorElement.SetElementValue("Regon", contractor.Regon);

        var xMainAddress = xContractorElement.Element("MainAddress");
        xMainAddress.SetElementValue("Street", contractor.MainAddress.Street);
        xMainAddress.SetElementValue("HouseNo", contractor.MainAddress.HouseNo);
        xMainAddress.SetElementValue("ApartmentNo", contractor.MainAddress.ApartmentNo);
        // Element names follow the XML mapping, not the business property names: City goes to
        // Place, PostCode to PostalCode and PostOffice to Post, matching the XmlElement names on
        // Metadata.Address.
        xMainAddress.SetElementValue("Place", contractor.MainAddress.City);
        xMainAddress.SetElementValue("PostalCode", contractor.MainAddress.PostCode);
        xMainAddress.SetElementValue("Post", contractor.MainAddress.PostOffice);
        xMainAddress.SetElementValue("Province", contractor.MainAddress.Province);
        // ToUpper uses the current culture and throws when Country is null, whereas a null in the
        // other fields only removes the element.
        xMainAddress.SetElementValue("Country", contractor.MainAddress.Country.ToUpper());

        var xContactPerson = xContractorElement.Element("ContactPerson");
        xContactPerson.SetElementValue("Email", contractor.ContactPerson.Email);
        // Phone maps to Telephone1; every other contact element in the document keeps its existing
        // value.
        xContactPerson.SetElementValue("Telephone1", contractor.ContactPerson.Phone);

        return xContractor;
    }
}
