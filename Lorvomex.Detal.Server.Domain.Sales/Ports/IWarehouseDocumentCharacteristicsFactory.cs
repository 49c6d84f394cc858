/*
 * Declares asynchronous factories for warehouse document characteristics, one for gift cards and
 * one for standalone warehouse documents.
 */
using Lorvomex.Detal.Server.Domain.Warehouse.Business.Values;

namespace Lorvomex.Detal.Server.Domain.Sales.Ports;

public interface IWarehouseDocumentCharacteristicsFactory
{
    Task<WarehouseDocumentCharacteristics> CreateForGiftCard();

    Task<WarehouseDocumentCharacteristics> CreateForStandaloneWarehouseDocument();
}
