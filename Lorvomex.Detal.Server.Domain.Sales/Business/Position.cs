/*
 * Describes one line of a sales document as immutable values.
 */
using System;

namespace Lorvomex.Detal.Server.Domain.Sales.Business
{
    /// <summary>
    /// Quantity and unit are each held twice, in user and record forms; record equality compares
    /// every field, Guid included.
    /// </summary>
    public record Position(Guid Guid, int No, int ProductId, string Description, decimal UserQuantity, decimal RecordQuantity, string UserUnit, string RecordUnit,
     int VatRateId, decimal PriceNet, decimal PriceGross, decimal BasePrice, decimal SalePriceNet, decimal SalePriceGross, decimal ValueNet, decimal ValueVat, decimal ValueGross, string JPK_V7, string CN, string PKWiU);
}
