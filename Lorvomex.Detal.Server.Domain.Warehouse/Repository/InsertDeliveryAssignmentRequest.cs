using Lorvomex.Detal.Server.Shared;

namespace Lorvomex.Detal.Server.Domain.Warehouse.Repository
{
    /// <summary>
    /// Żądanie wstawienia przydziału dostawy
    /// </summary>
    /// <param name="PositionId">Id pozycji dokumentu magazynowego</param>
    /// <param name="DeliveryId">Id dostawy</param>
    /// <param name="Quantity">Ilość</param>
    /// <param name="Value">Wartość</param>
    /// <param name="ExternalDocumentId">Id dokumentu zewnętrznego</param>
    public record InsertDeliveryAssignmentRequest(int PositionId, int DeliveryId, decimal Quantity, decimal Value, int ExternalDocumentId);
}
