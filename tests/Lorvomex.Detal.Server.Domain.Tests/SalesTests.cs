/*
 * Tests how receipts and receipt corrections are published as metadata sale documents, plus fiscal
 * invoice and document number helpers. Characteristics is an ISaleCharacteristicsFactory stub that
 * returns one fixed SaleCharacteristics for every document kind, or throws when given null.
 * Factory wires that stub to a real MetadataSalePositionFactory. Pos and Corr build positions
 * priced at net 8.13 and gross 10 per unit, and Receipt builds a two-position receipt. Each test
 * then asserts on the published header, buyer, positions or related documents.
 */
using System.Xml.Linq;
using Lorvomex.Detal.Server.Domain.Sales.Business;
using Lorvomex.Detal.Server.Domain.Sales.Business.Values;
using Lorvomex.Detal.Server.Domain.Sales.Exceptions;
using Lorvomex.Detal.Server.Domain.Sales.Factories;
using Lorvomex.Detal.Server.Domain.Sales.Ports;
using Lorvomex.Detal.Server.Shared.CacheEntities;
using Xunit;
using static Lorvomex.Detal.Server.Shared.WellKnown.LorvomexEnums;

namespace Lorvomex.Detal.Server.Domain.Tests;

public class SalesTests
{
    /// <summary>
    /// Get throws directly instead of returning a faulted task, so a null characteristic surfaces
    /// from the Create call itself.
    /// </summary>
    private class Characteristics(SaleCharacteristics value) : ISaleCharacteristicsFactory
    {
        private Task<SaleCharacteristics> Get() => value is null ? throw new DocumentTypeNotFoundException() : Task.FromResult(value);
        public Task<SaleCharacteristics> CreateForInvoice() => Get();
        public Task<SaleCharacteristics> CreateForInvoiceCorrection() => Get();
        public Task<SaleCharacteristics> CreateForReceipt() => Get();
        public Task<SaleCharacteristics> CreateForReceiptCorrection() => Get();
    }

    private static readonly SaleCharacteristics Chars = new(
        new DocumentType { Code = "PA", Name = "Paragon", VatRegistry = 7, JPKDocumentKind = 1 },
        new DocumentSerie { Code = "S1", IsDepartment = true }, 3, 4, 5, 6, 7, 8, SalePriceType.PriceB, DocumentCharacter.PAR);

    private static MetadataSaleDocumentFactory Factory(SaleCharacteristics c = null) => new(new Characteristics(c ?? Chars), new MetadataSalePositionFactory());

    private static Position Pos(int no) => new(Guid.NewGuid(), no, 10 + no, "Towar", 2, 2, "szt", "szt", 1, 8.13m, 10m, 7m, 8.13m, 10m, 16.26m, 3.74m, 20m, "", "", "");

    /// <summary>
    /// qty is the quantity left after correction and sourceQty the quantity originally sold; the
    /// value arguments are those quantities times the unit net 8.13, VAT 1.87 and gross 10.
    /// </summary>
    private static CorrectedPosition Corr(decimal qty, decimal sourceQty) => new(Guid.NewGuid(), 55, 1, 11, "Towar", qty, qty, "szt", "szt", 1,
        -8.13m, -10m, 7m, 8.13m, 10m, qty * 8.13m, qty * 1.87m, qty * 10m, sourceQty, sourceQty, sourceQty * 8.13m, sourceQty * 1.87m, sourceQty * 10m, "", "", "");

    private static Receipt Receipt(string nip, string pesel, Subject buyer) =>
        new(Guid.NewGuid(), 1, 123, "ABC", new DateTime(2025, 3, 4, 15, 0, 0), buyer, nip, pesel, 16.26m, 3.74m, 20m,
            SalePriceType.PriceA, [Pos(1), Pos(2)], new SalePaymentSettings(30, 40));

    [Fact]
    public async Task PublishReceipt_FillsHeaderValuesPositionsAndSettings()
    {
        // The receipt carries a PESEL and no buyer, which is why the published buyer's Nip becomes
        // "P:" plus the PESEL.
        var doc = await Factory().Publish(new IssuedReceipt(Receipt(null, "90010112345", null), new DocumentNumber(77, "PA/1/2025", 1, 3)));

        Assert.Equal((77, "PA/1/2025", 123, "ABC"), (doc.Id, doc.DocumentNumber, doc.FiscalNumber, doc.FiscalPrinterNumber));
        Assert.Equal((16.26m, 3.74m, 20m), (doc.ValueNet, doc.ValueVat, doc.ValueGross));
        Assert.Equal(FiscalizationState.ReceiptSent, doc.FiscalizationState);
        // The receipt was issued at 15:00; only the date part is kept.
        Assert.Equal(new DateTime(2025, 3, 4), doc.IssueDate);
        Assert.Equal("P:90010112345", doc.Buyer.Nip);
        Assert.Equal((30, 40), (doc.PaymentRegistryId, doc.PaymentFormId));
        // DepartmentInSeries is filled because the serie in Chars has IsDepartment set; the next
        // test shows 0 when it does not.
        Assert.Equal(5, doc.DepartmentInSeries);
        Assert.Equal(2, doc.Positions.Count);
        Assert.All(doc.Positions, p => Assert.Equal((7, SalePriceType.PriceA), (p.VatRegistry, p.PriceType)));
    }

    [Fact]
    public async Task PublishReceipt_BuyerOverridesNipAndSerieWithoutDepartmentLeavesItEmpty()
    {
        // The with-expression copies Chars and replaces only the serie, leaving every other
        // characteristic as in the first test.
        var chars = Chars with { DocumentSerie = new DocumentSerie { Code = "S1", IsDepartment = false } };
        var buyer = new Subject(9, "K1", "Firma", "5260250274", "00-001", "Warszawa", "Prosta", "1", null, "PL");
        var doc = await Factory(chars).Publish(new IssuedReceipt(Receipt("1111111111", null, buyer), new DocumentNumber(1, "PA", 1, 1)));

        // A buyer Subject takes precedence over the receipt's own NIP, so the recipient Nip,
        // RecipientId and address all come from it.
        Assert.Equal(("5260250274", 9, "Warszawa"), (doc.Recipient.Nip, doc.RecipientId!.Value, doc.Buyer.Address.Place));
        Assert.Equal(0, doc.DepartmentInSeries);
    }

    [Fact]
    public async Task PublishReceiptCorrection_NegatesValuesAndAddsCorrectedAndCorrectionPositions()
    {
        var correction = new ReceiptCorrection(Guid.NewGuid(), 1, 500, "PA/5", "zwrot", 9, "ABC", DateTime.Today, null, null, null,
            8.13m, 1.87m, 10m, SalePriceType.PriceA, DocumentCharacter.PRK, [Corr(1, 2)], DateTime.Today);
        var doc = await Factory().Publish(new IssuedReceiptCorrection(correction, new DocumentNumber(2, "PK/1", 1, 1)));

        // Header values are negated from the correction's 8.13 net and 10 gross, and the document
        // is marked as a correction that is left uncollected.
        Assert.Equal((-8.13m, -10m, true), (doc.ValueNet, doc.ValueGross, doc.IsCorrection));
        Assert.Equal(CashSettledStatus.Uncollected, doc.CashSettled);
        // The single Corr(1, 2) yields a pair of positions: node 1 with Compensation 1 and node 2
        // with 0.
        Assert.Equal([1, 2], doc.Positions.Select(p => p.NodeId));
        Assert.Equal([1, 0], doc.Positions.Select(p => p.Compensation));
        // The source receipt id 500 given to the correction becomes the only related document.
        Assert.Equal(500, Assert.Single(doc.RelatedDocuments).Id);
    }

    [Fact]
    public async Task MissingDocumentType_Propagates()
        => await Assert.ThrowsAsync<DocumentTypeNotFoundException>(() => new MetadataSaleDocumentFactory(new Characteristics(null), new MetadataSalePositionFactory()).New(Receipt(null, null, null)));

    [Theory]
    [InlineData(false, 2, 20)]   // pozycja skorygowana: wartości źródłowe
    [InlineData(true, 1, 10)]    // pozycja korekty: źródło minus pozostawione
    public void PublishCorrectionPosition_QuantitiesAndFlags(bool after, decimal qty, decimal gross)
    {
        // Corr(1, 2) means 2 sold and 1 left. The corrected position (after false) keeps the
        // source 2, a gross of 2 × 10 = 20 and the source Guid. The correction position (after
        // true) gets 2 − 1 = 1, gross 10, and a different Guid.
        var p = Corr(1, 2);
        var x = new MetadataSalePositionFactory().PublishCorrection(p, 7, SalePriceType.PriceA, 500, "PA/5", 55, after);

        Assert.Equal((qty, gross, after, !after), (x.UserQuantity, x.ValueGross, x.IsCorrectionPosition, x.IsCorrectedPosition));
        Assert.Equal((8.13m, 10m), (x.PriceNet, x.PriceGross));
        Assert.Equal(!after, x.Guid == p.Guid);
    }

    /// <summary>
    /// Corr(3, 2) leaves 3 of 2 sold, so 2 − 3 = −1 and the correction quantity is clamped to 0.
    /// </summary>
    [Fact]
    public void PublishCorrectionPosition_ReturnMoreThanSold_ClampsAtZero()
        => Assert.Equal(0, new MetadataSalePositionFactory().PublishCorrection(Corr(3, 2), 7, SalePriceType.PriceA, 1, "x", 1, true).UserQuantity);

    [Fact]
    public void FiscalInvoice_SecondFiscalization_Throws()
    {
        // Fiscalize records the number and printer once; a second call throws, even with the same
        // printer.
        var invoice = new FiscalInvoice(Guid.NewGuid(), 1, 0, "");
        invoice.Fiscalize(15, "ABC");

        Assert.Equal((15, "ABC"), (invoice.FiscalNumber, invoice.FiscalPrinterNumber));
        Assert.Throws<InvoiceAlreadyFiscalizedException>(() => invoice.Fiscalize(16, "ABC"));
    }

    /// <summary>
    /// CreateFromXml reads Id, DocumentNumber, SeriesNo and Period from the SaleDocument root into
    /// the four constructor arguments in that order.
    /// </summary>
    [Fact]
    public void DocumentNumber_FromErpXml()
        => Assert.Equal(new DocumentNumber(5, "FV/5", 12, 32025),
            DocumentNumber.CreateFromXml(XDocument.Parse("<SaleDocument><Id>5</Id><DocumentNumber>FV/5</DocumentNumber><SeriesNo>12</SeriesNo><Period>32025</Period></SaleDocument>")));
}
