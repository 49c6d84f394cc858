using Lorvomex.Detal.Server.Domain.Contractors.Metadata;
using Lorvomex.Detal.Server.Shared.Utilty;
using WKB = Lorvomex.Detal.Server.Shared.WellKnown;
using System.Xml.Linq;
using Lorvomex.Detal.Server.Domain.Contractors.Business;

namespace Lorvomex.Detal.Server.Domain.Contractors.Factories;

public class ContractorFactory : IContractorFactory
{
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

    public XDocument Create(Business.Contractor contractor)
    {
        return XDocument.Parse(contractor.New(Build).Serialize());
    }

    public XDocument Update(XDocument xContractor, Business.Contractor contractor)
    {
        var xc = xContractor.Element("Contractor");
        xc.SetElementValue("Subject", contractor.ContractorKindType.GetDescription());
        xc.SetElementValue("FirstName", contractor.FirstName);
        xc.SetElementValue("SurName", contractor.Surname);
        xc.SetElementValue("Name", contractor.Name);
        xc.SetElementValue("Nip", contractor.Nip);
        xc.SetElementValue("Pesel", contractor.Pesel);
        xc.SetElementValue("Regon", contractor.Regon);

        var xMainAddress = xc.Element("MainAddress");
        xMainAddress.SetElementValue("Street", contractor.MainAddress.Street);
        xMainAddress.SetElementValue("HouseNo", contractor.MainAddress.HouseNo);
        xMainAddress.SetElementValue("ApartmentNo", contractor.MainAddress.ApartmentNo);
        xMainAddress.SetElementValue("Place", contractor.MainAddress.City);
        xMainAddress.SetElementValue("PostalCode", contractor.MainAddress.PostCode);
        xMainAddress.SetElementValue("Post", contractor.MainAddress.PostOffice);
        xMainAddress.SetElementValue("Province", contractor.MainAddress.Province);
        xMainAddress.SetElementValue("Country", contractor.MainAddress.Country.ToUpper());

        var xcp = xc.Element("ContactPerson");
        xcp.SetElementValue("Email", contractor.ContactPerson.Email);
        xcp.SetElementValue("Telephone1", contractor.ContactPerson.Phone);

        return xContractor;
    }
}
