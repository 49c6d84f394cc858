/*
 * Tests payment value objects and the XML factory for contractors. A shared PaymentCharacteristics
 * gives every field a distinct number from 1 to 16, so an asserted triple shows exactly which
 * document type, serie and registry a payment picked. The payment tests cover the sign of
 * withdrawals and deposits and the two error paths of AddCharacteristics. The contractor tests
 * build one natural-person business contractor and check both Create, which produces a new XML
 * document, and Update, which writes into an existing one.
 */
using System.Xml.Linq;
using Lorvomex.Detal.Server.Domain.Contractors.Factories;
using Lorvomex.Detal.Server.Domain.Payments.Business;
using Lorvomex.Detal.Server.Domain.Payments.Business.Values;
using Xunit;
using static Lorvomex.Detal.Server.Shared.WellKnown.AppEnums;
using static Lorvomex.Detal.Server.Shared.WellKnown.LorvomexEnums;
using BusinessContractor = Lorvomex.Detal.Server.Domain.Contractors.Business.Contractor;

namespace Lorvomex.Detal.Server.Domain.Tests;

public class PaymentsContractorsTests
{
    private static readonly PaymentCharacteristics Chars = new()
    {
        CashDocumentType = 1, CashDocumentSerie = 2, CashRegistry = 3, CardDocumentType = 4, CardDocumentSerie = 5, CardRegistry = 6,
        VoucherDocumentType = 7, VoucherDocumentSerie = 8, VoucherRegistry = 9, GiftCardDocumentType = 10, GiftCardDocumentSerie = 11, GiftCardRegistry = 12,
        CashDocumentTypeWithdrawal = 13, CashDocumentSerieWithdrawal = 14, CardDocumentTypeWithdrawal = 15, CardDocumentSerieWithdrawal = 16
    };

    [Theory]
    [InlineData(PaymentType.Cash, false, 1, 2, 3)]
    [InlineData(PaymentType.Card, false, 4, 5, 6)]
    [InlineData(PaymentType.AdditionalPayment, false, 7, 8, 9)]
    [InlineData(PaymentType.GiftCard, false, 10, 11, 12)]
    [InlineData(PaymentType.Card, true, 15, 16, 6)]   // korekta: dokumenty wypłaty
    [InlineData(PaymentType.Cash, true, 13, 14, 3)]
    public void SaleDocumentPayment_CharacteristicsByPaymentType(PaymentType type, bool correction, int documentType, int serie, int registry)
    {
        var payment = new SaleDocumentPayment(1, type, 10m, 5, "opis");
        // Both paths fill the same three properties, so one assert covers sale and correction
        // cases.
        if (correction) payment.AddCorrectionCharacteristics(Chars); else payment.AddCharacteristics(Chars);
        Assert.Equal((documentType, serie, registry), (payment.DocumentType, payment.DocumentSerie, payment.PaymentRegistry));
    }

    [Fact]
    public void Payment_WithdrawIsNegativeDepositPositive()
    {
        var payment = new Payment(1, DateTime.Today, PaymentType.Cash);
        // Withdraw stores the amount negated, so 50 becomes -50 with type Withdrawal; the later
        // Deposit replaces both, giving +20 and Deposit.
        payment.Withdraw(50m);
        Assert.Equal((-50m, PaymentOperationType.Withdrawal), (payment.Value, payment.OperationType));
        payment.Deposit(20m);
        Assert.Equal((20m, PaymentOperationType.Deposit), (payment.Value, payment.OperationType));
    }

    /// <summary>
    /// SaleDocumentPayment maps GiftCard to fields 10–12, but Payment.AddCharacteristics rejects
    /// that type with ArgumentOutOfRangeException.
    /// </summary>
    [Fact]
    public void Payment_GiftCardHasNoCashDeskDocument_Throws()
        => Assert.Throws<ArgumentOutOfRangeException>(() => new Payment(1, DateTime.Today, PaymentType.GiftCard).AddCharacteristics(Chars));

    /// <summary>
    /// A default PaymentCharacteristics leaves the card fields unset, and AddCharacteristics
    /// reports this with InvalidOperationException.
    /// </summary>
    [Fact]
    public void Payment_MissingCharacteristic_Throws()
        => Assert.Throws<InvalidOperationException>(() => new Payment(1, DateTime.Today, PaymentType.Card).AddCharacteristics(new PaymentCharacteristics()));

    /// <summary>
    /// Builds a fully populated natural person; the country is given in lower case and the sale
    /// price type as null so the XML tests can see how both are normalised.
    /// </summary>
    private static BusinessContractor Contractor(string pesel, string nip)
    {
        var c = new BusinessContractor(ContractorKindType.NaturalPerson, "Jan", "Kowalski", "Jan Kowalski", null, pesel, nip);
        c.SetAddress("adres", "K", "Prosta", "1", "2", "Warszawa", "00-001", "Warszawa", "maz", "pl");
        c.SetContactPerson("jan@example.com", "123");
        c.SetSalePirceType(null);
        return c;
    }

    /// <summary>
    /// With a PESEL, the Nip element holds "P:" plus the PESEL even when a NIP is present; without
    /// one, the NIP is written as given.
    /// </summary>
    [Theory]
    [InlineData("90010112345", "5260250274", "P:90010112345")]
    [InlineData(null, "5260250274", "5260250274")]
    public void CreateContractorXml_PeselWinsOverNip(string pesel, string nip, string expectedNip)
    {
        var c = new ContractorFactory().Create(Contractor(pesel, nip)).Root!;

        Assert.Equal(("Contractor", expectedNip, "Osoba fizyczna"), (c.Name.LocalName, c.Element("Nip")!.Value, c.Element("Subject")!.Value));
        // Create names the main address "adres domyślny" and writes the lower-case "pl"
        // upper-cased into both address nodes.
        Assert.Equal(("adres domyślny", "PL", "PL"), (c.Element("MainAddress")!.Element("Name")!.Value,
            c.Element("MainAddress")!.Element("Country")!.Value, c.Element("CorespondenceAddress")!.Element("Country")!.Value));
        // A null sale price type is written as the integer value of CenaEwidencyjnaNetto.
        Assert.Equal(((int)SalePriceType.CenaEwidencyjnaNetto).ToString(), c.Element("PriceTypeId")!.Value);
    }

    [Fact]
    public void UpdateContractorXml_WritesBusinessValues()
    {
        // Update fills child elements of the MainAddress and ContactPerson nodes, so the skeleton
        // must already contain them.
        var xml = XDocument.Parse("<Contractor><MainAddress/><ContactPerson/></Contractor>");
        new ContractorFactory().Update(xml, Contractor(null, "5260250274"));

        var c = xml.Root!;
        Assert.Equal(("Osoba fizyczna", "5260250274", "Warszawa", "PL", "123"),
            (c.Element("Subject")!.Value, c.Element("Nip")!.Value, c.Element("MainAddress")!.Element("Place")!.Value,
             c.Element("MainAddress")!.Element("Country")!.Value, c.Element("ContactPerson")!.Element("Telephone1")!.Value));
    }

    /// <summary>
    /// Without a MainAddress node, Update fails with NullReferenceException rather than creating
    /// the element.
    /// </summary>
    [Fact]
    public void UpdateContractorXml_WithoutAddressNode_Throws()
        => Assert.Throws<NullReferenceException>(() => new ContractorFactory().Update(XDocument.Parse("<Contractor/>"), Contractor(null, "1")));
}
