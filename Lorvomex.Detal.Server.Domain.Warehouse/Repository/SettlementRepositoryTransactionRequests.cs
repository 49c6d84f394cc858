using System;
using Lorvomex.Detal.DataAccess;

namespace Lorvomex.Detal.Server.Domain.Warehouse.Repository;

/// <summary>
/// Parametry aktualizacji transakcji magazynowej używane przy rekalkulacji
/// rozliczeń.
/// </summary>
public record UpdateWarehouseTransactionRequest(
    int TransactionId,
    int DocumentId,
    string DocumentNumber,
    int? ContractorId,
    int DepartmentId,
    DateTime DocumentDate,
    DateTime? SettlementDate,
    DateTime MaturityDate,
    int UnresolvedOperationsCount,
    decimal TransactionValue,
    decimal SettledValue,
    TransactionSettlementStatus SettlementStatus);

/// <summary>
/// Parametry aktualizacji transakcji sprzedażowej używane przy rekalkulacji
/// rozliczeń.
/// </summary>
public record UpdateSaleDocumentTransactionRequest(
    int TransactionId,
    int SaleDocumentId,
    string SaleDocumentCode,
    int? ContractorId,
    int SaleDepartmentId,
    DateTime DocumentDate,
    DateTime MaturityDate,
    int SettlementOperationsCount,
    decimal TransactionValue,
    bool IsFullyReturned,
    TransactionSettlementStatus SettlementStatus);

/// <summary>
/// Parametry aktualizacji operacji magazynowej używane przy rekalkulacji
/// rozliczeń.
/// </summary>
public record UpdateOperationRequest(
    int OperationId,
    short Flag,
    short Subtype,
    int OwnerBase,
    int OwnerId,
    string Code,
    int ProductId,
    int TransactionId,
    short IsSettled,
    DateTime? SettlementDate,
    decimal Quantity,
    decimal SettledQuantity,
    decimal Value,
    decimal SettledValue);
