/*
 * Persisted entity shapes. DefaultEntity holds the Id and audit fields, and
 * DefaultEntityWithCompany adds an optional company link. Company and SaleDocument build on them.
 * SaleDocument carries its positions and payments as nested lists, and ReceiptSendState tracks its
 * sending state.
 */
using System;
using System.Collections.Generic;

namespace Lorvomex.Detal.Common.DAL.DTO;

public class Company: DefaultEntity
{
    public string APIAddress { get; set; }
    public string Name { get; set; }
    public string DefaultLogin { get; set; }
    public int WorkstationId { get; set; }
}

public class DefaultEntityWithCompany: DefaultEntity
{
    /// <summary>
    /// Nullable, so a record may have no company. LiteDbContext indexes this field for the Setting
    /// collection.
    /// </summary>
    public int? CompanyId { get; set; }
}

/// <summary>
/// LiteDB maps a property named Id to the document key. An int Id left at 0 is auto-numbered on
/// insert.
/// </summary>
public class DefaultEntity
{
    public int Id { get; set; }
    public int? CreatedBy { get; set; }
    public DateTime? CreatedAt { get; set; }
    public int? ModifiedBy { get; set; }
    public DateTime? ModifiedAt { get; set; }
}

public class SaleDocument : DefaultEntityWithCompany
{
    public DateTime IssueDateUtc { get; set; }

    public string BuyerNIP { get; set; }
    public string BuyerPESEL { get; set; }
    public int? BuyerId { get; set; }

    public string DocumentNumber { get; set; }
    public int? FiscalNumber { get; set; }
    public string FiscalPrinterNumber { get; set; }

    public decimal ValueNet { get; set; }
    public decimal ValueGross { get; set; }
    public decimal ValueVat { get; set; }

    /// <summary>
    /// A newly constructed document starts as Queued, because that member has the enum's default
    /// value 0.
    /// </summary>
    public ReceiptSendState State { get; set; }
    public DateTime? LastProcessingDate { get; set; }
    public Guid? Guid { get; set; }
    /// <summary>
    /// Both lists are stored inside the parent document rather than in separate collections. They
    /// stay null unless assigned.
    /// </summary>
    public List<SaleDocumentPosition> Positions { get; set; }
    public List<SaleDocumentPayment> Payments { get; set; }

    public class SaleDocumentPosition
    {
        public Guid? Guid { get; set; }
        public int No { get; set; }
        public int ProductId { get; set; }
        public int VatRateId { get; set; }

        public decimal UserQuantity { get; set; }
        public string UserUnit { get; set; }
        public decimal PriceGross { get; set; }

        public decimal ValueNet { get; set; }
        public decimal ValueGross { get; set; }
        public decimal ValueVat { get; set; }        
    }

    public class SaleDocumentPayment
    {
        public PaymentType PaymentType { get; set; }
        public decimal PaymentValue { get; set; }
        public int? AdditionalPaymentMethodId { get; set; }
    }
}

/// <summary>
/// Values are explicit, so reordering the members does not change their numeric meaning.
/// </summary>
public enum ReceiptSendState
{
    Queued = 0,
    Sent = 1,
    Error = 2,   
}
