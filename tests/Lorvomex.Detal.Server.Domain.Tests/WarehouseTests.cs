/*
 * Tests warehouse document publishing and reservation, numbering periods and correction request
 * building. Factory pairs the document factory with a real position factory. SetReservation gets a
 * stock dictionary keyed by product id and consumes it in place, so the tests can check what is
 * left. NumerationHelper is checked for each numeration kind on 3 March 2025.
 * CorrectionRequestFactory is fed a Source DTO, with or without a linked sale document, to cover
 * rounding, settlement status and negated compensation values.
 */
using Lorvomex.Detal.Server.Domain.Warehouse.Business;
using Lorvomex.Detal.Server.Domain.Warehouse.Business.Values;
using Lorvomex.Detal.Server.Domain.Warehouse.Factories;
using Lorvomex.Detal.Server.Domain.Warehouse.Metadata;
using Lorvomex.Detal.Server.Domain.Warehouse.Repository;
using Lorvomex.Detal.Server.Domain.Warehouse.Utility;
using Lorvomex.Detal.Server.Shared.CacheEntities;
using Xunit;
using static Lorvomex.Detal.Server.Shared.WellKnown.LorvomexEnums;

namespace Lorvomex.Detal.Server.Domain.Tests;

public class WarehouseTests
{
    private static readonly WarehouseDocumentCharacteristics Chars = new(
        new DocumentType { Code = "WZ", Name = "Wydanie", SettlementTerm = 14, VatRegistry = 2 }, new DocumentSerie { Code = "S" }, 1, 3, 4, 5, 6);

    private static MetadataWarehouseDocumentFactory Factory() => new(new MetadataWarehouseDocumentPositionFactory());

    [Fact]
    public void Publish_FillsNumberDeadlineContractorAndReservesAvailablePositions()
    {
        // The first position has its flag set and quantity 2, the second is unflagged, so only the
        // first gets a reservation.
        var origin = new OriginDocument(Chars, Guid.NewGuid(), 1, new DateTime(2025, 1, 10, 12, 0, 0),
            [new(Guid.NewGuid(), 1, 10, "A", 2, "szt", true), new(Guid.NewGuid(), 2, 11, "B", 1, "kg", false)],
            new WarehouseContractor(9, "Firma", "123", "00-001", "Warszawa", "Prosta", "1", "", "PL"));
        var doc = Factory().Publish(new FilledOriginDocument(origin, new DocumentNumber(5, "WZ/5", 1, 2)));

        // The deadline is the issue day plus the document type's SettlementTerm: 10 January plus
        // 14 days gives 24 January, with the noon time dropped.
        Assert.Equal((5, "WZ/5", 3, new DateTime(2025, 1, 24)), (doc.Id, doc.DocumentNumber, doc.WarehouseId, doc.Deadline));
        Assert.Equal((9, "Warszawa"), (doc.ContractorId!.Value, doc.Contractor.Address.Place));
        Assert.Equal(2m, Assert.Single(doc.Positions[0].Reservations).ReservedQuantity);
        Assert.Empty(doc.Positions[1].Reservations);
    }

    [Fact]
    public void SetReservation_SharesStockBetweenPositionsOfOneProduct()
    {
        // Two positions share product 10 with 3 each, and product 11 has no entry in the stock
        // dictionary.
        var doc = new XmlWarehouseDocument { WarehouseId = 3, ReservationType = DocumentReservationType.None, Positions = [Pos(1, 10, 3), Pos(2, 10, 3), Pos(3, 11, 1)] };
        var stock = new Dictionary<int, decimal> { [10] = 4 };

        Factory().SetReservation(doc, stock);

        // Stock 4 is consumed in position order: the first takes 3, the second the remaining 1,
        // and product 11 gets 0 with no reservation records.
        Assert.Equal([3m, 1m, 0m], doc.Positions.Select(p => p.ReservationQuantity));
        Assert.Empty(doc.Positions[2].Reservations);
        // The dictionary is decremented in place to 0, and having reserved positions marks the
        // document Reserved.
        Assert.Equal((0m, DocumentReservationType.Reserved), (stock[10], doc.ReservationType));
    }

    [Fact]
    public void SetReservation_NoStock_LeavesDocumentUnreserved()
    {
        // With zero stock nothing is reserved and the document keeps its None type.
        var doc = new XmlWarehouseDocument { ReservationType = DocumentReservationType.None, Positions = [Pos(1, 10, 3)] };
        Factory().SetReservation(doc, new Dictionary<int, decimal> { [10] = 0 });
        Assert.Equal(DocumentReservationType.None, doc.ReservationType);
    }

    private static XmlWarehouseDocumentPosition Pos(int no, int product, decimal qty) => new() { No = no, ProductId = product, UserQuantity = qty, Reservations = [] };

    /// <summary>
    /// For 3 March 2025, day 62 of the year: WithoutPeriod gives 0, Year gives 32025, Month gives
    /// 30000 + 25 × 12 + 3 = 30303, and Day with buffer gives 25 × 366 + 62 − 32768 = −23556.
    /// </summary>
    [Theory]
    [InlineData(DocumentSerieNumeration.WithoutPeriod, false, 0)]
    [InlineData(DocumentSerieNumeration.Year, false, 32025)]
    [InlineData(DocumentSerieNumeration.Month, false, 30000 + 25 * 12 + 3)]
    [InlineData(DocumentSerieNumeration.Day, true, 25 * 366 + 62 - 32768)]
    public void CurrentPeriod_ByNumeration(DocumentSerieNumeration numeration, bool buffer, int expected)
        => Assert.Equal(expected, NumerationHelper.GetCurrentPeriod(numeration, new DateTime(2025, 3, 3), buffer));

    /// <summary>
    /// A value outside the defined numerations is rejected with ArgumentOutOfRangeException.
    /// </summary>
    [Fact]
    public void CurrentPeriod_UnknownNumeration_Throws()
        => Assert.Throws<ArgumentOutOfRangeException>(() => NumerationHelper.GetCurrentPeriod((DocumentSerieNumeration)9, DateTime.Today, false));

    /// <summary>
    /// Sale document fields are set only when hasSale is true; both variants carry two positions
    /// and the AccountingPattern "DOC".
    /// </summary>
    private static WarehouseDocumentForCorrectionDto Source(bool hasSale) => new()
    {
        Id = 1, TransactionId = 2, InventoryId = 3, AccountingPattern = "DOC", HasSaleDocument = hasSale,
        SaleDocumentId = hasSale ? 4 : null, SaleDocumentTransactionId = hasSale ? 5 : null, SaleDocumentDepartment = hasSale ? 6 : null,
        Positions = [new WarehouseDocumentPositionForCorrectionDto(), new WarehouseDocumentPositionForCorrectionDto()]
    };

    [Theory]
    [InlineData(true, false, 10.555, 2, 10.555)]  // z dokumentem sprzedaży: wartość rozliczona bez zaokrąglenia
    [InlineData(false, false, 10.555, 2, 10.56)]
    [InlineData(false, true, 1, 0, 1)]
    public void WarehouseTransaction_SettledStatusAndRounding(bool hasSale, bool isSettled, decimal settledValue, int unresolved, decimal settledExpected)
    {
        // Transaction value 20.005 is expected as 20.01, so the midpoint rounds up rather than to
        // the even 20.00. The settled value 10.555 is rounded to 10.56 only when there is no sale
        // document.
        var r = new CorrectionRequestFactory().BuildWarehouseTransactionRequest(Source(hasSale), DateTime.Today, 20.005m, settledValue, isSettled);

        // Unsettled cases expect 2 unresolved operations and settled ones 0, and a settlement date
        // is present only when settled.
        Assert.Equal((unresolved, settledExpected, 20.01m), (r.UnresolvedOperationsCount, r.SettledValue, r.TransactionValue));
        Assert.Equal(isSettled ? TransactionSettlementStatus.FullySettled : TransactionSettlementStatus.New, r.SettlementStatus);
        Assert.Equal(isSettled, r.SettlementDate.HasValue);
    }

    [Fact]
    public void CompensationPosition_NegatesSourceAndFallsBackToDocumentPattern()
    {
        // Quantity 2 and value 5 come back as −2 and −5; the position has no pattern of its own,
        // so the document's "DOC" is used.
        var r = new CorrectionRequestFactory().BuildCompensationPositionRequest(9, Source(false), new WarehouseDocumentPositionForCorrectionDto { Id = 7 }, DateTime.Today, 1, 2, 5);
        Assert.Equal((-2m, -5m, "DOC", true), (r.Quantity, r.Value, r.AccountingPattern, r.IsCompensation));
    }

    /// <summary>
    /// Without a linked sale document the builder throws InvalidOperationException instead of
    /// building an update request.
    /// </summary>
    [Fact]
    public void SaleTransactionUpdate_WithoutSaleDocument_Throws()
        => Assert.Throws<InvalidOperationException>(() => new CorrectionRequestFactory().BuildSaleDocumentTransactionUpdateRequest(Source(false), 1, 10, false));
}
