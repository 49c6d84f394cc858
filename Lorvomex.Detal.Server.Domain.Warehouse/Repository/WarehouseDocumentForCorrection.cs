using Lorvomex.Detal.Server.Shared.WellKnown;
using System;
using System.Collections.Generic;

namespace Lorvomex.Detal.Server.Domain.Warehouse.Repository
{
    /// <summary>
    /// Snapshot of a warehouse document and its positions, used as input for a correction. Because
    /// it is a record with init-only properties, a changed copy is made with a `with` expression.
    /// Two instances compare equal only when every property matches, and `Positions` is compared by
    /// list reference, not item by item. `Positions` starts as an empty array and `WarehouseCode`
    /// as an empty string, so both are non-null unless a caller assigns null. `DocumentNumber`,
    /// `RecipientPerson`, `AccountingPattern` and `DocumentNumerationShortcut` have no initializer
    /// and stay null unless set. The nullable contractor and sale document IDs stay null when not
    /// given. `Date` and `MaturityDate` default to `DateTime.MinValue`.
    /// </summary>
    public record class WarehouseDocumentForCorrectionDto
    {
        /// <summary>
        /// ID dokumentu magazynowego
        /// </summary>
        public int Id { get; init; }

        /// <summary>
        /// ID typu dokumentu magazynowego
        /// </summary>
        public int DocumentTypeId { get; init; }

        /// <summary>
        /// ID magazynu
        /// </summary>
        public int WarehouseId { get; init; }

        /// <summary>
        /// ID transakcji
        /// </summary>
        public int TransactionId { get; init; }

        /// <summary>
        /// Oznaczenie magazynu
        /// </summary>
        public string WarehouseCode { get; init; } = string.Empty;

        /// <summary>
        /// Czy bufor magazynowy?
        /// </summary>
        public bool IsBuffer { get; init; }

        /// <summary>
        /// Pole "Charakter dokumentu"
        /// </summary>
        public LorvomexEnums.DocumentCharacter Character { get; init; }

        /// <summary>
        /// Czy dokument był kiedykolwiek korygowany?
        /// </summary>
        public bool HasCorrection { get; init; }

        /// <summary>
        /// Pole "Znacznik"
        /// </summary>
        public short Marker { get; init; }

        /// <summary>
        /// ID rodzaju
        /// </summary>
        public int KindId { get; init; }

        /// <summary>
        /// ID zasobu
        /// </summary>
        public int CatalogId { get; init; }

        /// <summary>
        /// Pole "Wartość"
        /// </summary>
        public decimal Value { get; init; }

        /// <summary>
        /// ID inwentaryzacji
        /// </summary>
        public int InventoryId { get; init; }

        /// <summary>
        /// Numer dokumentu
        /// </summary>
        public string DocumentNumber { get; init; }

        /// <summary>
        /// Pole "Dla (osoby)"
        /// </summary>
        public string RecipientPerson { get; init; }

        /// <summary>
        /// Pole "Wzór rozrachunków"
        /// </summary>
        public string AccountingPattern { get; init; }

        /// <summary>
        /// Skrót numeracji docelowej po korekcie
        /// </summary>
        public string DocumentNumerationShortcut { get; init; }

        /// <summary>
        /// ID odbiorcy
        /// </summary>
        public int? ContractorId { get; init; }

        /// <summary>
        /// ID adresu odbiorcy
        /// </summary>
        public int? ContractorAddressId { get; init; }

        /// <summary>
        /// ID działu
        /// </summary>
        public int? ContractorDepartmentId { get; init; }

        /// <summary>
        /// Wystawiono
        /// </summary>
        public DateTime Date { get; init; }

        /// <summary>
        /// Termin płatności
        /// </summary>
        public DateTime MaturityDate { get; init; }

        /// <summary>
        /// ID dokumentu finansowego źródłowego
        /// </summary>
        public int? SaleDocumentId { get; init; }

        /// <summary>
        /// ID transakcji dokumentu finansowego źródłowego
        /// </summary>
        public int? SaleDocumentTransactionId { get; init; }

        /// <summary>
        /// ID wydziału dokumentu finansowego źródłowego
        /// </summary>
        public int? SaleDocumentDepartment { get; init; }

        /// <summary>
        /// Najnowsza klasyfikacja dokumentu finansowego źródłowego
        /// </summary>
        public string? SaleDocumentCode { get; init; }

        /// <summary>
        /// Czy ma dokument źródłowy?
        /// </summary>
        public bool HasSaleDocument { get; init; }

        /// <summary>
        /// Czy to paragon?
        /// </summary>
        public bool SaleDocumentIsReceipt { get; init; }

        /// <summary>
        /// Lista pozycji korygowanego dokumentu
        /// </summary>
        public IReadOnlyList<WarehouseDocumentPositionForCorrectionDto> Positions { get; init; } = Array.Empty<WarehouseDocumentPositionForCorrectionDto>();
    }
}
