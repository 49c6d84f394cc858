/*
 * Payment models a standalone payment. The constructor fixes the user, issue date and type, and
 * gives the payment a fresh Guid. AddCharacteristics then fills document type, series and registry
 * from the settings for that type. Withdraw or Deposit sets the signed amount and the operation
 * kind.
 */
using Lorvomex.Detal.Server.Domain.Payments.Business.Values;
using static Lorvomex.Detal.Server.Shared.WellKnown.AppEnums;
using System;

namespace Lorvomex.Detal.Server.Domain.Payments.Business;

public class Payment
{
    public int UserId { get; private set; }
    public Guid Guid { get; }
        
    public int DocumentType { get; private set; }

    public int DocumentSerie { get; private set; }

    public int PaymentRegistry { get; private set; }

    public DateTime IssueDate { get; private set; }
        
    public PaymentType PaymentType { get; private set; }
        
    public PaymentOperationType OperationType { get; private set; }

    public DateTime MaturityDate { get; private set; }

    public string Description { get; private set; }

    public decimal Value { get; private set; }

    public Payment(int userId, DateTime issueDate, PaymentType paymentType)
    {
        Guid = Guid.NewGuid();
        UserId = userId;
        IssueDate = issueDate;
        PaymentType = paymentType;

        // Maturity starts equal to the issue date, and no member of this class changes it
        // afterwards.
        MaturityDate = issueDate;
    }
        
    /// <summary>
    /// Each switch picks the Card, Cash or Voucher setting, and any other type, including GiftCard,
    /// throws ArgumentOutOfRangeException. A null setting for the chosen type throws
    /// InvalidOperationException on .Value. Because the three assignments run in order, earlier
    /// fields may already be set when a later one fails.
    /// </summary>
    public void AddCharacteristics(PaymentCharacteristics characteristics)
    {
        DocumentType = PaymentType switch
        {
            PaymentType.Card => characteristics.CardDocumentType.Value,
            PaymentType.Cash => characteristics.CashDocumentType.Value,
            PaymentType.Voucher => characteristics.VoucherDocumentType.Value,
            _ => throw new ArgumentOutOfRangeException(nameof(PaymentType))
        };

        DocumentSerie = PaymentType switch
        {
            PaymentType.Card => characteristics.CardDocumentSerie.Value,
            PaymentType.Cash => characteristics.CashDocumentSerie.Value,
            PaymentType.Voucher => characteristics.VoucherDocumentSerie.Value,
            _ => throw new ArgumentOutOfRangeException(nameof(PaymentType))
        };

        PaymentRegistry = PaymentType switch
        {
            PaymentType.Card => characteristics.CardRegistry.Value,
            PaymentType.Cash => characteristics.CashRegistry.Value,
            PaymentType.Voucher => characteristics.VoucherRegistry.Value,
            _ => throw new ArgumentOutOfRangeException(nameof(PaymentType))
        };
    }

    public void AddDescription(string description)
    {
        // Null becomes an empty string, so Description is non-null after this call.
        Description = description ?? string.Empty;
    }

    public void Withdraw(decimal value)
    {
        // The sign is applied here, so callers pass a positive amount: Withdraw(50m) stores -50.
        Value = value * -1;
        OperationType = PaymentOperationType.Withdraw;
    }

    public void Deposit(decimal value)
    {
        // Multiplying by 1 keeps the amount as given: Deposit(50m) stores 50.
        Value = value * 1;
        OperationType = PaymentOperationType.Deposit;
    }
}
